/*
 * Exercises the time-line feature of the slugcat select menu. SwitchTo signals the OPEN_TIMELINE
 * button until its label names the wanted time line, GameIn starts a game from there, and Reset
 * restores the mod set, the time line and a plain save. Tests write per-time-line data (respawn
 * list, oracle counters, saved population) and check that it is saved, reloaded, kept apart
 * between time lines and restored on return. Tests that change menus or mods call Reset in
 * finally, because the selected time line persists between tests. The last two tests reach LBS and
 * MenuHooks.CurrentName directly.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Menu;
using TheCosmospectre.Hooks.StaticHook;
using Xunit;

namespace TheCosmospectre.Tests
{
    public class TimeLineTests
    {
        /// <summary>
        /// LastOrDefault gives null when the page has no time-line button, which the cycling test
        /// checks.
        /// </summary>
        private static SimpleButton Button => Host.menu.pages[0].subObjects.OfType<SimpleButton>().LastOrDefault(b => b.signalText == "OPEN_TIMELINE");

        private static SaveState Save => Host.game.GetStorySession.saveState;

        /// <summary>
        /// Opens the menu on the character's page and signals the time-line button until it shows the time line.
        /// </summary>
        private static void SwitchTo(string timeLine)
        {
            HostRun.Play("menu", "page TheCosmospectre");
            // The wanted label is the game's display name for that slugcat, as the button shows
            // it.
            var label = SlugcatStats.getSlugcatName(new SlugcatStats.Name(timeLine));
            // At most 12 signals; if the label never matches, the Assert below fails rather than
            // the loop running on.
            for (int i = 0; i < 12 && Button.menuLabel.text != label; i++)
                HostRun.Play("signal OPEN_TIMELINE");
            Assert.Equal(label, Button.menuLabel.text);
        }

        private static string GameIn(string timeLine)
        {
            SwitchTo(timeLine);
            return HostRun.Play("game", "frames 5");
        }

        /// <summary>
        /// Back to the character's own time line without the expansion, saved as the last one.
        /// </summary>
        private static void Reset()
        {
            // altending=1 is what makes the button appear: the cycling test gets null without it.
            HostRun.Play("mods TheCosmospectre", "save altending=1");
            SwitchTo("TheCosmospectre");
            HostRun.Play("save");
        }

        [Fact]
        public void SaveRoundTripKeepsEachTimeLinesLists()
        {
            try
            {
                HostRun.Play("save altending=1 den=SU_S01");
                GameIn("White");
                // These values belong to the White time line; they must survive a reload and a
                // visit to Yellow.
                Save.respawnCreatures.Add(7);
                Save.miscWorldSaveData.SSaiConversationsHad = 2;
                Save.miscWorldSaveData.SLOracleState.playerEncounters = 3;
                // The lizard spawned before savegame must come back as the single saved-population
                // entry.
                var saved = HostRun.Play("spawn GreenLizard 10 5", "savegame");
                // The saved text must hold the COSMOSSAVE block, White as LASTTIME, exactly one
                // COSMOSMISC block (one split marker, so one piece after Skip(1)) and the
                // IHATETHISFEATURE entry.
                Assert.Contains("COSMOSSAVE<svP>", saved);
                Assert.Contains("LASTTIME<svP>White<svA>", saved);
                Assert.Single(saved.Split("COSMOSMISC<mwP>").Skip(1));
                Assert.Contains("IHATETHISFEATURE<rgB>", saved);

                HostRun.Play("reload");
                Assert.Equal(new List<int> { 7 }, Save.respawnCreatures);
                Assert.Equal(2, Save.miscWorldSaveData.SSaiConversationsHad);
                Assert.Single(Host.game.world.regionState.savedPopulation);
                // Saving again after the reload still writes COSMOSMISC once, so a reload does not
                // duplicate it.
                Assert.Single(HostRun.Play("savegame").Split("COSMOSMISC<mwP>").Skip(1));

                GameIn("Yellow");
                // Yellow starts with an empty list, zero counters and no saved population: White's
                // data does not leak across.
                Assert.Empty(Save.respawnCreatures);
                Assert.Equal(0, Save.miscWorldSaveData.SSaiConversationsHad);
                Assert.Equal(0, Save.miscWorldSaveData.SLOracleState.playerEncounters);
                Assert.Empty(Host.game.world.regionState.savedPopulation);
                HostRun.Play("savegame");

                // Back in White all three values return, including playerEncounters, which the
                // reload check did not cover.
                GameIn("White");
                Assert.Equal(new List<int> { 7 }, Save.respawnCreatures);
                Assert.Equal(2, Save.miscWorldSaveData.SSaiConversationsHad);
                Assert.Equal(3, Save.miscWorldSaveData.SLOracleState.playerEncounters);
            }
            finally
            {
                Reset();
            }
        }

        [Fact]
        public void DenOutsideTheTimeLinesRegionsWarpsToOneOfThem()
        {
            try
            {
                // Spear needs moreslugcats; with den SL_S01, the game must log an unstable warp
                // and land in a shelter.
                HostRun.Play("mods TheCosmospectre moreslugcats", "save altending=1 den=SL_S01");
                var output = GameIn("Spear");
                Assert.Contains("Time Warp : UNSTABLE WARP. Set pos at", output);
                var room = HostRun.Player.room.abstractRoom.name;
                // room[..2] is the region prefix of the room name, which must be one of Spear's
                // story regions.
                Assert.Contains(room[..2], SlugcatStats.getSlugcatStoryRegions(MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Spear));
                Assert.True(HostRun.Player.room.abstractRoom.shelter);

                // With the save rewritten without altending=1, the same den is used as it is.
                HostRun.Play("save den=SL_S01", "game");
                Assert.Equal("SL_S01", HostRun.Player.room.abstractRoom.name);
            }
            finally
            {
                Reset();
            }
        }

        [Fact]
        public void ShelterChoiceHonoursBansAndFallsBack()
        {
            try
            {
                // SU_S02 is exclusive to Red; SB_S01 is hidden from the character's own time line, leaving SB no shelter.
                HostRun.Play("save altending=1 den=SU_S02");
                GameIn("Red");
                Assert.Equal("SU_S02", HostRun.Player.room.abstractRoom.name);
                GameIn("TheCosmospectre");
                // The ban moves the character's own time line to SU_S01.
                Assert.Equal("SU_S01", HostRun.Player.room.abstractRoom.name);

                HostRun.Play("save altending=1 den=SB_S01");
                GameIn("White");
                Assert.Equal("SB_S01", HostRun.Player.room.abstractRoom.name);
                GameIn("TheCosmospectre");
                // With SB left without a shelter, the choice falls back to SU_S01 in another
                // region.
                Assert.Equal("SU_S01", HostRun.Player.room.abstractRoom.name);
            }
            finally
            {
                Reset();
            }
        }

        [Fact]
        public void TimeLineButtonCyclesTheTimeLineAndRelabels()
        {
            Reset();
            try
            {
                HostRun.Play("mods TheCosmospectre moreslugcats", "save den=SL_S01 cycle=5", "menu", "page TheCosmospectre");
                // Without altending=1 the page has no time-line button at all.
                Assert.Null(Button);

                HostRun.Play("save altending=1 den=SL_S01 cycle=5");
                SwitchTo("TheCosmospectre");
                var page = Host.menu.slugcatPages.OfType<SlugcatSelectMenu.SlugcatPageContinue>().Single(p => p.slugcatNumber == Plugin.TheCosmospectre);
                // One signal moves from the character to White: the start button reads TIME WARP
                // and the region label keeps the saved region and cycle.
                HostRun.Play("signal OPEN_TIMELINE");
                Assert.Equal("White", Button.menuLabel.text);
                Assert.Equal("TIME WARP", Host.menu.startButton.menuLabel.text);
                Assert.Equal("Lake Shore - Cycle 5", page.regionLabel.text);

                var order = Host.menu.slugcatColorOrder;
                // One signal per place Spear has in slugcatColorOrder, then 10 frames for the
                // labels to update.
                for (int i = order.IndexOf(MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Spear); i > 0; i--)
                    HostRun.Play("signal OPEN_TIMELINE");
                HostRun.Play("frames 10");
                Assert.Equal("Spear", Button.menuLabel.text);
                Assert.Equal("UNSTABLE WARP", Host.menu.startButton.menuLabel.text);
                // The warning stays faded out while the start button is not held.
                Assert.Equal(0f, Host.menu.pages[0].subObjects.OfType<MenuLabel>().Last(l => l.label.text.StartsWith("WARNING")).label.alpha);
                // For Spear the region label drops the saved region name and keeps only the cycle
                // suffix.
                Assert.DoesNotContain("Lake Shore", page.regionLabel.text);
                Assert.EndsWith(" - Cycle 5", page.regionLabel.text);

                // Two more signals return to the character: CONTINUE again and the saved region
                // text.
                HostRun.Play("signal OPEN_TIMELINE", "signal OPEN_TIMELINE");
                Assert.Equal("TheCosmospectre", Button.menuLabel.text);
                Assert.Equal("CONTINUE", Host.menu.startButton.menuLabel.text);
                Assert.Equal("Lake Shore - Cycle 5", page.regionLabel.text);

                // The menu reopens on the time line saved last, not on the one shown last.
                GameIn("Saint");
                // Saving in Saint records it as last; switching back to the character without
                // saving does not change what the menu reopens on.
                HostRun.Play("savegame");
                SwitchTo("TheCosmospectre");
                HostRun.Play("menu", "page TheCosmospectre");
                Assert.Equal("Saint", Button.menuLabel.text);
            }
            finally
            {
                Reset();
            }
        }

        [Fact]
        public void LbsGivesANewValueForBadJson()
        {
            LBS.LoadFromString(out Dictionary<string, int> good, "{\"White\":3}");
            Assert.Equal(3, good["White"]);
            // Malformed JSON must still give a non-null, empty dictionary without throwing.
            LBS.LoadFromString(out Dictionary<string, int> bad, "{not json");
            Assert.NotNull(bad);
            Assert.Empty(bad);
        }

        [Fact]
        public void CurrentNameIgnoresNull()
        {
            // CurrentName is on an internal class and is reached by reflection; setting null, or a
            // Name whose value is null, must leave the same instance in place.
            var property = typeof(Plugin).Assembly.GetType("TheCosmospectre.Hooks.StaticHook.MenuHooks").GetProperty("CurrentName");
            var before = property.GetValue(null);
            property.SetValue(null, null);
            Assert.Same(before, property.GetValue(null));
            property.SetValue(null, new SlugcatStats.Name(null));
            Assert.Same(before, property.GetValue(null));
        }
    }
}
