/*
 * Drives the game through HostRun scripts to test warp anchors. Holding S with a direction stores
 * the player's room and tile in a slot, and holding A with a direction warps back to it. The
 * helpers turn key presses into script lines, flatten mixed arguments for Play, and read the
 * player's tile, the room's drawables and the HUD sprites by shader. Each test plays setup lines,
 * then checks the returned log text and the live game objects. State carries over between Play
 * calls, so tests that change options restore them in finally.
 */
using System.Linq;
using Example;
using Xunit;

namespace TheCosmospectre.Tests
{
    public class WarpTests
    {
        // Holds KEY with a direction for a few frames and lets go: S sets an anchor, A warps.
        private static string[] Press(string key, params string[] directions) =>
            new[] { $"hold {key}" }.Concat(directions.SelectMany(d => new[] { $"input {d}", "frames 3" }))
                .Concat(new[] { $"release {key}", "input", "frames 2" }).ToArray();

        /// <summary>
        /// Takes single lines and string arrays such as Press results and flattens them, in order,
        /// into one script; any other argument type fails the cast.
        /// </summary>
        private static string Play(params object[] lines) =>
            HostRun.Play(lines.SelectMany(l => l as string[] ?? new[] { (string)l }).ToArray());

        /// <summary>
        /// Room name plus tile, so two values are equal only when the player stands on the same
        /// tile of the same room.
        /// </summary>
        private static string PlayerTile => $"{HostRun.Player.room.abstractRoom.name} {HostRun.Player.room.GetTilePosition(HostRun.Player.mainBodyChunk.pos)}";

        /// <summary>
        /// Matches by type name only, so any drawable of that class in the player's room counts.
        /// </summary>
        private static bool InRoom(string type) => HostRun.Player.room.drawableObjects.Any(o => o.GetType().Name == type);

        // The HUD's sprites by shader: the cool-down circles and the warp light.
        private static FSprite[] HudSprites(string shader) => Host.game.cameras[0].hud.fContainers
            .SelectMany(c => c.children).OfType<FSprite>().Where(s => s.shader.name == shader).ToArray();

        [Fact]
        public void WarpToAnotherRoomOfTheRegionIsShownAndUndoneByTimeReverse()
        {
            try
            {
                // Up picks slot 2; across these tests left gives slot 1 and right gives slot 3.
                var output = Play("option UnlockAll true", "save karma=6 cap=9 collect=SU", "game SU_A02 10 5", "frames 40",
                    Press("S", "y=1"), "frames 80");
                Assert.Contains("Set Warp Pos At 2", output);
                var halo = Host.game.cameras[0].spriteLeasers.Single(l => l.drawableObject.GetType().Name == "WarpHalo");
                Assert.Contains(halo.sprites, s => s.alpha > 0.3f && s.container == Host.game.cameras[0].ReturnFContainer("Water"));
                var anchor = PlayerTile;

                // savegame keeps the anchor; the new game starts in a different room of the same
                // region.
                output = Play("savegame", "game SU_A01 12 5", "frames 40", Press("A", "y=1"), "frames 200");
                Assert.Contains("Warp Target 2, Room:SU_A02", output);
                Assert.True(InRoom("WarpEffect"));
                Assert.True(HudSprites("TheCosmospectreWarpLight").Single().color.r > 0f);
                Play("frames 50");
                Assert.Equal(anchor, PlayerTile);
                Assert.Same(HostRun.Player.room, Host.game.cameras[0].room);
                Assert.Contains(HudSprites("TheCosmospectreCircleHUD"), s => s.color.b > 0.5f && s.color.r > 0f && s.color.r < 1f);

                // Holding LeftControl for 300 frames reverses time past the warp, so the player
                // ends up back in the starting room.
                Play("hold LeftControl", "frames 300", "release LeftControl", "frames 5");
                Assert.StartsWith("SU_A01 ", PlayerTile);
            }
            finally
            {
                // Runs even when an assertion fails, so UnlockAll does not leak into other tests.
                Play("option UnlockAll false");
            }
        }

