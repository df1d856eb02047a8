/*
 * Runs scripted sessions through HostRun.Play and inspects the host's live objects to check the
 * character's visuals. The checks cover glyph ring sizes reported by a "state" line, ring objects
 * in the room's update list, sprite element names, the long night sky illustration and a value on
 * creature templates. A module initializer creates the debug folder before any test runs and
 * registers its removal at process exit. Tests that change options or the start character restore
 * them in finally blocks, so the change does not leak into other tests that use the same host.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Example;
using Nutils.hook;
using Xunit;

namespace TheCosmospectre.Tests
{
    public class LooksTests
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current directory; the exit handler
        /// deletes either this folder or its parent, depending on what the initializer created.
        /// </summary>
        private const string DebugFolder = "Debug/cosmos";

        /// <summary>
        /// Debug mode is read once at boot, so the folder is made when the test assembly loads, before
        /// the host boots, and removed when the run ends (only when this run made it).
        /// </summary>
        [ModuleInitializer]
        internal static void MakeDebugFolder()
        {
            // An existing folder is left alone and no deletion is registered, so a folder that was
            // there before the run survives it.
            if (Directory.Exists(DebugFolder))
                return;
            // Checked before CreateDirectory, which also creates missing parents: if "Debug" was
            // absent, the whole "Debug" tree is removed at exit, otherwise only "cosmos" inside
            // it.
            var madeParent = !Directory.Exists("Debug");
            Directory.CreateDirectory(DebugFolder);
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                try
                {
                    // An IOException during deletion is swallowed and the folder is left behind;
                    // other exception types are not caught here.
                    Directory.Delete(madeParent ? "Debug" : DebugFolder, true);
                }
                catch (IOException)
                {
                }
            };
        }

        /// <summary>
        /// Appends "state", splits the output into lines and takes the last one with the ring
        /// prefix; Substring(20) cuts the 20 characters of "[State] glyph rings:" and Trim drops
        /// the space, leaving sizes such as "5 6", or "" when none follow. Last throws if no such
        /// line was printed.
        /// </summary>
        private static string Rings(params string[] lines)
            => HostRun.Play(lines.Append("state").ToArray()).Split('\n').Last(l => l.StartsWith("[State] glyph rings:")).Substring(20).Trim();

        /// <summary>
        /// Matches by runtime type name, so every CircleSymbol in the player's current room is
        /// returned; callers compare these arrays element by element and by object identity through
        /// Intersect.
        /// </summary>
        private static object[] RingObjects => HostRun.Player.room.updateList.Where(o => o.GetType().Name == "CircleSymbol").ToArray<object>();

        [Fact]
        public void GlyphRingCountsFollowCollectProgressAndOptions()
        {
            // 5 + 6 regions = 11 > 10: split into max(11 * 2 / 5, 5) = 5 and 6.
            Assert.Equal("5 6", Rings("save collect=SU,HI,SB,SS,SL,TM", "game SU_A01 10 5", "frames 40"));
            // 5 + 2 = 7: one outer ring.
            Assert.Equal("7", Rings("save collect=SU,HI", "game SU_A01 10 5", "frames 40"));
            // Script options persist in the host, so the finally puts UnlockedAllToken and
            // ShowGlyph back even when an assertion fails.
            try
            {
                // The all-token unlock counts 20: 8 and 12.
                Assert.Equal("8 12", Rings("option UnlockedAllToken true", "save collect=SU", "game SU_A01 10 5", "frames 40"));
                // With ShowGlyph off, nothing follows the ring prefix, so Rings returns the empty
                // string even with six regions collected.
                Assert.Equal("", Rings("option UnlockedAllToken false", "option ShowGlyph false", "save collect=SU,HI,SB,SS,SL,TM", "game SU_A01 10 5", "frames 40"));
            }
            finally
            {
                HostRun.Play("option UnlockedAllToken false", "option ShowGlyph true");
            }

            // Staying in the room keeps the rings; entering another room makes new ones there.
            HostRun.Play("save collect=SU,HI,SB,SS,SL,TM", "game HI_ZG 40 2", "frames 5");
            // Snapshot after 5 frames in HI_ZG; after 20 more frames the same objects, in the same
            // order, must still be there.
            var first = RingObjects;
            HostRun.Play("frames 20");
            Assert.Equal(first, RingObjects);
            // Holding right for 150 frames must end in HI_A01; the final empty input releases the
            // stick so later scripts start with nothing held.
            HostRun.Play("input x=1", "frames 150", "input");
            Assert.Equal("HI_A01", HostRun.Player.room.abstractRoom.name);
            Assert.Equal(2, RingObjects.Length);
            // No object survives from the old room: the rings in HI_A01 are new instances.
            Assert.Empty(RingObjects.Intersect(first));

            // Sprites made again in the same room get both rings made again.
            first = RingObjects;
            // Calling InitiateSprites directly on the player's sprite leaser rebuilds its sprites
            // without a room change; two frames later both rings must be fresh objects.
            var leaser = Host.game.cameras[0].spriteLeasers.First(l => l.drawableObject is PlayerGraphics);
            leaser.drawableObject.InitiateSprites(leaser, Host.game.cameras[0]);
            HostRun.Play("frames 2");
            Assert.Equal(2, RingObjects.Length);
            Assert.Empty(RingObjects.Intersect(first));
        }

        [Fact]
        public void SpritesUseCosmoElementsAndTheTailCycles()
        {
            HostRun.Play("save", "game SU_A01 10 5", "frames 5");
            var leaser = Host.game.cameras[0].spriteLeasers.First(l => l.drawableObject is PlayerGraphics);
            // Only the first ten sprites are checked, and every one must use an element whose name
            // starts with "Cosmo".
            var names = leaser.sprites.Take(10).Select(s => s.element.name).ToList();
            Assert.All(names, n => Assert.StartsWith("Cosmo", n));
            Assert.Contains("CosmoBodyA", names);
            Assert.Contains("CosmoFaceA0", names);
            // Samples sprite 2's element over 15 single frames; Distinct and OrderBy give a sorted
            // set, so the result doesn't depend on which texture the cycle starts on.
            var tails = Enumerable.Range(0, 15).Select(_ =>
            {
                HostRun.Play("frames 1");
                return leaser.sprites[2].element.name;
            }).Distinct().OrderBy(n => n);
            // Exactly these three tail textures must appear within those 15 frames, no more and no
            // fewer.
            Assert.Equal(new[] { "CosmoTailTexture1", "CosmoTailTexture2", "CosmoTailTexture3" }, tails);
        }

        private static BackgroundScene.Simple2DBackgroundIllustration[] LongSky()
            => HostRun.Player.room.updateList.OfType<BackgroundScene.Simple2DBackgroundIllustration>().Where(i => i.illustrationName == "cos_longnightsky").ToArray();

        [Fact]
        public void LongNightSkyOnlyInTM_A01ForTheCharacter()
        {
            HostRun.Play("save", "game TM_A01", "frames 5");
            var sky = Assert.Single(LongSky());
            // The sky must also be drawn: some camera sprite leaser must hold it as its drawable
            // object.
            Assert.Contains(Host.game.cameras[0].spriteLeasers, l => l.drawableObject == sky);

            HostRun.Play("game SU_A01 10 5", "frames 5");
            Assert.Empty(LongSky());
            try
            {
                // startCharacter is static, so the finally sets it back to Plugin.TheCosmospectre
                // even if an assertion fails.
                RainWorldGame.startCharacter = SlugcatStats.Name.White;
                HostRun.Play("game TM_A01", "frames 5");
                Assert.Empty(LongSky());
                // For White the room still has an AboveCloudsView and no long night sky.
                Assert.Contains(HostRun.Player.room.updateList, o => o is AboveCloudsView);
            }
            finally
            {
                RainWorldGame.startCharacter = Plugin.TheCosmospectre;
            }
        }

        [Fact]
        public void BigEelsAndDeerGiveHugeMeat()
        {
            // The discarded read of BootOutput runs before any template is looked up.
            _ = HostRun.BootOutput;
            Assert.Equal(114514, StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.BigEel).meatPoints);
            Assert.Equal(114514, StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.Deer).meatPoints);
            // Centipede checks that the value is not put on every template.
            Assert.NotEqual(114514, StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.Centipede).meatPoints);
        }

        [Fact]
        public void DebugKeyLCollectsAllRegions()
        {
            Assert.Contains("Debug Enable", HostRun.BootOutput);
            // L is held for two frames and then released; the output must log the unlock.
            var output = HostRun.Play("save collect=SU", "game SU_A01 10 5", "frames 5", "hold L", "frames 2", "release L", "frames 2");
            Assert.Contains("Unlock all collect", output);
            // Reads the CollectData stored under Plugin.CollectName in the death-persistent save;
            // both sides are sorted, so the order in which regions were stored doesn't matter.
            Assert.True(Host.game.GetStorySession.saveState.deathPersistentSaveData.TryGetCustomValue<CollectData>(Plugin.CollectName, out var data));
            Assert.Equal(Plugin.AllCollectRegion.OrderBy(r => r), data.data.Select(r => r.region).OrderBy(r => r));
        }
    }
}
