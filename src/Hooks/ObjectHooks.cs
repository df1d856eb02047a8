/*
 * Hooks the game so a player whose slugcat name equals Plugin.TheCosmospectre survives and keeps
 * its speed near a singularity bomb, and keeps bubble grass from acting in zero gravity. It also
 * adds a taller night sky over one story room and scrolls and fades background layers. OnModsInit
 * attaches every hook, and each handler then runs inside the game method it wraps. The constructor
 * hook chooses which sky is stored in the shared static fields, and the draw hook reads
 * HudHooks.Offset and HudHooks.BgAlpha each frame to move and cross-fade the layers. While a room
 * holds an OutroEffect, its reported pixel height is raised.
 */
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MoreSlugcats;
using System.Runtime.CompilerServices;
using MonoMod.RuntimeDetour;
using Random = UnityEngine.Random;
using Custom = RWCustom.Custom;
using UnityEngine;
using On;
using System;
using System.Linq;
using TheCosmospectre.Effects;

namespace TheCosmospectre.Hooks
{
    static class ObjectHooks
    {
        /// <summary>
        /// Sky illustration chosen for the most recently built AboveCloudsView: the custom long sky
        /// in the TM_A01 story room, otherwise that view's own nightSky. Because it is static, each
        /// later constructor call overwrites it.
        /// </summary>
        public static BackgroundScene.Simple2DBackgroundIllustration NightSky;
        /// <summary>
        /// The nightSky of the most recently constructed AboveCloudsView, kept whether or not a
        /// custom sky was added beside it.
        /// </summary>
        public static BackgroundScene.Simple2DBackgroundIllustration StockNightSky;
        public static void OnModsInit()
        {
            IL.MoreSlugcats.SingularityBomb.Update += SingularityBomb_Update;
            IL.BubbleGrass.Update += BubbleGrass_Update;
            On.MoreSlugcats.SingularityBomb.Explode += SingularityBomb_Explode;
            On.BackgroundScene.BackgroundSceneElement.DrawSprites += BackgroundSceneElement_DrawSprites;
            On.AboveCloudsView.ctor += AboveCloudsView_ctor;
            // Detours the property getter through reflection; the lookup needs Static | NonPublic
            // because Room_PixelHeight_Get is private static, and renaming it makes GetMethod
            // return null.
            new Hook(typeof(Room).GetProperty("PixelHeight").GetGetMethod(), typeof(ObjectHooks).GetMethod("Room_PixelHeight_Get",System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic));

            Plugin.Log("Object Hooks Loaded");
        }

        /// <summary>
        /// Reports a fixed height whenever any entry in the room's update list is an OutroEffect,
        /// otherwise defers to the game. The value is OutroEffect.MaxHeight plus a margin of 100,
        /// times 20: a MaxHeight of 100 would give (100 + 100) * 20 = 4000. Any() scans the whole
        /// list on every call.
        /// </summary>
        static float Room_PixelHeight_Get(Func<Room, float> orig, Room self)
        {
            if (self.updateList.Any(i => i is OutroEffect))
            {
                return (OutroEffect.MaxHeight + 100f) * 20f;
            }
            return orig(self);
        }

