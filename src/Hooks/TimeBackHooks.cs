/*
 * Installs the game hooks that drive time reversal and keeps the shared tick clock. Forward in
 * time, TotCounter rises each game update while every creature and object module records history.
 * While reverseCounter is positive, Reverse is true and the clock falls. In that state the normal
 * Update logic of creatures, AI and objects is skipped in favour of module playback, and the
 * palette fades toward grey. Grabs, releases, shortcut moves and abstraction are intercepted to
 * add special events, and HookAllTypeUpdate extends the Update skip to subclasses by IL patching.
 */
using RWCustom;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Linq;
using Debug = UnityEngine.Debug;
using On;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using Mono.Cecil.Cil;

namespace TheCosmospectre.Hooks
{
    public static class TimeBackHooks
    {
        /// <summary>
        /// Modules keyed by abstract creature and by non-creature physical object; the weak table
        /// drops an entry once its key is collected.
        /// </summary>
        public static ConditionalWeakTable<AbstractCreature, TimeBackCreatureModule> creatureModules = new ConditionalWeakTable<AbstractCreature, TimeBackCreatureModule>();
        internal static ConditionalWeakTable<PhysicalObject, TimeBackObjectModule> objModules = new ConditionalWeakTable<PhysicalObject, TimeBackObjectModule>();
        /// <summary>
        /// Rewind span in option units; each unit means 40 ticks of history.
        /// </summary>
        public static int MaxBackLength { get => Plugin.options.BackLength; }
        /// <summary>
        /// When nonzero, it replaces backPalTimer as the palette fade amount.
        /// </summary>
        public static float ForceBlack { get; set; } = 0f;
        /// <summary>
        /// Fade amount from 0 to 1, eased each game update toward 1 while reversing or while
        /// blackPal is set.
        /// </summary>
        private static float backPalTimer = 0f;
        /// <summary>
        /// Global tick clock: +1 per game update forward, -1 in reverse, and reset when a game is
        /// created.
        /// </summary>
        private static long totCounter = 0;
        public static bool blackPal = false;
        /// <summary>
        /// Remaining game updates of reverse time; Reverse is true while this is positive.
        /// </summary>
        public static int reverseCounter = 0;
        public static void OnModsInit()
        {
            OnModsInit_Object();
            OnModsInit_Creature();
            Plugin.Log("Time Back Hooks Loaded");
        }
        static void OnModsInit_Creature()
        {
            //各种杂项初始化
            On.RainWorldGame.ctor += RainWorldGame_ctor;
            On.RainWorldGame.Update += RainWorldGame_Update;
            On.RoomCamera.ApplyPalette += RoomCamera_ApplyPalette;
            //对生物捕捉事件
            On.AbstractCreature.Abstractize += AbstractCreature_Abstractize;

            On.Creature.SpitOutOfShortCut += Creature_SpitOutOfShortCut;
            On.Creature.SuckedIntoShortCut += Creature_SuckedIntoShortCut;
            On.Creature.ctor += Creature_ctor;
            On.AbstractCreature.Update += AbstractCreature_Update;
            On.Creature.Update += Creature_Update;
            On.ArtificialIntelligence.Update += ArtificialIntelligence_Update;
            On.AbstractCreatureAI.Update += AbstractCreatureAI_Update;
            On.Creature.Grab += Creature_Grab;
            On.Creature.ReleaseGrasp += Creature_ReleaseGrasp;

            On.Room.AddObject += Room_BugFix;
            //自动ban掉其他生物的hook之前的hook
            HookAllTypeUpdate(typeof(AbstractCreature));
            HookAllTypeUpdate(typeof(AbstractCreatureAI));
            HookAllTypeUpdate(typeof(ArtificialIntelligence));
        }
        /// <summary>
        /// Scans every type in the assembly that defines UpdatableAndDeletable. A type is patched
        /// if targetType appears as a base anywhere in its chain, unless the type or an ancestor is
        /// in noType. With PhysicalObject as target and Creature banned, any type with Creature in
        /// its chain is skipped.
        /// </summary>
        static void HookAllTypeUpdate(Type targetType, params Type[] noType)
        {
            //Hook AI系列update
            Assembly assembly = Assembly.GetAssembly(typeof(UpdatableAndDeletable));
            Type[] types = assembly.GetTypes();
            foreach (Type type in types)
            {
                if (type == targetType)
                    continue;
                bool isChild = false;
                for (Type ancestor = type; ancestor.BaseType != null; ancestor = ancestor.BaseType)
                {
                    if (noType != null)
                    {
                        bool isBan = false;
                        for (int i = 0; i < noType.Length; i++)
                        {
                            if (ancestor.BaseType == noType[i] || ancestor == noType[i])
                            {
                                isBan = true;
                                if (ancestor == noType[i]) Plugin.Log("Ban hook for " + noType[i].Name);
                                break;
                            }
                        }
                        if (isBan)
                        {
                            isChild = false;
                            break;
                        }
                    }
                    if (ancestor.BaseType == targetType) isChild = true;
                }
                if (isChild)
                {
                    try
                    {
                        // The patch goes before the first ldarg.0 in Update. If Reverse is true,
                        // it loads this and every parameter, calls targetType's Update directly
                        // and returns, so the subclass body never runs but the base Update and its
                        // On hook still do. Failures are logged and that type is left unpatched.
                        ILHook ilHook = new ILHook(type.GetMethod("Update"), il =>
                        {
                            var c = new ILCursor(il);
                            var lab = c.DefineLabel();
                            c.GotoNext(i => i.MatchLdarg(0));
                            c.EmitDelegate<Func<bool>>(() => Reverse);
                            c.Emit(OpCodes.Brfalse_S, lab);
                            // Argument 0 is this, so the count is the number of parameters plus
                            // one.
                            for (int i = 0; i < type.GetMethod("Update").GetParameters().Length + 1; i++)
                                c.Emit(OpCodes.Ldarg_S, (byte)i);
                            c.Emit(OpCodes.Call, targetType.GetMethod("Update"));
                            c.Emit(OpCodes.Ret);
                            c.MarkLabel(lab);
                        });
                    }
                    catch (Exception ex)
                    {
                        Plugin.Log("Hook type " + type.Name + " Error!");
                        Debug.LogException(ex);
                    }
                }
            }
            Plugin.Log("Hook all child type of " + targetType.Name);
        }