        [Fact]
        public void WarpToAnotherRegionLoadsItsWorldForPlayerCameraAndHud()
        {
            Play("save collect=SU,HI", "game HI_A01 10 5", "frames 40", Press("S", "y=1"), "frames 40");
            var anchor = PlayerTile;
            // After reload the game is in SU, so the next warp must load the HI world.
            Play("savegame", "reload", "frames 40");
            Assert.Equal("SU", Host.game.world.region.name);

            var output = Play(Press("A", "y=1"), "frames 250");
            Assert.Contains("Warp Target 2, Room:HI_A01", output);
            Assert.DoesNotContain("[Exception]", output);
            Assert.Equal(anchor, PlayerTile);
            Assert.Equal("HI", Host.game.world.region.name);
            Assert.Same(Host.game.world, HostRun.Player.abstractCreature.world);
            Assert.Same(HostRun.Player.room, Host.game.cameras[0].room);
            Assert.Same(HostRun.Player, Host.game.cameras[0].hud.owner);
            Assert.Contains(Host.game.cameras[0].hud.parts, p => p.GetType().Name == "GravityHud");
            Assert.Contains(HudSprites("TheCosmospectreCircleHUD"), s => s.color.b > 0.5f && s.color.r > 0f && s.color.r < 1f);
            // The room must belong to the world that the room realizer holds, not a leftover from
            // the old region.
            Assert.Contains(HostRun.Player.room, Host.game.roomRealizer.world.abstractRooms.Select(r => r.realizedRoom));
        }

        [Fact]
        public void SlotFollowsTheDirectionAndAnEmptySlotCannotBePicked()
        {
            var output = Play("save collect=SU", "game SU_A01 10 5", "frames 40", Press("S", "x=-1"), "frames 40");
            Assert.Contains("Set Warp Pos At 1", output);
            // Right picks slot 3, which is still empty, so nothing happens.
            output = Play(Press("A", "x=1"), "frames 20");
            Assert.DoesNotContain("Warp Target", output);
            // Only the last direction held counts: right, up, then left selects slot 1.
            output = Play(Press("A", "x=1", "y=1", "x=-1"), "frames 20");
            Assert.Contains("Warp Target 1, Room:SU_A01", output);

            // Dying during the effect cancels it and gives the player its gravity back.
            Assert.Equal(0.05f, HostRun.Player.gravity);
            HostRun.Player.Die();
            Play("frames 2");
            Assert.False(InRoom("WarpEffect"));
            // Back to 0.9 after death, where it was 0.05 while the effect ran.
            Assert.Equal(0.9f, HostRun.Player.gravity);
        }

        [Fact]
        public void WarpNeedsTheRegionCollectedOrTheSetting()
        {
            try
            {
                // SU is not collected here, so no anchor is set.
                Assert.DoesNotContain("Set Warp Pos", Play("save collect=HI", "game SU_A01 10 5", "frames 40", Press("S", "y=1"), "frames 40"));
                // With the token option on, the same press in SU succeeds without collecting the
                // region.
                Assert.Contains("Set Warp Pos At 2", Play("option UnlockedAllToken true", "game SU_A01 10 5", "frames 40", Press("S", "y=1"), "frames 40"));
            }
            finally
            {
                Play("option UnlockedAllToken false");
            }
        }

        [Fact]
        public void CoolDownBlocksTheNextWarpAndTimesLimitsThem()
        {
            try
            {
                var anchor = new object[] { "save collect=SU", "game SU_A01 10 5", "frames 40", Press("S", "y=1"), "frames 40" };
                var warp = Press("A", "y=1");
                Play(anchor);
                Assert.Contains("Warp Target", Play(warp, "frames 250"));
                // A second warp straight after the first falls within the cool-down and is
                // refused.
                Assert.DoesNotContain("Warp Target", Play(warp, "frames 250"));
                // With 1100 more frames the cool-down has run out, and the warp goes through
                // again.
                Assert.Contains("Warp Target", Play("frames 1100", warp, "frames 250"));

                // Times 0 still lets one warp through (the count is checked with >), then no more.
                Play("option WarpTimes 0", "option WarpCd 10");
                // The anchor is set again before testing the new limit.
                Play(anchor);
                Assert.Contains("Warp Target", Play(warp, "frames 250"));
                Assert.DoesNotContain("Warp Target", Play("frames 400", warp, "frames 250"));
            }
            finally
            {
                // Restores the limit and cool-down values that the other tests run with.
                Play("option WarpTimes -1", "option WarpCd 30");
            }
        }

        [Fact]
        public void AnchorsAreWrittenIntoTheSaveAndReadBack()
        {
            Play("save collect=SU", "game SU_A01 10 5", "frames 40", Press("S", "x=1"), "frames 40");
            // Slot 3 is stored at index 2 of warpData, with slots 1 and 2 as null. The anchor is
            // recorded as room SU_A01 at x 10, y 2.
            var block = "NUTILSVALUE<dpB>Cosmospectre<dpB>{\"warpData\":[null,null,{\"name\":\"SU_A01\",\"x\":10,\"y\":2}]}";
            Assert.Contains(block, Play("savegame"));
            // The block survives a reload, and the anchor read back still warps to slot 3.
            Assert.Contains(block, Play("reload", "frames 5", "savegame"));
            Assert.Contains("Warp Target 3, Room:SU_A01", Play("frames 40", Press("A", "x=1"), "frames 10"));
        }
    }
}
