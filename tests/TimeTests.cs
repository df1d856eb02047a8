/*
 * Drives the time-stop and time-reverse abilities with scripted input and checks their effects on
 * the live game. The checks cover the paused flag, creature and player positions, grasps, a
 * palette pixel and the HUD circles. Shortcut properties read the host's game, player, palette and
 * first non-player creature, and StopCircles picks the time-stop circle sprites from the HUD. The
 * later tests read PlayerHooks.modules and build a TimeBackCreatureModule directly to check the
 * karma rules and the event list. Options changed here are set back in finally blocks, where the
 * reverse key is also released.
 */
using System.Collections.Generic;
using System.Linq;
using TheCosmospectre.Hooks;
using UnityEngine;
using Xunit;

namespace TheCosmospectre.Tests
{
    public class TimeTests
    {
        /// <summary>
        /// Sixteen region codes; the reverse tests put all of them into the save.
        /// </summary>
        const string AllRegions = "collect=SU,HI,SB,SS,SL,TM,DS,SH,CC,GW,LF,SI,UW,LM,VS,OE";

        static RainWorldGame Game => Example.Host.game;

        static Player Me => HostRun.Player;

        static string Play(params string[] lines) => HostRun.Play(lines);

        /// <summary>
        /// Pixel (4, 0) of the palette texture, compared against a computed plain colour to detect
        /// the grey.
        /// </summary>
        static Color Palette => Game.cameras[0].paletteTexture.GetPixel(4, 0);

        /// <summary>
        /// First creature in the room that is not a Player; First throws when there is none.
        /// </summary>
        static Creature Critter => Me.room.updateList.OfType<Creature>().First(c => c is not Player);

        // The time-stop circle's sprite packs its value into r and its fade-in into b.
        static float[] StopCircles => Game.cameras[0].hud.fContainers[1].children.OfType<FSprite>()
            .Where(s => s.shader?.name == "TheCosmospectreCircleHUD" && s.color.b > 0.5f).Select(s => s.color.r).ToArray();

        [Fact]
        public void TimeStopPausesTheGameFreezesCreaturesAndEndsAfterItsTime()
        {
            // karma and cap 9; jump and pickup pressed together for one frame must print "Time
            // Stop".
            var output = Play("save karma=9 cap=9", "game SU_A01 10 5", "frames 5", "spawn GreenLizard 20 28",
                "input jmp pckp", "frames 1", "input", "frames 25");
            Assert.Contains("Time Stop", output);
            Assert.True(Game.paused);
            // Positions while stopped: the lizard must stay exactly put while the player walks
            // over 40 units to the right.
            var critter = Critter.mainBodyChunk.pos;
            var player = Me.mainBodyChunk.pos;
            Play("input x=1", "frames 20", "input");
            Assert.True(Game.paused);
            Assert.Equal(critter, Critter.mainBodyChunk.pos);
            Assert.True(Me.mainBodyChunk.pos.x > player.x + 40f);
            // 6 s of time stop (240 frames) from the press.
            Play("frames 200");
            Assert.False(Game.paused);
            // Once the stop ends the lizard moves again and its y has dropped.
            Assert.True(Critter.mainBodyChunk.pos.y < critter.y);

            // At karma 5 the same press does nothing.
            output = Play("save karma=5 cap=5", "game SU_A01 10 5", "frames 5", "input jmp pckp", "frames 1", "input", "frames 30");
            Assert.DoesNotContain("Time Stop", output);
            Assert.False(Game.paused);

            // An ordinary pause holds the character too.
            player = Me.mainBodyChunk.pos;
            // Set directly rather than by the ability, and cleared right after the frames so later
            // scripts run unpaused.
            Game.paused = true;
            Play("input x=1", "frames 20", "input");
            Game.paused = false;
            Assert.Equal(player, Me.mainBodyChunk.pos);
        }