        /// <summary>
        /// Both AI hooks skip the original update entirely while reversing.
        /// </summary>
        private static void AbstractCreatureAI_Update(On.AbstractCreatureAI.orig_Update orig, AbstractCreatureAI self, int time)
        {
            if (!Reverse) orig.Invoke(self, time);
        }

        private static void ArtificialIntelligence_Update(On.ArtificialIntelligence.orig_Update orig, ArtificialIntelligence self)
        {
            if (!Reverse) orig.Invoke(self);
        }

        /// <summary>
        /// Adds an object only if it is not already in the room's update list, so no object is
        /// listed twice.
        /// </summary>
        private static void Room_BugFix(On.Room.orig_AddObject orig, Room self, UpdatableAndDeletable obj)
        {
            if (!self.updateList.Contains(obj))
                orig.Invoke(self, obj);
        }

        /// <summary>
        /// Drives the creature's module one tick per call, in either direction of time.
        /// </summary>
        private static void Creature_Update(On.Creature.orig_Update orig, Creature self, bool eu)
        {
            if (creatureModules.TryGetValue(self.abstractCreature, out var module))
                module.Update(1);
            if (!Reverse)
                orig.Invoke(self, eu);
            else
            {
                // In reverse, chunks still run their own update, with gravity set to 0.5 for the
                // step and velocity zeroed after each chunk, and the chunk connections are
                // updated. The creature's own logic does not run.
                if (self.room != null)
                {
                    var g = self.gravity;
                    self.gravity = 0.5f;
                    foreach (var chunk in self.bodyChunks)
                    {
                        chunk.Update();
                        chunk.vel = Vector2.zero;
                    }
                    self.gravity = g;

                    foreach (var con in self.bodyChunkConnections)
                        con.Update();
                }
            }
        }

