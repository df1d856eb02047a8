// Gravity control, zero-gravity swimming, the gravity HUD and the tutorials at player creation, played through the host.
using System.Linq;
using Example;
using TheCosmospectre.Hooks;
using Xunit;

namespace TheCosmospectre.Tests
{
    public class GravityTests
    {
        /// <summary>
        /// One tap of C: held for two frames, then released; GetKeyDown reports only the first held
        /// frame as a press.
        /// </summary>
        private static readonly string[] Press = { "hold C", "frames 2", "release C" };

        /// <summary>
        /// Holds the gravity key with x=-1 until the custom gravity is 0, then double-presses it.
        /// </summary>
        private static readonly string[] SwitchToZero =
            { "hold C", "input x=-1", "frames 150", "release C", "input", "frames 30", "hold C", "frames 2", "release C", "frames 2", "hold C", "frames 2", "release C", "frames 2" };

        /// <summary>
        /// Null when the current player has no module.
        /// </summary>
        private static PlayerModule Module => PlayerHooks.modules.TryGetValue(HostRun.Player, out var m) ? m : null;

        /// <summary>
        /// Flattens strings and string arrays into one script in order, so Script("a", Press) gives
        /// "a", "hold C", "frames 2", "release C".
        /// </summary>
        private static string[] Script(params object[] parts) => parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

        [Fact]
        public void GravitySwitchesOnWithCircleAndResetsAfterItsLimit()
        {
            try
            {
                // The leading "release C" and "input" clear keys left held by an earlier test,
                // since input state is shared; switching to zero gravity costs one food, so 3
                // becomes 2.
                var output = HostRun.Play(Script("release C", "input", "save ssconv=1 food=3", "option GravityLimit 10", "game SU_A01 10 5", "frames 5", SwitchToZero, "frames 10"));
                Assert.DoesNotContain("[Host] error", output);
                Assert.Equal(0f, HostRun.Player.room.gravity);
                Assert.True(Module.customGravityEnable);
                Assert.Equal(2, HostRun.Player.FoodInStomach);
                var circleShader = RWCustom.Custom.rainWorld.Shaders["TheCosmospectreCircleHUD"];
                // A circle HUD sprite with a strong blue component in the HUD's second container
                // shows the gravity indicator.
                Assert.Contains(Host.game.cameras[0].hud.fContainers[1].children.OfType<FSprite>(), s => s.shader == circleShader && s.color.b > 0.5f);

                // With the limit set to 10, 400 frames is enough for custom gravity to end and
                // room gravity to return to 1.
                HostRun.Play("frames 400");
                Assert.Equal(1f, HostRun.Player.room.gravity);
                Assert.False(Module.customGravityEnable);
                // The reset runs once: drips come back 600 frames after it.
                HostRun.Play("frames 620");
                Assert.False(Module.DisableDrip());
            }
            finally
            {
                // Puts the limit back to 30 for later tests, even when an assertion fails.
                HostRun.Play("option GravityLimit 30");
            }
        }

        [Fact]
        public void ZeroGravitySwimsThroughWallsAndCannotBeGrabbedOrHurt()
        {
            // Starts at column 25, switches to zero gravity and steers right; passing column 30
            // shows the body went through walls, and a lizard at 36 then fails to grab or kill it.
            var output = HostRun.Play(Script("release C", "input", "save ssconv=1 food=3", "game SU_A01 25 2", "frames 5", SwitchToZero,
                "input x=1", "frames 40", "input", "frames 2", "spawn GreenLizard 36 2", "grab", "hurt 3"));
            Assert.True(HostRun.Player.room.GetTilePosition(HostRun.Player.mainBodyChunk.pos).x > 30);
            Assert.Contains("grabs the player: False", output);
            Assert.Empty(HostRun.Player.grabbedBy);
            Assert.False(HostRun.Player.dead);

            // Two taps switch gravity off; with normal gravity the same grab succeeds and the same
            // hurt kills.
            output = HostRun.Play(Script(Press, "frames 2", Press, "frames 2", "grab", "hurt 3"));
            Assert.Equal(1f, HostRun.Player.room.gravity);
            Assert.Contains("grabs the player: True", output);
            Assert.True(HostRun.Player.dead);
        }

        [Fact]
        public void TutorialsAndPromptsShowOncePerSave()
        {
            string[] tutorials = { "Time Stop Ability!", "Gravity Ability!", "No gravity here.", "Every region is gathered" };
            // Plays a save with a full region list through zero gravity into HI_ZG for 1300
            // frames, then saves so the second run reads the same save.
            var first = HostRun.Play(Script("release C", "input", "save cap=9 ssconv=1 food=3 collect=SU,HI,SB,SS,SL,TM,DS,CC,GW,SH,UW,LF,SI,LC,OE", "game HI_A01 48 2",
                SwitchToZero, "input x=-1", "frames 30", "input", "frames 1300", "savegame"));
            Assert.Equal("HI_ZG", HostRun.Player.room.abstractRoom.name);
            foreach (var text in tutorials)
                Assert.Contains(text, first);

            // Replaying the same save must show none of the four texts.
            var next = HostRun.Play("game HI_ZG 10 5", "frames 1300");
            foreach (var text in tutorials)
                Assert.DoesNotContain(text, next);
        }

        [Fact]
        public void DoublePressCountsOnlyWithin20Frames()
        {
            // Taps 25 frames apart are too far apart to count as a double press.
            HostRun.Play(Script("release C", "input", "save ssconv=1 food=3", "game SU_A01 10 5", "frames 5", Press, "frames 25", Press, "frames 2"));
            Assert.False(Module.customGravityEnable);

            // Taps 10 frames apart fall within the window and switch gravity on.
            HostRun.Play(Script("frames 25", Press, "frames 10", Press, "frames 2"));
            Assert.True(Module.customGravityEnable);
        }

        [Fact]
        public void WithoutFoodGravityOnlySwitchesOff()
        {
            // Switching on costs the last food, so 1 becomes 0.
            HostRun.Play(Script("release C", "input", "save ssconv=1 food=1", "game SU_A01 10 5", "frames 5", Press, "frames 2", Press, "frames 2"));
            Assert.True(Module.customGravityEnable);
            Assert.Equal(0, HostRun.Player.FoodInStomach);

            // Switching off needs no food, but switching on again with 0 food does nothing.
            HostRun.Play(Script("frames 25", Press, "frames 2", Press, "frames 2"));
            Assert.False(Module.customGravityEnable);

            HostRun.Play(Script("frames 25", Press, "frames 2", Press, "frames 2"));
            Assert.False(Module.customGravityEnable);
        }

        [Fact]
        public void CustomGravityStaysWithin0And09()
        {
            // Holding C with x=1 for 200 frames raises custom gravity to its cap of 0.9; x=-1 then
            // lowers it to the floor of 0.
            HostRun.Play("release C", "input", "save ssconv=1 food=3", "game SU_A01 10 5", "hold C", "input x=1", "frames 200");
            Assert.Equal(0.9f, Module.customGravity);

            HostRun.Play("input x=-1", "frames 200", "release C", "input");
            Assert.Equal(0f, Module.customGravity);
        }
    }
}