        [Fact]
        public void ReverseBringsBackPositionsUndoesReleaseAndGrabAndGreysThePalette()
        {
            // The plain pixel: r = 4/31 ≈ 0.129, g = 0.5, b = 1 - 4/62 ≈ 0.935.
            var plain = new Color(4 / 31f, 0.5f, 1f - 4 / 62f);
            // Gives a rock, walks right 20 frames, then waits 10, so the rewind has a history to
            // go back over.
            Play($"save karma=9 cap=9 {AllRegions}", "game SU_A01 10 5", "frames 10", "give Rock", "input x=1", "frames 20", "input", "frames 10");
            var start = Me.mainBodyChunk.pos;
            // The rock is thrown while walking, and walking goes on 30 frames: the hand is empty
            // and the player is over 100 units past the start.
            Play("input x=1 thrw", "frames 1", "input x=1", "frames 30", "input");
            var rock = Me.room.updateList.OfType<Rock>().First();
            Assert.Null(Me.grasps[0]);
            Assert.True(Me.mainBodyChunk.pos.x > start.x + 100f);
            try
            {
                // Holding LeftControl for 25 frames starts the rewind, and the palette pixel
                // leaves its plain value.
                Play("hold LeftControl", "frames 25");
                Assert.True(TimeBackHooks.Reverse);
                Assert.NotEqual(plain, Palette);
                // Released, the rewind runs 10 frames more: 35 frames back, before the throw.
                Play("release LeftControl", "frames 12");
                Assert.False(TimeBackHooks.Reverse);
                Assert.True(Mathf.Abs(Me.mainBodyChunk.pos.x - start.x) < 10f);
                // The very same rock object is back in the first grasp, so the throw was undone
                // rather than a new rock made.
                Assert.Same(rock, Me.grasps[0]?.grabbed);

                // A rewind past the give undoes the grab; the grey clears after it.
                Play("hold LeftControl", "frames 40", "release LeftControl", "frames 12");
                Assert.Null(Me.grasps[0]);
                // After 300 more frames the pixel equals the plain colour exactly.
                Play("frames 300");
                Assert.Equal(plain, Palette);
            }
            finally
            {
                // Releasing and waiting 12 frames ends any rewind left running when an assertion
                // failed.
                Play("release LeftControl", "frames 12");
            }
        }

        [Fact]
        public void TimeStopCoolDownStartsAtResetTimeAndItsCircleFills()
        {
            try
            {
                // At 40 frames a second, as 6 s = 240 frames in the first test, a limit of 3 is
                // 120 frames and a cool-down of 10 is 400 frames.
                var output = Play("option TimeStopCd 10", "option TimeStopLimit 3", "save karma=9 cap=9", "game SU_A01 10 5", "frames 5",
                    "input jmp pckp", "frames 1", "input", "frames 60");
                Assert.Contains("Time Stop", output);
                // One circle shows during the stop; 60 frames into 120 puts its r near 0.5.
                var active = Assert.Single(StopCircles);
                Assert.InRange(active, 0.4f, 0.6f);
                Play("frames 160");
                Assert.False(Game.paused);
                // The stop has ended and the circle shows cool-down: about 100 of 400 frames gives
                // 0.25. Counted from the press, 220 of 400 would give about 0.55, outside this
                // range.
                var coolDown = Assert.Single(StopCircles);
                Assert.InRange(coolDown, 0.05f, 0.3f);
                // Within the 400 frames of cool-down a press does nothing.
                output = Play("input jmp pckp", "frames 1", "input", "frames 300");
                Assert.DoesNotContain("Time Stop", output);
                // The circle keeps filling while the press is ignored.
                Assert.True(Assert.Single(StopCircles) > coolDown);
                Play("frames 80");
                // Once the cool-down is over no circle remains, and the next press stops time
                // again.
                Assert.Empty(StopCircles);
                output = Play("input jmp pckp", "frames 1", "input");
                Assert.Contains("Time Stop", output);
            }
            finally
            {
                // Puts back 30 and 6 and starts a fresh game, so no stop or cool-down carries
                // over.
                Play("option TimeStopCd 30", "option TimeStopLimit 6", "game SU_A01 10 5");
            }
        }

