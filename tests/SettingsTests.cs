/*
 * Checks the Remix option interface and the option classes. The "remix" script builds the tabs,
 * and the tests inspect their items, the hidden cheat scroll box, key bindings, ability lookups
 * and OpInfSlider bounds. Tests that set options through HostRun.Play set them back in finally
 * blocks, since those options persist between tests.
 */
using System.Linq;
using Menu.Remix.MixedUI;
using UnityEngine;
using Xunit;

namespace TheCosmospectre.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TabsBuildAndTheCheatBoxShowsOnlyAfterTheHoldButton()
        {
            var output = HostRun.Play("remix");
            var tabs = Plugin.options.Tabs;
            // Tab order matters: later checks take key binds from tabs[0] and cheats from tabs[3].
            Assert.Equal(new[] { "Key Bind", "Ability", "Visual", "Cheat", "Experimental" }, tabs.Select(t => t.name));
            Assert.Equal(16, tabs[0].items.OfType<OpScrollBox>().Single().items.OfType<OpKeyBinder>().Count());
            // The slider for WarpTimes must report the range -1..10 with -1 labelled Infinite.
            Assert.Contains("OpInfSlider WarpTimes=-1 [-1..10] \"Infinite\"", output);
            var cheat = tabs[3].items.OfType<OpScrollBox>().Single();
            // The cheat scroll box starts hidden, with three check boxes inside.
            Assert.True(cheat.Hidden);
            Assert.Equal(3, cheat.items.OfType<OpCheckBox>().Count());

            // After holddone the scroll box shows and the hold button itself is hidden.
            HostRun.Play("holddone");
            Assert.False(Plugin.options.Tabs[3].items.OfType<OpScrollBox>().Single().Hidden);
            Assert.True(Plugin.options.Tabs[3].items.OfType<OpHoldButton>().Single().Hidden);
        }

        [Fact]
        public void BoundKeyReachesTheIndexerAndSwitchesGravity()
        {
            try
            {
                // GravityCol_0 is bound to G, and G is pressed twice, two frames each; afterwards
                // gravity must differ from 1 and food must have gone from 5 to 4.
                HostRun.Play("option GravityCol_0 G", "option UnlockAll True", "save food=5", "game SU_A01 10 5", "frames 40",
                    "hold G", "frames 2", "release G", "frames 2", "hold G", "frames 2", "release G", "frames 5");
                Assert.Equal(KeyCode.G, Plugin.options.gravityKey[0]);
                Assert.True(Plugin.options.UnlockedAll);
                Assert.NotEqual(1f, HostRun.Player.room.gravity);
                Assert.Equal(4, HostRun.Player.FoodInStomach);
            }
            finally
            {
                // C goes back as player one's gravity key, the same default KeyCodeOption gives in
                // the next test.
                HostRun.Play("option GravityCol_0 C", "option UnlockAll False");
            }
        }

        [Fact]
        public void KeyCodeOptionBindsOneDefaultToPlayerOneOnly()
        {
            var page = new Options.OptionPage(new OptionInterface(), "Test");
            var key = new Options.KeyCodeOption(page, "TestKey", "Test Key", KeyCode.C);
            // Only player one gets the default; indexes 1, 3 and 4 read KeyCode.None.
            Assert.Equal(KeyCode.C, key[0]);
            Assert.Equal(KeyCode.None, key[1]);
            Assert.Equal(KeyCode.None, key[3]);
            Assert.Equal(KeyCode.None, key[4]);
        }

        [Fact]
        public void AbilityOptionLooksUpEachSettingByItsKey()
        {
            var page = new Options.OptionPage(new OptionInterface(), "Test");
            var ability = new Options.AbilityOption(page, "Test",
                new Options.OtherOption.ComSetting<int>(page, "TestCd", "Cd", 30, 10, 120) { key = AbilityKey.Cd },
                new Options.OtherOption.ComSetting<int>(page, "TestTimes", "Times", -1, -1, 10) { key = AbilityKey.Times });
            // Each value comes back by its AbilityKey, equal to that setting's default.
            Assert.Equal(30, ability[AbilityKey.Cd]);
            Assert.Equal(-1, ability[AbilityKey.Times]);
        }

        [Fact]
        public void OtherOptionGetFollowsTheConstructorOrder()
        {
            try
            {
                // Only UnlockAll and ShowGlyphGhost are set, yet EnableSin and GhostSin read true
                // while PermanentStarSpear and UnlockedAllToken stay false, so each getter must
                // reach its own config.
                HostRun.Play("option UnlockAll True", "option ShowGlyphGhost True");
                Assert.False(Plugin.options.PermanentStarSpear);
                Assert.False(Plugin.options.UnlockedAllToken);
                Assert.True(Plugin.options.UnlockedAll);
                Assert.True(Plugin.options.EnableSin);
                Assert.True(Plugin.options.GhostSin);
            }
            finally
            {
                HostRun.Play("option UnlockAll False", "option ShowGlyphGhost False");
            }
        }

        [Fact]
        public void InfSliderKeepsMinusOneAndTheSentinelBecomesZero()
        {
            var holder = new OptionInterface().config;
            var times = new Options.OpInfSlider(holder.Bind("Times", -1, new ConfigAcceptableRange<int>(-1, 10)), Vector2.zero, 150);
            // A range starting at -1 keeps -1 as min, while the very low minimum of the Reverse
            // range is reported as min 0.
            var reverse = new Options.OpInfSlider(holder.Bind("Reverse", 0, new ConfigAcceptableRange<int>(-114514, 10)), Vector2.zero, 150);
            Assert.Equal(-1, times.min);
            Assert.Equal(0, reverse.min);
            // After one Update, the slider at -1 shows "Infinite".
            times.Update();
            Assert.Contains("Infinite", times.ToString());
        }
    }
}
