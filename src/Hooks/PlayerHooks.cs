/*
 * Adds game hooks that give one slugcat, Plugin.TheCosmospectre, per-player module state, two
 * crafting recipes, tutorial prompts and a noclip mode. OnModsInit creates the module table and
 * registers every On and IL hook, so it must run before any hooked method fires. Player_ctor
 * creates a PlayerModule, and the update, input and room hooks pass work on to it. NeedNoClip is
 * the shared test: ZeroGSwim uses it to run vanilla Update as if underwater with walls read as
 * air, and the creature hooks use it to drop or refuse grabs and attachments on a noclipping
 * player.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Mono.Cecil.Cil;
using MonoMod.Cil;
using UnityEngine;
using RWCustom;
using SlugBase;
using Nutils.hook;

namespace TheCosmospectre.Hooks
{
    public static class PlayerHooks
    {
        /// <summary>
        /// True only while ZeroGSwim is inside the vanilla Player.Update, and Room_GetTile_int_int
        /// reads it during that time. It is static, so it applies to every GetTile call made during
        /// that window, whoever makes the call.
        /// </summary>
        private static bool needNoclip = false;
        /// <summary>
        /// Holds weak keys, so an entry goes away when its Player is collected. Entries are created
        /// only in Player_ctor, and the field stays null until OnModsInit runs.
        /// </summary>
        public static ConditionalWeakTable<Player, PlayerModule> modules;
        #region Tweaks
        /// <summary>
        /// Matches the branch on PickupPressed and input[0].pckp. MoveType.After puts the cursor
        /// just after that branch, on the path taken when it falls through.
        /// </summary>
        private static void Player_GrabUpdate_CraftIL(ILContext il)
        {
            try
            {
                var c = new ILCursor(il);

                c.GotoNext(
                    MoveType.After,
                    i => i.MatchLdarg(0),
                    i => i.MatchCall<Player>("PickupPressed"),
                    i => i.MatchLdarg(0),
                    i => i.MatchCall<Player>("get_input"),
                    i => i.MatchLdcI4(0),
                    i => i.MatchLdelema<Player.InputPackage>(),
                    i => i.MatchLdfld<Player.InputPackage>("pckp"),
                    i => i.OpCode == OpCodes.Brfalse
                );

                var label = c.DefineLabel();

                c.Emit(OpCodes.Ldarg_0);
                // Sets craftingObject as a side effect and leaves the same bool on the stack for
                // the branch that follows. It is true only for this slugcat with a recipe that
                // CanBeCrafted accepts.
                c.EmitDelegate((Player player) => player.craftingObject = player.slugcatStats.name == Plugin.TheCosmospectre && CanBeCrafted(player) != 0);
                c.Emit(OpCodes.Brfalse, label);
                // When crafting applies, the emitted code stores 1 into local 1 and -1 into local
                // 6 of GrabUpdate. It then continues at the label, where the vanilla code resumes.
                c.Emit(OpCodes.Ldc_I4_1);
                c.Emit(OpCodes.Stloc_1);
                c.Emit(OpCodes.Ldc_I4_M1);
                c.Emit(OpCodes.Stloc_S, (byte)6);
                c.MarkLabel(label);
            }
            catch (Exception e)
            {
                // If the pattern is not found, GrabUpdate stays unpatched and the error is only
                // logged.
                UnityEngine.Debug.LogException(e);
            }
        }
        /// <summary>
        /// The module's crafting replaces the vanilla spit-up only while a recipe matches.
        /// Otherwise the vanilla method runs.
        /// </summary>
        private static void Player_SpitUpCraftedObject(On.Player.orig_SpitUpCraftedObject orig, Player self)
        {
            if (modules.TryGetValue(self, out var module) && CanBeCrafted(self) != 0) module.SpitUpCraftedObject();
            else orig(self);
        }
        /// <summary>
        /// Returns a recipe id. It gives 1 for a non-StarSpear spear in either hand with at least 1
        /// food, and 2 for rocks in both hands with at least 2 food. The spear test runs first, so
        /// a spear plus a rock with 1 food gives 1. Two rocks with only 1 food give 0, and any
        /// other slugcat always gets 0.
        /// </summary>
        public static int CanBeCrafted(this Player player)
        {
            if (player.slugcatStats.name == Plugin.TheCosmospectre)
            {
                if (((player.grasps[0]?.grabbed is Spear && !(player.grasps[0]?.grabbed is Objects.StarSpear)) ||
                    (player.grasps[1]?.grabbed is Spear && !(player.grasps[1]?.grabbed is Objects.StarSpear))) &&
                    player.FoodInStomach >= 1) return 1;

                if (player.grasps[0]?.grabbed is Rock && player.grasps[1]?.grabbed is Rock && player.FoodInStomach >= 2) return 2;
            }
            return 0;
        }
        private static void BigJellyFish_Update(On.MoreSlugcats.BigJellyFish.orig_Update orig, MoreSlugcats.BigJellyFish self, bool eu)
        {
            orig(self, eu);
            // Runs after the vanilla update, so any latch made on a noclipping player during this
            // frame is cleared before the frame ends.
            for (int i = 0; i < self.latchOnToBodyChunks.Length; i++)
            {
                if (self.latchOnToBodyChunks[i]?.owner is Player p && NeedNoClip(p))
                    self.latchOnToBodyChunks[i] = null;
            }
        }
        private static void Inspector_Update(On.MoreSlugcats.Inspector.orig_Update orig, MoreSlugcats.Inspector self, bool eu)
        {
            orig(self, eu);
            // Same pattern as the jellyfish hook: clears every head grab slot whose chunk belongs
            // to a noclipping player.
            for (int i = 0; i < self.headGrabChunk.Length; i++)
            {
                if (self.headGrabChunk[i]?.owner is Player p && NeedNoClip(p))
                    self.headGrabChunk[i] = null;
            }
        }
        private static void Tongue_Update(On.TubeWorm.Tongue.orig_Update orig, TubeWorm.Tongue self)
        {
            orig(self);
            // Released rather than nulled, so the tongue goes through its normal detach path.
            if (self.attachedChunk?.owner is Player p && NeedNoClip(p))
                self.Release();
        }
        private static void AttachedBee_Update(On.SporePlant.AttachedBee.orig_Update orig, SporePlant.AttachedBee self, bool eu)
        {
            orig(self, eu);
            // A bee stuck to a noclipping player is removed entirely, not just detached.
            if (self.attachedChunk?.owner is Player p && NeedNoClip(p))
                self.Destroy();
        }
        private static void LizardTongue_Update(On.LizardTongue.orig_Update orig, LizardTongue self)
        {
            orig(self);
            if (self.attached?.owner is Player p && NeedNoClip(p))
                self.attached = null;
        }
        private static void Worm_Update(On.WormGrass.Worm.orig_Update orig, WormGrass.Worm self, bool eu)
        {
            orig(self, eu);
            if (self.attachedChunk?.owner is Player p && NeedNoClip(p))
                self.attachedChunk = null;
        }
        private static void DaddyLongLegs_Eat(On.DaddyLongLegs.orig_Eat orig, DaddyLongLegs self, bool eu)
        {
            orig(self, eu);
            // Runs after the vanilla Eat and drops every eat entry whose chunk belongs to a
            // noclipping player, so those entries are not kept for the next call.
            self.eatObjects.RemoveAll(i => i.chunk.owner is Player p && NeedNoClip(p));
        }
        private static void DaddyTentacle_Update(On.DaddyTentacle.orig_Update orig, DaddyTentacle self)
        {
            orig(self);
            if (self.grabChunk?.owner is Player p && NeedNoClip(p))
                self.grabChunk = null;
        }
        /// <summary>
        /// Returns false without calling orig, so no grasp is created. Callers see the grab as a
        /// failure.
        /// </summary>
        private static bool Creature_Grab(On.Creature.orig_Grab orig, Creature self, PhysicalObject obj, int graspUsed, int chunkGrabbed, Creature.Grasp.Shareability shareability, float dominance, bool overrideEquallyDominant, bool pacifying)
        {
            if (obj is Player p && NeedNoClip(p)) 
                return false;
            return orig(self, obj, graspUsed, chunkGrabbed, shareability, dominance, overrideEquallyDominant, pacifying);
        }
        private static bool Bee_HuntChunkIfPossible(On.SporePlant.Bee.orig_HuntChunkIfPossible orig, SporePlant.Bee self, BodyChunk potentialHuntChunk)
        {
            // Rejecting the hunt target here, together with Bee_Attach, keeps bees off the player
            // both before contact and at contact.
            if (potentialHuntChunk.owner is Player p && NeedNoClip(p))
                return false;
            return orig(self, potentialHuntChunk);
        }
        private static void Bee_Attach(On.SporePlant.Bee.orig_Attach orig, SporePlant.Bee self, BodyChunk chunk)
        {
            if (chunk?.owner is Player p && NeedNoClip(p))
                return;
            orig(self, chunk);
        }
        private static void Bulb_Update(On.DaddyCorruption.Bulb.orig_Update orig, DaddyCorruption.Bulb self)
        {
            orig(self);
            if (self.eatChunk?.owner is Player p && NeedNoClip(p))
                self.eatChunk = null;
        }
        /// <summary>
        /// Finds the DistLess call that compares a creature chunk's distance with chunk radius plus
        /// bulb radius. The bool result is then passed through a delegate.
        /// </summary>
        private static void Bulb_UpdateIL(ILContext il)
        {
            try
            {
                var c = new ILCursor(il);

                c.GotoNext(
                    MoveType.After,
                    i => i.MatchLdfld<BodyChunk>("rad"),
                    i => i.MatchLdarg(0),
                    i => i.MatchLdfld<DaddyCorruption.Bulb>("rad"),
                    i => i.MatchAdd(),
                    i => i.MatchCall(out var method) && method.Name.Contains("DistLess")
                );

                c.Emit(OpCodes.Ldarg_0);
                // Local 8 is used by the delegate as an index into the room's abstract creature
                // list.
                c.Emit(OpCodes.Ldloc_S, (byte)8);
                // Forces the distance test to fail for a noclipping player, so the bulb never
                // reaches the player. For any other creature the vanilla result passes through
                // unchanged.
                c.EmitDelegate((bool re, DaddyCorruption.Bulb self, int index) => 
                {
                    if (((UpdatableAndDeletable)self.owner).room.abstractRoom.creatures[index].realizedCreature is Player p && NeedNoClip(p)) return false;
                    return re;
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Unlike the other IL hooks here, a failed match is rethrown rather than only
                // logged.
                throw;
            }
        }
        private static void Player_MovementUpdate(On.Player.orig_MovementUpdate orig, Player self, bool eu)
        {
            orig(self, eu);
            // Applies only to this slugcat in a room with gravity exactly 0 and once shortcutDelay
            // has run out. With MSC on, the player must also not be riding on a back and not be
            // held by another player.
            if (self.slugcatStats.name == Plugin.TheCosmospectre && self.room != null && self.room.gravity == 0f && self.shortcutDelay < 1 && (!ModManager.MSC || (self.onBack == null && (self.grabbedBy.Count == 0 || !(self.grabbedBy[0].grabber is Player))))) 
            {
                // Checks both body chunks. Once chunk 0 sets enteringShortCut, the HasValue test
                // skips chunk 1, so the first matching chunk wins.
                for (int i = 0; i < 2; i++)
                {
                    // Only real shortcut entrances count. Dead ends, creature holes and NPC
                    // transport entrances are excluded, so the player cannot be pulled into them.
                    if (!self.enteringShortCut.HasValue && self.room.GetTile(self.bodyChunks[i].pos).Terrain == Room.Tile.TerrainType.ShortcutEntrance 
                        && self.room.shortcutData(self.room.GetTilePosition(self.bodyChunks[i].pos)).shortCutType != ShortcutData.Type.DeadEnd
                        && self.room.shortcutData(self.room.GetTilePosition(self.bodyChunks[i].pos)).shortCutType != ShortcutData.Type.CreatureHole
                        && self.room.shortcutData(self.room.GetTilePosition(self.bodyChunks[i].pos)).shortCutType != ShortcutData.Type.NPCTransportation) 
                    {
                        self.enteringShortCut = self.room.GetTilePosition(self.bodyChunks[i].pos);
                    }
                }
            }
        }
        private static void Creature_Violence(On.Creature.orig_Violence orig, Creature self, BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, Creature.DamageType type, float damage, float stunBonus)
        {
            // The call returns before orig, so a noclipping player takes no damage, stun or
            // knockback from any source.
            if (self is Player p && NeedNoClip(p)) return;
            orig(self, source, directionAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);
        }
        /// <summary>
        /// Holds in two cases: this slugcat in a room with gravity exactly 0, or any player whose
        /// module is in waitWarp, regardless of gravity. With gravity 0.01 and no waitWarp it is
        /// false.
        /// </summary>
        public static bool NeedNoClip(this Player self) 
            => (self.slugcatStats.name == Plugin.TheCosmospectre && self.room != null && self.room.gravity == 0f) || (modules.TryGetValue(self, out var module) && module.waitWarp);

        /// <summary>
        /// While noclipping, the vanilla Update is run as if the player were submerged. Water is
        /// enabled, the room's water object is cleared and floatWaterLevel is raised to 100000 so
        /// every position lies below the surface. Terrain and object collision are off, and
        /// needNoclip makes solid tiles read as air.
        /// </summary>
        private static void ZeroGSwim(On.Player.orig_Update orig, Player self, bool eu)
        {
            if (self.NeedNoClip())
            {
                needNoclip = true;
                self.stun = 0;
                // The room is kept in a local so the finally block restores the same room it
                // changed, even if self.room changes during orig.
                var room = self.room;
                var water = self.room.water;
                var waterObject = self.room.waterObject;
                var floatWaterLevel = self.room.floatWaterLevel;
                try
                {
                    self.room.water = true;
                    self.room.waterObject = null;
                    self.room.floatWaterLevel = 100000f;
                    self.CollideWithTerrain = false;
                    self.CollideWithObjects = false;
                    self.canBeHitByWeapons = false;
                    self.slugcatStats.generalVisibilityBonus = -100f;
                    orig(self, eu);
                    // Set after orig, so swimming never drains air. Terrain collision comes back
                    // on right after the update. Object collision and weapon hits stay off until a
                    // later frame takes the else branch.
                    self.airInLungs = 1f;
                    self.CollideWithTerrain = true;

                    self.abstractCreature.tentacleImmune = true;
                    while (self.grabbedBy.Count > 0) self.grabbedBy[0].grabber.ReleaseGrasp(self.grabbedBy[0].grabber.grasps.IndexOf(self.grabbedBy[0]));
                }
                finally
                {
                    // Runs even if orig throws, so the room's water state and the static flag
                    // never outlive this call.
                    room.water = water;
                    room.floatWaterLevel = floatWaterLevel;
                    room.waterObject = waterObject;
                    needNoclip = false;
                }
            }
            else
            {
                // Restores the defaults every frame that noclip is off, undoing what the noclip
                // branch left changed.
                self.abstractCreature.tentacleImmune = false;
                self.slugcatStats.generalVisibilityBonus = 0f;
                self.canBeHitByWeapons = true;
                self.CollideWithObjects = true;
                self.cantBeGrabbedCounter = 0;
                orig(self, eu);
            }
        }
        private static void Player_NewRoom(On.Player.orig_NewRoom orig, Player self, Room newRoom)
        {
            if (modules.TryGetValue(self, out var module))
            {
                // Puts the old room's gravity back to the value recorded when the player entered
                // it, so a custom gravity does not stay on the room.
                self.room.gravity = module.origGravity;
            }
            orig(self, newRoom);
            if (modules.TryGetValue(self, out module))
            {
                // The zero-g test reads the new room's own gravity before any custom value is
                // applied. The prompt shows once per save, because the callback sets zeroGMessage
                // and stores the progress data.
                if (newRoom.gravity == 0f && SaveDataTool.TryGetSaveData(self, out var data))
                {
                    var re = SaveDataTool.ForceGet<ProgressData>(data, Plugin.ProgressName);
                    
                    if (!re.zeroGMessage && self.abstractCreature.world.game.cameras[0]?.hud?.textPrompt is not null) 
                    {
                        SaveDataTool.LoadCustomMessage(
                            self.abstractCreature.world.game.cameras[0].hud.textPrompt,
                            "Tutorial",
                            () => {
                                re.zeroGMessage = true;
                                DeathSaveDataHook.TrySetCustomValue(data, Plugin.ProgressName, re);
                            },
                            true, true, '^', 2);
                    }
                }

                // Must be recorded before customGravity overwrites it. Otherwise the room's real
                // gravity would be lost for the restore on the next room change.
                module.origGravity = newRoom.gravity;
                if (module.customGravityEnable) 
                { 
                    newRoom.gravity = module.customGravity; 
                }
            }
        }
        private static Room.Tile Room_GetTile_int_int(On.Room.orig_GetTile_int_int orig, Room self, int x, int y)
        {
            var re = orig(self, x, y);
            // During noclip, Solid, Floor and Slope tiles come back as Air. Beams, wall-behind,
            // shortcut and water data are copied over unchanged. Other terrain types are returned
            // as is.
            if (needNoclip && (re.Terrain == Room.Tile.TerrainType.Solid || re.Terrain == Room.Tile.TerrainType.Floor || re.Terrain == Room.Tile.TerrainType.Slope))
                return new Room.Tile(x, y, Room.Tile.TerrainType.Air, re.verticalBeam, re.horizontalBeam, re.wallbehind, re.shortCut, re.waterInt);
            return re;
        }
        private static void Player_DisableDrip(ILContext il)
        {
            try {
                var c = new ILCursor(il);
                // Handles each WaterDrip construction in the method. The cursor stops before each
                // newobj, and the next search starts after the AddObject that follows it.
                while (c.TryGotoNext(
                    i => i.MatchNewobj<WaterDrip>()
                ))
                {
                    var label1 = c.DefineLabel();
                    var label2 = c.DefineLabel();
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate((Player player) =>
                    {
                        return modules.TryGetValue(player, out var module) && module.DisableDrip();
                    });
                    c.Emit(OpCodes.Brfalse_S, label1);
                    // When drips are disabled, this empty delegate takes the four constructor
                    // arguments (room, position, velocity, water-colour flag) off the stack in
                    // place of the constructor. The branch then jumps past the matching AddObject
                    // call.
                    c.EmitDelegate((Room room, Vector2 pos, Vector2 vel, bool waterColor) => { });
                    c.Emit(OpCodes.Br_S, label2);
                    c.MarkLabel(label1);
                    c.GotoNext(
                        MoveType.After,
                        i => i.MatchCallOrCallvirt<Room>("AddObject")
                        );
                    c.MarkLabel(label2);
                }
            } catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }
        }
        #endregion
        #region ONHOOKS
        public static void OnModsInit()
        {
            // The table must exist before the hooks that read it are registered and can fire.
            modules = new ConditionalWeakTable<Player, PlayerModule>();

            On.Player.ctor += Player_ctor;
            On.Player.Update += Player_Update;
            On.Player.checkInput += Player_checkInput;
            On.RainWorldGame.Update += RainWorldGame_Update;
            IL.Player.GrabUpdate += Player_GrabUpdate_CraftIL;
            On.Player.SpitUpCraftedObject += Player_SpitUpCraftedObject;
            On.Player.SpitOutOfShortCut += Player_SpitOutOfShortCut;
            On.Player.MovementUpdate += Player_MovementUpdate;
            // Player.Update has two On hooks: ZeroGSwim and Player_Update.
            On.Player.Update += ZeroGSwim;
            On.Room.GetTile_int_int += Room_GetTile_int_int;
            On.Creature.Violence += Creature_Violence;
            // GrabUpdate also gets two IL edits: the crafting branch and the Rivulet check.
            IL.Player.GrabUpdate += Player_GrabUpdate;

            On.Creature.SuckedIntoShortCut += Creature_SuckedIntoShortCut;
            On.Player.NewRoom += Player_NewRoom;
            On.Creature.Grab += Creature_Grab;
            On.SporePlant.Bee.Attach += Bee_Attach;
            On.SporePlant.Bee.HuntChunkIfPossible += Bee_HuntChunkIfPossible;
            IL.DaddyCorruption.Bulb.Update += Bulb_UpdateIL;
            On.DaddyCorruption.Bulb.Update += Bulb_Update;
            On.DaddyTentacle.Update += DaddyTentacle_Update;
            On.DaddyLongLegs.Eat += DaddyLongLegs_Eat;
            On.WormGrass.Worm.Update += Worm_Update;
            On.LizardTongue.Update += LizardTongue_Update;
            On.SporePlant.AttachedBee.Update += AttachedBee_Update;
            On.TubeWorm.Tongue.Update += Tongue_Update;
            On.MoreSlugcats.Inspector.Update += Inspector_Update;
            On.Player.SlugcatGrab += Player_SlugcatGrab;
            On.MoreSlugcats.BigJellyFish.Update += BigJellyFish_Update;

            // The same drip patch is applied to three methods, each with its own WaterDrip sites.
            IL.Player.TerrainImpact += Player_DisableDrip;
            IL.Player.UpdateBodyMode += Player_DisableDrip;
            IL.Player.Update += Player_DisableDrip;
            Plugin.Log("Player Hooks Loaded");
        }

        private static void Player_SlugcatGrab(On.Player.orig_SlugcatGrab orig, Player self, PhysicalObject obj, int graspUsed)
        {
            // Runs after the vanilla grab. For this slugcat, the first rock and the first spear
            // picked up each show a one-time tutorial prompt, with last arguments 0 and 1; the
            // zero-g prompt uses 2.
            orig(self, obj, graspUsed);
            
            if (self.slugcatStats.name == Plugin.TheCosmospectre && SaveDataTool.TryGetSaveData(self, out var data)) 
            {
                if (obj is Rock) 
                {
                    // ForceGet supplies the progress record, and the callback saves the updated
                    // flag through DeathSaveDataHook when the message finishes.
                    var re = SaveDataTool.ForceGet<ProgressData>(data, Plugin.ProgressName);
                    if (!re.rockMessage) 
                    {
                        SaveDataTool.LoadCustomMessage(
                            self.abstractCreature.world.game.cameras[0].hud.textPrompt,
                            "Tutorial",
                            () => {
                                re.rockMessage = true;
                                DeathSaveDataHook.TrySetCustomValue(data, Plugin.ProgressName, re);
                            }, 
                            true, true, '^', 0);
                    }
                }
                else if (obj is Spear) 
                {
                    var re = SaveDataTool.ForceGet<ProgressData>(data, Plugin.ProgressName);
                    if (!re.spearMessage) 
                    {
                        SaveDataTool.LoadCustomMessage(
                            self.abstractCreature.world.game.cameras[0].hud.textPrompt,
                            "Tutorial",
                            () => {
                                re.spearMessage = true;
                                DeathSaveDataHook.TrySetCustomValue(data, Plugin.ProgressName, re);
                            }, 
                            true, true, '^', 1);
                    }
                }
            }
        }

        private static void RainWorldGame_Update(On.RainWorldGame.orig_Update orig, RainWorldGame self)
        {
            orig(self);
            // The Where filter keeps only realized players that have a module, so the Select never
            // yields its (null, null) fallback. UpdateReverse runs after the whole game update.
            foreach (var (module, player) in self.Players.Where(i => i.realizedCreature is Player p && modules.TryGetValue(p, out _)).Select(i => i.realizedCreature is Player p && modules.TryGetValue(p, out var m) ? (m, p) : (null, null))) {
                module.UpdateReverse(player);
            }
        }


        private static void Player_GrabUpdate(ILContext il)
        {
            try
            {
                var c = new ILCursor(il);

                // Patches only the first get_isRivulet call in GrabUpdate. ORing in this slugcat
                // makes that branch take the Rivulet path for it as well.
                c.GotoNext(
                    MoveType.After,
                    i => i.MatchCall<Player>("get_isRivulet")
                );

                c.Emit(OpCodes.Ldarg_0);
                c.EmitDelegate((bool re, Player self) => re || self.slugcatStats.name == Plugin.TheCosmospectre);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        private static void Player_checkInput(On.Player.orig_checkInput orig, Player self)
        {
            orig(self);
            // Module input handling runs after vanilla checkInput, so it sees and can change this
            // frame's input.
            if (modules.TryGetValue(self, out var module)) module.CheckInput();
        }
        private static void Player_Update(On.Player.orig_Update orig, Player self, bool eu)
        {
            orig(self, eu);
            if (modules.TryGetValue(self, out var module)) module.Update();
        }
        private static void Player_ctor(On.Player.orig_ctor orig, Player self, AbstractCreature abstractCreature, World world)
        {
            orig(self, abstractCreature, world);
            // The TryGetValue guard matters because ConditionalWeakTable.Add throws if the key is
            // already present. Only this slugcat gets a module.
            if (!modules.TryGetValue(self, out _) && self.slugcatStats.name == Plugin.TheCosmospectre) modules.Add(self, new PlayerModule(self));
        }

        /// <summary>
        /// Paired with Player_SpitOutOfShortCut. If the game is paused when a module player enters
        /// a shortcut entrance, it is unpaused so the transit can run, and tmpLocked records that.
        /// </summary>
        private static void Creature_SuckedIntoShortCut(On.Creature.orig_SuckedIntoShortCut orig, Creature self, IntVector2 entrancePos, bool carriedByOther)
        {
            if (self.room.GetTile(entrancePos).Terrain == Room.Tile.TerrainType.ShortcutEntrance && self is Player player && modules.TryGetValue(player, out var module) && self.room.game.paused)
            {
                self.room.game.paused = false;
                module.tmpLocked = true;
            }
            orig(self, entrancePos, carriedByOther);
        }

        private static void Player_SpitOutOfShortCut(On.Player.orig_SpitOutOfShortCut orig, Player self, IntVector2 pos, Room newRoom, bool spitOutAllSticks)
        {
            orig(self, pos, newRoom, spitOutAllSticks);
            if (modules.TryGetValue(self, out var module))
            {
                // Re-pauses in the destination room and clears the flag, so each entry causes at
                // most one re-pause. The mushroomMode and fade change applies only when camera 0
                // is already showing that room.
                if (module.tmpLocked)
                {
                    module.tmpLocked = false;
                    newRoom.game.paused = true;
                    if (newRoom.game.cameras[0].room == newRoom)
                    {
                        newRoom.game.cameras[0].mushroomMode = 2f;
                        newRoom.game.cameras[0].ApplyFade();
                    }
                }
            }
        }
        #endregion
    }
}