        [Fact]
        public void CanTimeStopNeedsKarmaCapNineArenaOrUnlockAll()
        {
            try
            {
                Play("save karma=5 cap=5", "game SU_A01 10 5", "frames 1");
                Assert.True(PlayerHooks.modules.TryGetValue(Me, out var module));
                // At karma 5 with cap 5, without UnlockAll, the module refuses.
                Assert.False(module.CanTimeStop(Me));
                Play("option UnlockAll true");
                Assert.True(module.CanTimeStop(Me));
                // Arena mode allows it without karma or UnlockAll.
                Play("option UnlockAll false", "game SU_A01 10 5 arena", "frames 1");
                Assert.True(PlayerHooks.modules.TryGetValue(Me, out module));
                Assert.True(module.CanTimeStop(Me));
            }
            finally
            {
                Play("option UnlockAll false");
            }
        }

        [Fact]
        public void ReversesAllowedAreKarmaThirdPlusTheSetting()
        {
            var reverses = new List<bool>();
            try
            {
                foreach (var setting in new[] { "0", "1" })
                {
                    // karma 3 with TimeReverseCd 0, then 1; each pass tries three reverses and
                    // records whether one started.
                    Play($"option TimeReverseCd {setting}", $"save karma=3 cap=5 {AllRegions}", "game SU_A01 10 5", "frames 20");
                    for (int i = 0; i < 3; i++)
                    {
                        Play("hold LeftControl", "frames 2");
                        reverses.Add(TimeBackHooks.Reverse);
                        // Release and 12 frames let each rewind finish before the next try.
                        Play("release LeftControl", "frames 12");
                    }
                }
            }
            finally
            {
                Play("option TimeReverseCd 0", "release LeftControl", "frames 12");
            }
            // Allowed count is karma / 3 plus the setting: 3 / 3 + 0 = 1 gives true, false, false;
            // 3 / 3 + 1 = 2 gives true, true, false.
            Assert.Equal(new[] { true, false, false, true, true, false }, reverses);
        }

        [Fact]
        public void EventsPopNewestFirstSpecialOnATieAndAreTrimmedToTheRecordLength()
        {
            try
            {
                Play("save karma=9 cap=9", "game SU_A01 10 5", "frames 2");
                var creature = Me.abstractCreature;
                // A special event wraps the creature's position and state in a CreatureEvent.
                CreatureEvent Special() => new CreatureEvent(creature.pos, creature.state);
                var module = new TimeBackCreatureModule(creature);
                module.CaptureEvent();
                // TotCounter right after the first capture is that snapshot's tick; the expected
                // ticks below count from it.
                var first = TimeBackHooks.TotCounter;
                Play("frames 1");
                module.AddSpecialEvent(Special());
                // A second special event on the same tick is dropped.
                module.AddSpecialEvent(Special());
                module.CaptureEvent();
                Play("frames 1");
                module.CaptureEvent();
                var popped = new List<(long, bool)>();
                for (var e = module.PopLastEvent(); e != null; e = module.PopLastEvent())
                    popped.Add((e.timeTick, e is RealizeCreatureEvent));
                // Newest first; at tick first + 1 the special event comes out before that tick's
                // snapshot, and the second special is absent.
                Assert.Equal(new[] { (first + 2, true), (first + 1, false), (first + 1, true), (first, true) }, popped);

                // One second of record: 40 / 3 snapshots, special events up to 40 frames old.
                Play("option ReverseLength 1");
                // This one is 41 frames old at popping time, past the 40-frame limit, so it is
                // trimmed; the one added after 40 frames is kept.
                module.AddSpecialEvent(Special());
                Play("frames 40");
                module.AddSpecialEvent(Special());
                Play("frames 1");
                // Thirty captures in one tick are cut to 13 snapshots: 40 / 3 rounded down.
                for (int i = 0; i < 30; i++)
                    module.CaptureEvent();
                popped.Clear();
                for (var e = module.PopLastEvent(); e != null; e = module.PopLastEvent())
                    popped.Add((e.timeTick, e is RealizeCreatureEvent));
                Assert.Equal(13, popped.Count(e => e.Item2));
                Assert.Single(popped, e => !e.Item2);
            }
            finally
            {
                // Puts the record length back to 60.
                Play("option ReverseLength 60");
            }
        }
    }
}