        static void AboveCloudsView_ctor(On.AboveCloudsView.orig_ctor orig, AboveCloudsView self, Room room, RoomSettings.RoomEffect effect)
        {
            orig(self, room, effect);

            StockNightSky = self.nightSky;

            // The extra sky is added only in a story save for Plugin.TheCosmospectre and only in
            // room TM_A01, compared upper-cased so a lower-case name also matches; every other
            // view keeps just its stock sky.
            if (room.game.session is StoryGameSession story && story.saveStateNumber == Plugin.TheCosmospectre && room.abstractRoom.name.ToUpper() == "TM_A01")
            {
                // Select turns elements that are not distant buildings into null and Where drops
                // them, so only buildings switch to the non-multiply shader.
                foreach(var v in ((BackgroundScene)self).elements.Select(i => i as AboveCloudsView.DistantBuilding).Where(i => i != null))
                {
                    v.useNonMultiplyShader = true;
                }
                // The stock nightSky stays in the scene, and the draw hook cross-fades it against
                // this one. The base position (683, 1039) is the same one the draw hook rebuilds
                // every frame.
                NightSky = new BackgroundScene.Simple2DBackgroundIllustration(self, "cos_longnightsky", new Vector2(683f, 1039f));
                ((BackgroundScene)self).AddElement(NightSky);
            }
            else
            {
                NightSky = self.nightSky;
            }
        }
        /// <summary>
        /// Lets the game draw first, then overrides alpha and position on background layers, in
        /// every room that has such elements and not only TM_A01. With HudHooks.Offset at 100, the
        /// long sky moves down 20 while buildings, lightning and clouds move down 40.
        /// </summary>
        static void BackgroundSceneElement_DrawSprites(On.BackgroundScene.BackgroundSceneElement.orig_DrawSprites orig, BackgroundScene.BackgroundSceneElement self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            orig(self, sLeaser, rCam, timeStacker, camPos);

            if (self is BackgroundScene.Simple2DBackgroundIllustration illustration)
            {
                if(illustration.illustrationName == "cos_longnightsky")
                {
                    // Position is rebuilt from the fixed base each frame rather than added to.
                    // Alpha is the complement of BgAlpha, so BgAlpha 0.25 shows this sky at 0.75.
                    self.pos = new Vector2(683f, 1039f - HudHooks.Offset * 0.2f);
                    foreach (var v in sLeaser.sprites)
                    {
                        v.SetPosition(self.pos);
                        v.alpha = 1f - HudHooks.BgAlpha;
                    }
                }
                else
                {
                    // Every other 2D illustration, the stock sky included, fades by BgAlpha scaled
                    // by its own alpha: BgAlpha 1 leaves it as set and BgAlpha 0 hides it.
                    foreach (var v in sLeaser.sprites)
                        v.alpha = HudHooks.BgAlpha * illustration.alpha;
                }
            }
            else
            {
                if(self is AboveCloudsView.DistantBuilding)
                {
                    foreach(var v in sLeaser.sprites)
                    {
                        // Alpha is set outright, replacing whatever value the game's draw gave
                        // these sprites.
                        v.alpha = HudHooks.BgAlpha;
                        v.SetPosition(v.GetPosition() - Vector2.up * HudHooks.Offset * 0.4f);
                    }
                }

                if (self is AboveCloudsView.DistantLightning distantLightning)
                {
                    foreach (var v in sLeaser.sprites)
                    {
                        // Multiplied rather than set, so the alpha the game just gave the
                        // lightning is kept and only scaled down.
                        v.alpha *= HudHooks.BgAlpha;
                        v.SetPosition(v.GetPosition() - Vector2.up * HudHooks.Offset * 0.4f);
                    }
                }

                if (self is AboveCloudsView.Cloud cloud)
                {
                    foreach (var v in sLeaser.sprites)
                    {
                        v.alpha = HudHooks.BgAlpha;
                        // Height grows by the same 0.4 * Offset by which the sprite is moved down.
                        v.height = v.element.sourceSize.y + HudHooks.Offset * 0.4f;
                        v.SetPosition(v.GetPosition() - Vector2.up * HudHooks.Offset * 0.4f);
                    }
                }
            }
        }

        /// <summary>
        /// Before the first read of local 2, a bool, inserts code that loads the grass and that
        /// value, passes both to the delegate and stores the result back, so the original read sees
        /// the new value. The value is forced to false only when the first grabber is a
        /// Plugin.TheCosmospectre player and room gravity is exactly 0. Any other case returns it
        /// unchanged.
        /// </summary>
        private static void BubbleGrass_Update(ILContext il)
        {
            try
            {
                ILCursor c = new(il);
                c.GotoNext(i => i.OpCode == OpCodes.Ldloc_2);
                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Ldloc_2);
                c.EmitDelegate((BubbleGrass self, bool re) =>
                {
                    if (self.grabbedBy.Count > 0 && self.grabbedBy[0].grabber is Player p && p.slugcatStats.name == Plugin.TheCosmospectre && self.room.gravity == 0)
                    {
                        return false;
                    }
                    return re;
                });
                c.Emit(OpCodes.Stloc_2);
            }
            catch (Exception err)
            {
                // If no ldloc.2 is found, GotoNext throws before anything is emitted, so the
                // game's method stays as it was and the error is only logged.
                Debug.LogException(err);
            }
        }