        private static void AbstractCreature_Update(On.AbstractCreature.orig_Update orig, AbstractCreature self, int time)
        {
            // Abstract creatures are driven here and realized ones from Creature_Update, so no
            // creature is stepped twice.
            if (creatureModules.TryGetValue(self, out var module) && self.realizedCreature == null)
                module.Update(time);
            if (!Reverse)
                orig.Invoke(self, time);
        }
        private static void Creature_ctor(On.Creature.orig_ctor orig, Creature self, AbstractCreature abstractCreature, World world)
        {
            orig.Invoke(self, abstractCreature, world);
            // The module belongs to the abstract creature, so a module created during an earlier
            // realization is kept along with its history.
            if (!creatureModules.TryGetValue(self.abstractCreature, out _))
                creatureModules.Add(self.abstractCreature, new TimeBackCreatureModule(self.abstractCreature));
        }

        private static void Creature_ReleaseGrasp(On.Creature.orig_ReleaseGrasp orig, Creature self, int grasp)
        {
            // Recorded before orig, while the grasp still holds the data ReleaseEvent copies.
            // Nothing is recorded in reverse, when playback itself grabs and releases.
            if (creatureModules.TryGetValue(self.abstractCreature, out var module) && !Reverse && self.grasps[grasp] != null)
                module.AddSpecialEvent(new ReleaseEvent(self, grasp, false));
            orig.Invoke(self, grasp);
        }

        private static bool Creature_Grab(On.Creature.orig_Grab orig, Creature self, PhysicalObject obj, int graspUsed, int chunkGrabbed, Creature.Grasp.Shareability shareability, float dominance, bool overrideEquallyDominant, bool pacifying)
        {
            var res = orig.Invoke(self, obj, graspUsed, chunkGrabbed, shareability, dominance, overrideEquallyDominant, pacifying);
            // Only successful grabs are recorded, after orig has run.
            if (res && creatureModules.TryGetValue(self.abstractCreature, out var module) && !Reverse)
                module.AddSpecialEvent(new GrabEvent(self, graspUsed));
            return res;
        }

        private static void Creature_SuckedIntoShortCut(On.Creature.orig_SuckedIntoShortCut orig, Creature self, IntVector2 entrancePos, bool carriedByOther)
        {
            // The room is read before orig, so the entrance's shortcut data comes from the room
            // being left.
            var room = self.room;
            orig.Invoke(self, entrancePos, carriedByOther);
            if (creatureModules.TryGetValue(self.abstractCreature, out var module) && !Reverse)
            {
                module.AddSpecialEvent(new IntoShortCutEvent(self, entrancePos));
                module.npcIntoCoordinate = room.shortcutData(entrancePos).startCoord;
            }
        }
        private static void Creature_SpitOutOfShortCut(On.Creature.orig_SpitOutOfShortCut orig, Creature self, IntVector2 pos, Room newRoom, bool spitOutAllSticks)
        {
            orig.Invoke(self, pos, newRoom, spitOutAllSticks);
            // The destination is the coordinate saved on entry, or the current position if none
            // was saved.
            if (creatureModules.TryGetValue(self.abstractCreature, out var module) && !Reverse)
                module.AddSpecialEvent(new OutShortCutEvent(self, pos, module.npcIntoCoordinate ?? self.abstractCreature.pos));
        }

        private static void AbstractCreature_Abstractize(On.AbstractCreature.orig_Abstractize orig, AbstractCreature self, WorldCoordinate coord)
        {
            // Recorded before orig, while self.pos still names the room being left.
            if (creatureModules.TryGetValue(self, out var module) && !Reverse)
                module.AddSpecialEvent(new AbstractizeCreatureEvent(self.pos, self.state, self.pos.room, coord));
            orig.Invoke(self, coord);
        }

        private static void RainWorldGame_ctor(On.RainWorldGame.orig_ctor orig, RainWorldGame self, ProcessManager manager)
        {
            orig.Invoke(self, manager);
            totCounter = 0;
        }

