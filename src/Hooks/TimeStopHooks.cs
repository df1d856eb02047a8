/*
 * Keeps parts of the world moving while the game is paused for a time stop. IsTimeStop is true
 * when the game is paused and any player's module reports a time stop. During a stop, the Update
 * and GrafUpdate hooks drive the cameras by hand. Room.PausedUpdate on the first camera's room
 * steps this slugcat's players, lights tied to players, and objects added during the stop. Other
 * drawables are drawn with timeStacker 1 and a module-supplied random state, so they hold still
 * instead of flickering.
 */
using System.Collections.Generic;
using System.Linq;
using RWCustom;
using SlugBase.Features;
using SlugBase;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TheCosmospectre.Hooks
{
    internal static partial class TimeStopHooks
    {
        /// <summary>
        /// Objects added to any room during a stop; entries leave only once slatedForDeletetion is
        /// set after a paused step.
        /// </summary>
        public static List<UpdatableAndDeletable> pausedUpdateList = new List<UpdatableAndDeletable>();

        public static float lockMushroomMode = 0f;

        public static void OnModsInit()
        {
            On.Room.AddObject += Room_AddObject;
            On.Room.PausedUpdate += Room_PausedUpdate;
            On.RainWorldGame.Update += RainWorldGame_Update;
            On.RainWorldGame.GrafUpdate += RainWorldGame_GrafUpdate;
            On.RoomCamera.SpriteLeaser.Update += SpriteLeaser_Update;

            Plugin.Log("Time Stop Hooks Loaded");
        }

        static bool IsTimeStop(this RainWorldGame self) => self.Players.Any(i =>
        {
            if (i.realizedCreature is Player player
            && PlayerHooks.modules.TryGetValue(player, out var module)
            && module.IsTimeStop
            && self.paused)
                return true;

            return false;
        });

        /// <summary>
        /// Uses the RandomSeed of the first time-stopping module. With none, it returns the current
        /// Random.state, so assigning it back changes nothing.
        /// </summary>
        static Random.State GetRandomSeed(this RainWorldGame self)
        {
            var modules = self.Players.Select(i =>
            {
                if (i.realizedCreature is Player player
                && PlayerHooks.modules.TryGetValue(player, out var module))
                    return module;

                return null;
            }).Where(module => module != null && module.IsTimeStop);

            if (modules.Any())
                return modules.First().RandomSeed;
            return Random.state;
        }
        static void SpriteLeaser_Update(On.RoomCamera.SpriteLeaser.orig_Update orig, RoomCamera.SpriteLeaser self, float timeStacker, RoomCamera rCam, Vector2 camPos)
        {
            // Objects that handle their own paused update, and players, are left to animate
            // normally.
            if (self.drawableObject is UpdatableAndDeletable updatableAndDeletable
                    && updatableAndDeletable?.room?.game != null
                    && updatableAndDeletable.room.game.IsTimeStop()
                    && updatableAndDeletable is not IPausedUpdate
                    && updatableAndDeletable is not Player)
            {
                // timeStacker 1 drops the interpolation between previous and current positions.
                // Restoring the same random state each frame makes any random drawing repeat
                // identically.
                timeStacker = 1f;
                Random.state = updatableAndDeletable.room.game.GetRandomSeed();
            }

            orig.Invoke(self, timeStacker, rCam, camPos);
        }

        static void RainWorldGame_GrafUpdate(On.RainWorldGame.orig_GrafUpdate orig, RainWorldGame self, float timeStacker)
        {
            orig.Invoke(self, timeStacker);

            if (self.IsTimeStop())
            {
                // Vanilla draw updates stop while paused, so the cameras are redrawn here after
                // the vanilla call.
                foreach (RoomCamera roomCamera in self.cameras)
                    roomCamera.DrawUpdate(timeStacker, self.TimeSpeedFac);
            }

        }

        static void RainWorldGame_Update(On.RainWorldGame.orig_Update orig, RainWorldGame self)
        {
            // Camera updates run before the vanilla update, and only during a stop.
            if (self.IsTimeStop())
                foreach (RoomCamera roomCamera in self.cameras)
                    roomCamera.Update();

            orig.Invoke(self);
        }

        static void Room_AddObject(On.Room.orig_AddObject orig, Room self, UpdatableAndDeletable obj)
        {
            orig.Invoke(self, obj);

            if (self.game != null && self.game.IsTimeStop())
                pausedUpdateList.Add(obj);
        }
        static void Room_PausedUpdate(On.Room.orig_PausedUpdate orig, Room self)
        {
            orig.Invoke(self);

            // Only the room of the first camera gets this work, once per paused update.
            if (self.game.IsTimeStop() && self == self.game.cameras[0].room)
            {

                var camera = self.game.cameras[0];

                // Camera upkeep: position index, sound, and any pending room change once its level
                // texture is loaded.
                camera.GetCameraBestIndex();
                camera.virtualMicrophone.Update();

                if (camera.applyPosChangeWhenTextureIsLoaded && camera.levelTexture != null)
                    camera.ApplyPositionChange();

                // Collects players already stepped, so a player reached through more than one
                // leaser updates only once.
                HashSet<Player> players = new HashSet<Player>();
                for (int i = 0; i < camera.spriteLeasers.Count; i ++)
                {
                    if (camera.spriteLeasers[i].drawableObject is PlayerGraphics g && g.player.slugcatStats.name == Plugin.TheCosmospectre && !players.Contains(g.player))
                    {
                        players.Add(g.player);
                        g.player.Update(false);
                        g.player.abstractCreature.Update(1);

                        // Graphics update only while the player is still in a room after its own
                        // update.
                        if (g.player.room != null)
                        {
                            g.Update();
                            g.player.GraphicsModuleUpdated(true, false);
                        }
                    }
                    else if (camera.spriteLeasers[i].drawableObject is LightSource ls 
                        && ls.tiedToObject is Player player)
                    {
                        // Lights tied to any player are stepped and have stayAlive set on every
                        // paused step.
                        ls.Update(false);
                        ls.stayAlive = true;
                    }
                }

                for (int i = 0; i < pausedUpdateList.Count; i++)
                {
                    // Each added object gets a full step: its own update, an abstract update for
                    // creatures, and a graphics update for physical objects.
                    pausedUpdateList[i]?.Update(false);
                    if (pausedUpdateList[i] is Creature creature)
                        creature.abstractCreature.Update(1);
                    if (pausedUpdateList[i] is PhysicalObject physicsObject)
                    {
                        physicsObject.graphicsModule?.Update();
                        physicsObject.GraphicsModuleUpdated(true, false);
                    }
                }

                pausedUpdateList.RemoveAll(i => i.slatedForDeletetion);
            }
        }
    }
}