        /// <summary>
        /// Never calls orig, so none of the game's own explosion code runs and every effect of the
        /// blast comes from this method.
        /// </summary>
        private static void SingularityBomb_Explode(On.MoreSlugcats.SingularityBomb.orig_Explode orig, SingularityBomb self)
        {
            {
                UnityEngine.Debug.Log("SINGULARITY EXPLODE");
                if (self.thrownBy != null)
                {
                    UnityEngine.Debug.Log("Thrower : " + self.thrownBy.abstractCreature);
                }
                else
                {
                    UnityEngine.Debug.Log("Thrower : NULL");
                }

                // The center lies 35% of the way from the current position back to last frame's:
                // pos (100, 0) and lastPos (0, 0) give (65, 0). The blue flash and the kill check
                // below use firstChunk.pos instead.
                Vector2 explodePos = Vector2.Lerp(self.firstChunk.pos, self.firstChunk.lastPos, 0.35f);
                self.room.AddObject(new MoreSlugcats.SingularityBomb.SparkFlash(self.firstChunk.pos, 300f, new UnityEngine.Color(0f, 0f, 1f)));
                self.room.AddObject(new SingularityExplosion(self.room, self, explodePos, 7, 450f, 6.2f, 10f, 280f, 0.25f, self.thrownBy, 0.3f, 160f, 1f));
                self.room.AddObject(new SingularityExplosion(self.room, self, explodePos, 7, 2000f, 4f, 0f, 400f, 0.25f, self.thrownBy, 0.3f, 200f, 1f));
                self.room.AddObject(new Explosion.ExplosionLight(explodePos, 280f, 1f, 7, self.explodeColor));
                self.room.AddObject(new Explosion.ExplosionLight(explodePos, 230f, 1f, 3, new UnityEngine.Color(1f, 1f, 1f)));
                self.room.AddObject(new Explosion.ExplosionLight(explodePos, 2000f, 2f, 60, self.explodeColor));
                self.room.AddObject(new ShockWave(explodePos, 350f, 0.485f, 300, true));
                self.room.AddObject(new ShockWave(explodePos, 2000f, 0.185f, 180, false));

                // Each of 25 directions starts as a random unit vector. If the tile 20 px ahead is
                // solid, the vector is flipped when the opposite side is open, or rerolled once
                // without another check when both sides are solid. Each direction gets 3 sparks
                // and one smoke puff, so 75 sparks in total.
                for (int i = 0; i < 25; i++)
                {
                    UnityEngine.Vector2 a = RWCustom.Custom.RNV();
                    if (self.room.GetTile(explodePos + a * 20f).Solid)
                    {
                        if (!self.room.GetTile(explodePos - a * 20f).Solid)
                        {
                            a *= -1f;
                        }
                        else
                        {
                            a = RWCustom.Custom.RNV();
                        }
                    }
                    for (int j = 0; j < 3; j++)
                    {
                        self.room.AddObject(new Spark(explodePos + a * UnityEngine.Mathf.Lerp(30f, 60f, UnityEngine.Random.value), a * UnityEngine.Mathf.Lerp(7f, 38f, UnityEngine.Random.value) + RWCustom.Custom.RNV() * 20f * UnityEngine.Random.value, UnityEngine.Color.Lerp(self.explodeColor, new UnityEngine.Color(1f, 1f, 1f), UnityEngine.Random.value), null, 11, 28));
                    }
                    self.room.AddObject(new Explosion.FlashingSmoke(explodePos + a * 40f * UnityEngine.Random.value, a * UnityEngine.Mathf.Lerp(4f, 20f, UnityEngine.Mathf.Pow(UnityEngine.Random.value, 2f)), 1f + 0.05f * UnityEngine.Random.value, new UnityEngine.Color(1f, 1f, 1f), self.explodeColor, UnityEngine.Random.Range(3, 11)));
                }
                // Six fragments, one per 60° sector with a random offset inside it: k = 2 with a
                // random value of 0.5 gives 2.5 / 6 * 360 = 150°, thrown at speeds from 18 to 38.
                for (int k = 0; k < 6; k++)
                {
                    self.room.AddObject(new MoreSlugcats.SingularityBomb.BombFragment(explodePos, RWCustom.Custom.DegToVec(((float)k + UnityEngine.Random.value) / 6f * 360f) * UnityEngine.Mathf.Lerp(18f, 38f, UnityEngine.Random.value)));
                }
                self.room.ScreenMovement(new UnityEngine.Vector2?(explodePos), default(UnityEngine.Vector2), 0.9f);
                for (int l = 0; l < self.abstractPhysicalObject.stuckObjects.Count; l++)
                {
                    self.abstractPhysicalObject.stuckObjects[l].Deactivate();
                }
                self.room.PlaySound(SoundID.Bomb_Explode, explodePos);
                self.room.InGameNoise(new Noise.InGameNoise(explodePos, 9000f, self, 1f));
                // Visits every object in every layer. Creatures within 350 of firstChunk.pos get
                // the thrower as killTag when there is one, a Cosmospectre player included, and
                // that player is then spared from Die. Electric spears are handled at any
                // distance: an empty one is recharged and a charged one short-circuits.
                for (int i = 0;i < self.room.physicalObjects.Length; i++)
                {
                    for (int j = 0; j < self.room.physicalObjects[i].Count; j++)
                    {
                        if (self.room.physicalObjects[i][j] is Creature && RWCustom.Custom.Dist(self.room.physicalObjects[i][j].firstChunk.pos, self.firstChunk.pos) < 350f)
                        {
                            if (self.thrownBy != null)
                            {
                                (self.room.physicalObjects[i][j] as Creature).killTag = self.thrownBy.abstractCreature;
                            }

                            Player player = self.room.physicalObjects[i][j] as Player;
                            if (player == null || player.slugcatStats.name != Plugin.TheCosmospectre)
                                (self.room.physicalObjects[i][j] as Creature).Die();
                        }
                        if (self.room.physicalObjects[i][j] is MoreSlugcats.ElectricSpear)
                        {
                            if ((self.room.physicalObjects[i][j] as MoreSlugcats.ElectricSpear).abstractSpear.electricCharge == 0)
                            {
                                (self.room.physicalObjects[i][j] as MoreSlugcats.ElectricSpear).Recharge();
                            }
                            else
                            {
                                (self.room.physicalObjects[i][j] as MoreSlugcats.ElectricSpear).ExplosiveShortCircuit();
                            }
                        }
                    }
                }
                // The fear object and the last noise both reach 12000, wider than the 9000 noise
                // above. lifeTime is set to -600 only after CreateFear has built the object.
                self.CreateFear();
                self.scareObj.lifeTime = -600;
                self.scareObj.fearRange = 12000f;
                self.room.InGameNoise(new Noise.InGameNoise(self.firstChunk.pos, 12000f, self, 1f));
            }
        }

