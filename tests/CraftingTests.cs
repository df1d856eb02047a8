// Crafting, the star spear and the singularity bomb, played through the host; the crafting and realize rules.
using System.Linq;
using Example;
using TheCosmospectre.Hooks;
using UnityEngine;
using Xunit;

namespace TheCosmospectre.Tests
{
    public class CraftingTests
    {
        private static Player Me => HostRun.Player;

        /// <summary>
        /// Lists the type of what each grasp holds, with "-" for an empty grasp, so a single spear
        /// in the first hand reads "Spear,-".
        /// </summary>
        private static string Hands => string.Join(",", Me.grasps.Select(g => g?.grabbed.GetType().Name ?? "-"));

        /// <summary>
        /// Counts room objects by exact runtime type name, so a subclass is not counted under its
        /// base class's name.
        /// </summary>
        private static int Count(string type) => Me.room.updateList.Count(o => o.GetType().Name == type);

        /// <summary>
        /// The first spear in the room whose class is StarSpear; First throws if there is none,
        /// which fails the test.
        /// </summary>
        private static Spear Star => Me.room.updateList.OfType<Spear>().First(s => s.GetType().Name == "StarSpear");

        /// <summary>
        /// The first sprite of the camera's sprite leaser that draws the star spear, used to check
        /// its atlas element and tint.
        /// </summary>
        private static FSprite StarSprite => Host.game.cameras[0].spriteLeasers.First(l => l.drawableObject == Star).sprites[0];

        [Fact]
        public void RecipesSpendFoodAndTooLittleFoodMakesNothing()
        {
            // With three food and one spear, crafting swaps the spear for a star spear and takes
            // one food, leaving 2.
            var output = HostRun.Play("input", "save food=3", "game SU_A01 10 5", "frames 5", "give Spear", "craft", "frames 2");
            Assert.DoesNotContain("[Host] error", output);
            Assert.Equal("StarSpear,-", Hands);
            Assert.Equal(0, Me.room.updateList.Count(o => o.GetType() == typeof(Spear)));
            Assert.Equal(2, Me.FoodInStomach);
            Assert.Equal("atlas/StarSpear", StarSprite.element.name);

            // Two rocks cost two food, so 3 becomes 1, and both rocks leave the room.
            HostRun.Play("save food=3", "game SU_A01 10 5", "frames 5", "give Rock", "give Rock", "craft", "frames 2");
            Assert.Equal("SingularityBomb,-", Hands);
            Assert.Equal(0, Count("Rock"));
            Assert.Equal(1, Me.FoodInStomach);

            // With 1 food the two rocks stay in hand and the food is untouched; with 0 food the
            // spear stays plain.
            HostRun.Play("save food=1", "game SU_A01 10 5", "frames 5", "give Rock", "give Rock", "craft", "frames 2");
            Assert.Equal("Rock,Rock", Hands);
            Assert.Equal(1, Me.FoodInStomach);
            HostRun.Play("save food=0", "game SU_A01 10 5", "frames 5", "give Spear", "craft", "frames 2");
            Assert.Equal("Spear,-", Hands);
        }

        [Fact]
        public void StarSpearKillsAddsItsEffectsAndDrainsUnlessPermanent()
        {
            // Throws a crafted star spear at a lizard spawned at 25 2; the kill empties both hands
            // and leaves one hit effect and at least one warp light.
            var output = HostRun.Play("input", "save food=3", "game SU_A01 10 5", "frames 5", "give Spear", "craft", "spawn GreenLizard 25 2", "throw", "frames 2");
            Assert.Contains("GreenLizard died", output);
            Assert.Equal("-,-", Hands);
            Assert.Equal(1, Count("SpearHitEffect"));
            Assert.True(Count("WarpLight") >= 1);
            Assert.True(StarSprite.color.r < 0.1f);
            // The drained spear realizes again as a plain spear.
            var spear = Star.abstractPhysicalObject;
            // Dropping the realized object makes Realize build a fresh one from the abstract
            // object alone, which shows the class its stored state now picks.
            spear.realizedObject = null;
            spear.Realize();
            Assert.IsType<Spear>(spear.realizedObject);

            try
            {
                // With PermanentStarSpear on, the spear keeps full red after a kill and still
                // realizes as a star spear.
                output = HostRun.Play("option PermanentStarSpear true", "save food=3", "game SU_A01 10 5", "frames 5", "give Spear", "craft", "spawn Centipede 25 2", "throw", "frames 2");
                Assert.Contains("Centipede died", output);
                Assert.Equal(1f, StarSprite.color.r);
                spear = Star.abstractPhysicalObject;
                spear.realizedObject = null;
                spear.Realize();
                Assert.Equal("StarSpear", spear.realizedObject.GetType().Name);
            }
            finally
            {
                // Options live in the one host shared by all tests, so the option is turned back
                // off even when an assertion fails.
                HostRun.Play("option PermanentStarSpear false");
            }
        }

        [Fact]
        public void BombKillsWithin350AndSparesTheCharacter()
        {
            // The lizard spawns nearer the player's start (25 against 10) than the centipede (40),
            // so only the lizard should fall inside the blast range.
            var output = HostRun.Play("input", "save food=3", "game SU_A01 10 5", "frames 5", "give Rock", "give Rock", "craft",
                "spawn GreenLizard 25 2", "spawn Centipede 40 2", "frames 20");
            var pos = Me.mainBodyChunk.pos;
            output = HostRun.Play("explode", "frames 10");
            Assert.DoesNotContain("[Host] error", output);
            var creatures = Me.room.updateList.OfType<Creature>().ToList();
            Assert.True(creatures.OfType<Lizard>().Single().dead);
            Assert.False(creatures.OfType<Centipede>().Single().dead);
            Assert.False(Me.dead);
            Assert.True(Vector2.Distance(pos, Me.mainBodyChunk.pos) < 5f);
            Assert.True(Count("ShockWave") > 0);
        }

        [Fact]
        public void CanBeCraftedTakesNoStarSpearAsIngredient()
        {
            HostRun.Play("input", "save food=3", "game SU_A01 10 5", "frames 5", "give Spear", "craft");
            // With a star spear in hand nothing can be crafted, even after a rock is added.
            Assert.Equal(0, Me.CanBeCrafted());
            HostRun.Play("give Rock");
            Assert.Equal(0, Me.CanBeCrafted());
            HostRun.Play("save food=3", "game SU_A01 10 5", "frames 5", "give Spear", "give Rock");
            Assert.Equal(1, Me.CanBeCrafted());
            HostRun.Play("save food=1", "game SU_A01 10 5", "frames 5", "give Rock", "give Rock");
            Assert.Equal(0, Me.CanBeCrafted());
        }

        [Fact]
        public void RealizeMakesAStarSpearOnlyForAStar()
        {
            HostRun.Play("input", "save food=3", "game SU_A01 10 5", "frames 5", "give Spear");
            var plain = Me.grasps[0].grabbed.abstractPhysicalObject;
            plain.realizedObject = null;
            plain.Realize();
            Assert.IsType<Spear>(plain.realizedObject);

            HostRun.Play("game SU_A01 10 5", "frames 5", "give Spear", "craft");
            var star = Star.abstractPhysicalObject;
            star.realizedObject = null;
            star.Realize();
            Assert.Equal("StarSpear", star.realizedObject.GetType().Name);
        }
    }
}
