/*
 * Boots the host, plays forty frames of a game and checks the printed log: every listed hook set
 * must report loading, and no exception or host error may appear; it also checks that the player
 * got a module and the HUD a gravity part.
 */
using System.Linq;
using TheCosmospectre.Hooks;
using Xunit;

namespace TheCosmospectre.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootAttachesEveryHookSetWithoutExceptions()
        {
            var output = HostRun.BootOutput + HostRun.Play("game SU_A01 10 5", "frames 40", "state");
            foreach (var set in new[] { "Spear Hook loaded", "Object Hooks", "Player Hooks", "Time Stop Hooks", "Hud Hooks", "Dev Tools Hooks", "Time Back Hooks", "Creature Hooks",
                "Player Graphics Hooks", "Scene Hooks", "Oracle Hook", "Menu Hook", "Time Line Hooks", "Mod Fixer Hooks" })
                Assert.Contains(set.EndsWith("loaded") ? set : $"{set} Loaded", output);
            Assert.DoesNotContain("[Exception]", output);
            Assert.DoesNotContain("[Host] error", output);
            Assert.True(PlayerHooks.modules.TryGetValue(HostRun.Player, out _));
            Assert.Contains(Example.Host.game.cameras[0].hud.parts, p => p.GetType().Name == "GravityHud");
        }
    }
}