        /// <summary>
        /// Applies two patches of the same shape. After a BodyChunk is stored in local 6, and again
        /// after one is stored in local 12, a check branches when the chunk's owner is a
        /// Plugin.TheCosmospectre player. Each branch lands just past the next write to that
        /// chunk's vel, a new Vector2 in the first case and a product in the second. For such a
        /// player, everything from the check through that velocity write is skipped, so the chunk
        /// keeps its speed.
        /// </summary>
        private static void SingularityBomb_Update(ILContext il)
        {
            try
            {
                ILCursor c = new(il);
                // Both labels are created up front and marked only when the cursor reaches the
                // velocity writes, because the branches jump forward.
                ILLabel label = c.DefineLabel();
                ILLabel label2 = c.DefineLabel();
                c.GotoNext(MoveType.After, i => i.MatchStloc(6));
                c.Emit(OpCodes.Ldloc_S, (byte)6);
                c.EmitDelegate((BodyChunk chunk) =>
                {
                    return chunk.owner is Player p && p.slugcatStats.name == Plugin.TheCosmospectre;
                });
                c.Emit(OpCodes.Brtrue_S, label);
                c.GotoNext(MoveType.After, i => i.MatchNewobj<Vector2>(), i => i.MatchStfld<BodyChunk>("vel"));
                c.MarkLabel(label);

                c.GotoNext(MoveType.After, i => i.MatchStloc(12));
                c.Emit(OpCodes.Ldloc_S, (byte)12);
                c.EmitDelegate((BodyChunk chunk) =>
                {
                    return chunk.owner is Player p && p.slugcatStats.name == Plugin.TheCosmospectre;
                });
                c.Emit(OpCodes.Brtrue_S, label2);
                c.GotoNext(MoveType.After, i => i.MatchCall<Vector2>("op_Multiply"), i => i.MatchStfld<BodyChunk>("vel"));
                c.MarkLabel(label2);
            }
            catch (Exception err)
            {
                // A failed match is logged and the game keeps running.
                Debug.LogException(err);
            }
        }
    }
}