        private static void RainWorldGame_Update(On.RainWorldGame.orig_Update orig, RainWorldGame self)
        {
            orig.Invoke(self);
            // Reverse lasts only as long as something keeps this counter positive.
            if (reverseCounter > 0)
                reverseCounter--;
            var beforePalTimer = backPalTimer;
            // Each update closes 2% of the remaining gap: from 0 toward 1 the timer reaches 0.02
            // and then 0.0396. Values past 0.995 or below 0.005 snap to the end.
            backPalTimer = Mathf.Lerp(backPalTimer, (!Reverse && !blackPal) ? 0 : 1, 0.02f);
            if (backPalTimer > 0.995 && Reverse)
                backPalTimer = 1;
            else if (backPalTimer < 0.005 && !Reverse)
                backPalTimer = 0;
            // The fade is reapplied only when the timer moved noticeably or a forced value is set.
            if (Mathf.Abs(beforePalTimer - backPalTimer) > 0.001f || ForceBlack != 0)
                self.cameras[0].ApplyFade();
            // The clock moves after the game update, so events captured during an update carry
            // that update's tick.
            if (!Reverse)
                totCounter++;
            else totCounter--;
        }
        private static void RoomCamera_ApplyPalette(On.RoomCamera.orig_ApplyPalette orig, RoomCamera self)
        {
            // Rows 0 to 7 of the 32-wide palette are first moved toward the grey average of r, g
            // and b by t^0.25. They are then blended toward the ghost fade texture's row eight
            // higher by 0.9 t, where t is ForceBlack if nonzero and backPalTimer otherwise. With t
            // = 0.0625 that is half grey and 5.6% ghost.
            for (int i = 0; i < 32; i++)
            {
                for (int j = 8; j < 16; j++)
                {
                    Color color = self.paletteTexture.GetPixel(i, j - 8);
                    color = Color.Lerp(color, new Color((color.r + color.g + color.b) / 3f, (color.r + color.g + color.b) / 3f, (color.r + color.g + color.b) / 3f), Mathf.Pow(ForceBlack == 0 ? backPalTimer : ForceBlack, 0.25f));
                    self.paletteTexture.SetPixel(i, j - 8, Color.Lerp(color, self.ghostFadeTex.GetPixel(i, j), (ForceBlack == 0 ? backPalTimer : ForceBlack) * 0.9f));
                }
            }
            // Applied before orig, so the original palette code sees the changed texture.
            self.paletteTexture.Apply(updateMipmaps: false);
            orig.Invoke(self);
        }

        public static long TotCounter { get => totCounter; }
        public static bool Reverse { get => reverseCounter > 0; }
        static void OnModsInit_Object()
        {
            On.PhysicalObject.ctor += PhysicalObject_ctor;
            On.PhysicalObject.Update += PhysicalObject_Update;
            //Hook其他类型的Update
            HookAllTypeUpdate(typeof(PhysicalObject), typeof(Creature));
        }

        private static void PhysicalObject_ctor(On.PhysicalObject.orig_ctor orig, PhysicalObject self, AbstractPhysicalObject abstractPhysicalObject)
        {
            orig.Invoke(self, abstractPhysicalObject);
            // Creatures are left out here because they get a TimeBackCreatureModule instead.
            if (!objModules.TryGetValue(self, out _) && !(self is Creature))
                objModules.Add(self, new TimeBackObjectModule(self));
        }

        private static void PhysicalObject_Update(On.PhysicalObject.orig_Update orig, PhysicalObject self, bool eu)
        {
            // Mirrors Creature_Update: the module runs every tick, and in reverse only chunk
            // physics runs, with gravity 0.5 and velocity zeroed.
            if (objModules.TryGetValue(self, out var module))
                module.Update();
            if (!Reverse)
                orig.Invoke(self, eu);
            else
            {
                if (self.room != null)
                {
                    var g = self.gravity;
                    self.gravity = 0.5f;
                    foreach (var chunk in self.bodyChunks)
                    {
                        chunk.Update();
                        chunk.vel = Vector2.zero;
                    }
                    self.gravity = g;

                    foreach (var con in self.bodyChunkConnections)
                        con.Update();
                }
            }
        }
    }
}
