/*
 * Records a rolling history of one creature's position, state and body, and plays it back in
 * reverse while TimeBackHooks.Reverse is true. The hooks call Update once per tick. In forward
 * time it stores a snapshot every MaxDelay ticks into events, while AddSpecialEvent stores one-off
 * records such as grabs, releases, shortcut moves and abstraction into spEvents. In reverse time,
 * Reverse pops the newest entry from either list, applies it, and interpolates toward the next
 * older one as the global clock TotCounter counts down. Each event subclass undoes its own action
 * when replayed; for example GrabEvent releases a grasp and ReleaseEvent grabs again.
 */
using RWCustom;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Runtime.CompilerServices;
using System;
using static ShortcutHandler;

namespace TheCosmospectre.Hooks
{
    /// <summary>
    /// One instance per AbstractCreature, held in TimeBackHooks.creatureModules. The creature is
    /// reached through a weak reference, so the module alone does not keep it alive.
    /// </summary>
    public class TimeBackCreatureModule
    {
        /// <summary>
        /// Periodic snapshots are taken every 3 ticks. The count limits below divide by this, so
        /// the kept span stays about MaxBackLength * 40 ticks.
        /// </summary>
        const int MaxDelay = 3;
        WeakReference<AbstractCreature> creatureRef;
        /// <summary>
        /// Periodic snapshots, oldest first; CaptureEvent trims them from the front by count.
        /// </summary>
        List<CreatureEvent> events = new List<CreatureEvent>();
        /// <summary>
        /// Event-driven snapshots added through AddSpecialEvent, oldest first; they are pruned by
        /// age rather than by count.
        /// </summary>
        List<CreatureEvent> spEvents = new List<CreatureEvent>();
        /// <summary>
        /// Event last applied in the current reverse session. Null means no session is running, and
        /// the next Reverse call starts one.
        /// </summary>
        CreatureEvent currentEvent;
        /// <summary>
        /// Next older event still to be reached; Reverse interpolates from currentEvent toward it.
        /// </summary>
        CreatureEvent preEvent;
        public TimeBackCreatureModule(AbstractCreature creature)
        {
            creatureRef = new WeakReference<AbstractCreature>(creature);
        }
        /// <summary>
        /// Ticks since the last periodic snapshot. The remainder is kept after a capture, so a step
        /// of 5 ticks triggers a capture and leaves 5 % 3 = 2 toward the next one.
        /// </summary>
        long locCounter;
        /// <summary>
        /// Number of consecutive snapshots taken while the creature was abstract; any realized
        /// snapshot resets it to zero.
        /// </summary>
        int abCounter;
        /// <summary>
        /// Shortcut start coordinate saved when the creature last entered a shortcut; TimeBackHooks
        /// passes it to OutShortCutEvent as the place to send the creature back to.
        /// </summary>
        public WorldCoordinate? npcIntoCoordinate;
        /// <summary>
        /// time is the number of ticks this call covers: 1 when called from Creature.Update, or the
        /// abstract step when called from AbstractCreature.Update.
        /// </summary>
        public void Update(int time)
        {
            locCounter += time;
            if (!TimeBackHooks.Reverse)
            {
                if (locCounter >= MaxDelay)
                {
                    CaptureEvent();
                    locCounter %= MaxDelay;
                }
                // Leaving reverse time drops the playback session, so the next reverse starts
                // fresh from the present state.
                if (currentEvent != null || preEvent != null)
                {
                    currentEvent = null;
                    preEvent = null;
                }
            }
            else
            {
                if (creatureRef.TryGetTarget(out var creature))
                    Reverse(creature);
            }
        }
        /// <summary>
        /// Appends one periodic snapshot, a full body snapshot if the creature is realized, and
        /// then enforces the history limits. It does nothing once the creature has been collected.
        /// </summary>
        public void CaptureEvent()
        {
            if (creatureRef.TryGetTarget(out var creature))
            {
                if (creature.realizedCreature != null)
                {
                    events.Add(new RealizeCreatureEvent(creature.realizedCreature));
                    abCounter = 0;
                }
                else
                {
                    events.Add(new CreatureEvent(creature.pos, creature.state));
                    abCounter++;
                }
                // A creature that stays abstract for ten times the rewind span loses its module.
                // With MaxBackLength 10 the limit is 10*40*10/3 = 1333 abstract snapshots, about
                // 4000 ticks.
                if (abCounter > TimeBackHooks.MaxBackLength * 40 * 10 / MaxDelay)
                {
                    // After removal the hooks no longer reach this module. If the creature is
                    // realized again, Creature_ctor adds a fresh, empty module.
                    TimeBackHooks.creatureModules.Remove(creature);
                    events.Clear();
                    Plugin.Log($"Remove module for {creature.creatureTemplate.type}; ID: {creature.ID}");
                }
                else
                {
                    // Keeps at most MaxBackLength * 40 / MaxDelay periodic snapshots, dropping the
                    // oldest first; with 10 that is 400/3 = 133.
                    while (events.Count > TimeBackHooks.MaxBackLength * 40 / MaxDelay)
                        events.RemoveAt(0);
                    // Special events are dropped once they are more than MaxBackLength * 40 ticks
                    // behind the global clock.
                    while (spEvents.Count > 0 && TimeBackHooks.TotCounter - spEvents[0].timeTick > TimeBackHooks.MaxBackLength * 40)
                        spEvents.RemoveAt(0);
                }
            }
        }
        public bool EnoughForReverse { get => true; }
        /// <summary>
        /// Keeps at most one special event per tick. If one was already added at the current
        /// TotCounter value, later ones in the same tick are ignored.
        /// </summary>
        public void AddSpecialEvent(CreatureEvent spEvent)
        {
            if (spEvents.Count > 0)
                if (spEvents.Last().timeTick == NowTime)
                    return;
            spEvents.Add(spEvent);
        }
        /// <summary>
        /// Called every tick while reversing. The first call of a session, when currentEvent is
        /// null, seeds playback; every later call steps back at most one event and interpolates.
        /// </summary>
        public void Reverse(AbstractCreature creature)
        {
            if (currentEvent == null && (events.Count > 0 || spEvents.Count > 0))
            {
                // Everything stuck to the creature is deactivated before it is moved. The loop
                // ends only when Deactivate takes the entry out of stuckObjects.
                while (creature.stuckObjects.Count > 0)
                    creature.stuckObjects[0].Deactivate();
                // Snapshot of the present. It is passed as nextTick, so the first replayed event
                // can react to the creature's current situation.
                var nowEvent = creature.realizedCreature == null ? new CreatureEvent(creature.pos, creature.state) : new RealizeCreatureEvent(creature.realizedCreature);
                // A creature still inside a shortcut vessel when reverse begins gets a built
                // OutShortCutEvent first. Setting inShortcut makes that event run the vessel
                // backwards instead of pushing the creature into a shortcut again.
                if (creature.realizedCreature != null && spEvents.Count > 0 && creature.world.game.shortcuts.transportVessels.Any(i => i.creature == creature.realizedCreature))
                {
                    creature.realizedCreature.inShortcut = true;
                    currentEvent = new OutShortCutEvent(creature.realizedCreature, default, creature.pos);
                }
                else currentEvent = PopLastEvent();
                preEvent = PopLastEvent();
                currentEvent.DoEventAtThisTick(creature, nowEvent);
            }
            if (preEvent != null && currentEvent != null)
            {
                // The clock falls by one each tick in reverse. Once it passes below preEvent's
                // tick, that event is reached: the current one gets its pre-tick call, the older
                // one is applied with the current one as its later neighbour, and both slots shift
                // back by one.
                if (NowTime < preEvent.timeTick)
                {
                    currentEvent.DoEventAtPreTick(creature);
                    preEvent.DoEventAtThisTick(creature, currentEvent);
                    currentEvent = preEvent;
                    preEvent = PopLastEvent();
                }
                // timeStacker runs from 0 at currentEvent's tick to 1 at preEvent's tick. For
                // ticks 300 and 297 with the clock at 299 it is (299-300)/(297-300) = 1/3.
                if (preEvent != null)
                    currentEvent.DoEventLerp(creature, preEvent, Mathf.InverseLerp(currentEvent.timeTick, preEvent.timeTick, NowTime));
            }
            else if (currentEvent != null)
            {
                // With no older event left, the last one is held in place by interpolating it
                // against itself.
                currentEvent.DoEventLerp(creature, currentEvent, 1);
            }
        }
        /// <summary>
        /// Treats both lists as one stack ordered by timeTick. It pops from the list whose last
        /// entry has the greater tick, from spEvents on a tie, and returns null when both lists are
        /// empty.
        /// </summary>
        public CreatureEvent PopLastEvent()
        {
            if (events.Count > 0 && spEvents.Count > 0)
                return events.Last().timeTick > spEvents.Last().timeTick ? events.Pop() : spEvents.Pop();
            else if (events.Count > 0)
                return events.Pop();
            else if (spEvents.Count > 0)
                return spEvents.Pop();
            return null;
        }
        public void Clear()
        {
            events.Clear();
            spEvents.Clear();
        }
        /// <summary>
        /// The global clock: it rises in forward time and falls while reversing.
        /// </summary>
        public long NowTime { get => TimeBackHooks.TotCounter; }
    }
    /// <summary>
    /// Base snapshot holding the capture tick, the abstract position and the creature state saved
    /// as strings.
    /// </summary>
    public class CreatureEvent
    {
        public readonly long timeTick;
        public readonly WorldCoordinate pos;
        public readonly string[] state;
        public CreatureEvent(WorldCoordinate pos, CreatureState state)
        {
            timeTick = TimeBackHooks.TotCounter;
            this.pos = pos;
            // The state's string form is split on the <cB> separator into the array that
            // CreatureState.LoadFromString reads back.
            this.state = System.Text.RegularExpressions.Regex.Split(state.ToString(), "<cB>");
        }
        /// <summary>
        /// nextTick is the event applied just before this one in playback, which is later in game
        /// time.
        /// </summary>
        public virtual void DoEventAtThisTick(AbstractCreature creature, CreatureEvent nextTick)
        {
            creature.pos = pos;
            // Alive and full health are set before loading, so the saved strings are laid over a
            // living baseline and any value they hold replaces these.
            creature.state.alive = true;
            if (creature.state is HealthState healthState)
            {
                healthState.health = 1;
            }
            creature.state.LoadFromString(this.state);
            if (creature.state is PlayerState playerState)
            {
                // A player marked permanently dead who is alive after loading is brought back.
                // Damage tracking, the dead flag and the kill tag are cleared, and the first
                // camera's HUD leaves game-over mode.
                if (playerState.permaDead && creature.state.alive)
                {
                    playerState.permanentDamageTracking = 0;
                    if (creature.realizedCreature is Player player)
                    {
                        player.dead = false;
                        player.killTag = null;
                        player.killTagCounter = 0;
                        player.room.game.cameras[0].hud.textPrompt.gameOverMode = false;
                        Plugin.Log($"Try save player {playerState.playerNumber} {player.dead}");
                    }
                }
                // permaDead then follows the loaded dead flag, so a death that is in the snapshot
                // is restored as well.
                playerState.permaDead = creature.state.dead;
            }
        }
        public virtual void DoEventAtPreTick(AbstractCreature creature)
        {

        }
        /// <summary>
        /// Only the tile is interpolated, while room and node stay as in this snapshot; the blended
        /// vector is converted back to an integer tile.
        /// </summary>
        public virtual void DoEventLerp(AbstractCreature creature, CreatureEvent preTick, float timeStacker)
        {
            creature.pos.Tile = IntVector2.FromVector2(Vector2.Lerp(pos.Tile.ToVector2(), preTick.pos.Tile.ToVector2(), timeStacker));
        }
    }
    /// <summary>
    /// Recorded just before a creature is abstracted, together with the room it was in and the
    /// coordinate it was abstracted to.
    /// </summary>
    public class AbstractizeCreatureEvent : CreatureEvent
    {
        readonly int lastRoomIndex;
        readonly WorldCoordinate coord;
        public AbstractizeCreatureEvent(WorldCoordinate pos, CreatureState state, int lastRoomIndex, WorldCoordinate coord) : base(pos, state)
        {
            this.lastRoomIndex = lastRoomIndex;
            this.coord = coord;
        }
        public override void DoEventAtThisTick(AbstractCreature creature, CreatureEvent nextTick)
        {
            base.DoEventAtThisTick(creature, nextTick);
            // Replay moves the creature back toward its old room. If the destination node was a
            // den, it goes through the den; otherwise the old room is realized and the creature
            // changes rooms to its exit toward pos.room, or goes to the den coordinate when no
            // such exit exists. Exceptions are logged.
            if (creature.world.GetAbstractRoom(lastRoomIndex).nodes[coord.abstractNode].type == AbstractRoomNode.Type.Den)
                creature.OpportunityToEnterDen(coord);
            else
            {
                var room = creature.world.GetAbstractRoom(lastRoomIndex);
                if (room.realizedRoom == null)
                {
                    room.RealizeRoom(creature.world, creature.world.game);
                    Plugin.Log("Realized room " + room.name + " by AbstractizeCreatureEvent");
                }
                try
                {
                    if (room.ExitIndex(pos.room) != -1)
                        creature.ChangeRooms(new WorldCoordinate(lastRoomIndex, 0, 0, room.ExitIndex(pos.room)));
                    else creature.OpportunityToEnterDen(coord);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }
    /// <summary>
    /// Snapshot of a realized creature that adds every body chunk position and the stun value.
    /// </summary>
    public class RealizeCreatureEvent : CreatureEvent
    {
        readonly Vector2[] chunkPos;
        readonly int stun;
        public RealizeCreatureEvent(Creature creature) : base(creature.abstractCreature.pos, creature.abstractCreature.state)
        {
            chunkPos = creature.bodyChunks.Select(i => i.pos).ToArray();
            stun = creature.stun;
        }
        public override void DoEventAtThisTick(AbstractCreature creature, CreatureEvent nextTick)
        {
            base.DoEventAtThisTick(creature, nextTick);
            try
            {
                // An abstract creature is realized first. If that throws, the exception is logged
                // and the body is left unchanged.
                if (creature.realizedCreature == null)
                    creature.RealizeInRoom();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return;
            }
            // Chunks are placed only when nothing holds the creature, so a grabbed creature stays
            // with its holder. Each chunk's lastPos takes its old position before the move.
            if (creature.realizedCreature.grabbedBy.Count == 0)
            {
                for (int i = 0; i < creature.realizedCreature.bodyChunks.Length; i++)
                {
                    creature.realizedCreature.bodyChunks[i].lastPos = creature.realizedCreature.bodyChunks[i].pos;
                    creature.realizedCreature.bodyChunks[i].pos = chunkPos[i];
                }
            }
            creature.realizedCreature.dead = creature.state.dead;
            creature.realizedCreature.stun = stun;
        }
        public override void DoEventLerp(AbstractCreature creature, CreatureEvent preTick, float timeStacker)
        {
            base.DoEventLerp(creature, preTick, timeStacker);
            // Body chunks and stun are blended only when the older event is also a realized
            // snapshot. Stun is interpolated and truncated, so 10 to 4 at 0.5 gives 7.
            if (preTick is RealizeCreatureEvent _preTick && creature.realizedCreature != null)
            {
                for (int i = 0; i < creature.realizedCreature.bodyChunks.Length; i++)
                {
                    creature.realizedCreature.bodyChunks[i].lastPos = creature.realizedCreature.bodyChunks[i].pos;
                    creature.realizedCreature.bodyChunks[i].pos = Vector2.Lerp(chunkPos[i], _preTick.chunkPos[i], timeStacker);
                }
                creature.realizedCreature.stun = (int)Mathf.Lerp(stun, _preTick.stun, timeStacker);
            }
        }
    }
    /// <summary>
    /// Recorded after a creature has entered a shortcut.
    /// </summary>
    public class IntoShortCutEvent : RealizeCreatureEvent
    {
        public readonly IntVector2 intoTile;
        public IntoShortCutEvent(Creature creature, IntVector2 tile) : base(creature)
        {
            this.intoTile = tile;
        }
        public override void DoEventAtThisTick(AbstractCreature creature, CreatureEvent nextTick)
        {
            // Replay undoes the shortcut trip. If the later event in playback was an
            // OutShortCutEvent whose vessel is still listed, the creature is spat out of it and
            // the vessel removed, and then the base class restores the body.
            if (nextTick is OutShortCutEvent outTick && outTick.vessel != null)
            {
                if (creature.world.game.shortcuts.transportVessels.Contains(outTick.vessel))
                {
                    creature.world.game.shortcuts.SpitOutCreature(outTick.vessel);
                    creature.world.game.shortcuts.transportVessels.Remove(outTick.vessel);
                    Plugin.Log("Creature enter from shortcut");
                }
            }
            else
            {
                Plugin.Log("Creature enter from abstract room");
            }
            base.DoEventAtThisTick(creature, nextTick);
        }
    }
    /// <summary>
    /// Recorded after a creature leaves a shortcut. Reverse also builds one when the creature is
    /// still in a vessel at the start of a session.
    /// </summary>
    public class OutShortCutEvent : RealizeCreatureEvent
    {
        readonly IntVector2 outTile;
        readonly WorldCoordinate coord;
        /// <summary>
        /// Vessel carrying the creature during playback; IntoShortCutEvent reads it to pull the
        /// creature out again.
        /// </summary>
        public ShortCutVessel vessel;
        public OutShortCutEvent(Creature creature, IntVector2 tile, WorldCoordinate coord) : base(creature)
        {
            this.outTile = tile;
            this.coord = coord;
        }
        public override void DoEventAtThisTick(AbstractCreature creature, CreatureEvent nextTick)
        {
            base.DoEventAtThisTick(creature, nextTick);
            if (creature.realizedCreature == null)
                return;
            // Outside a shortcut, the creature is sent back in at the exit tile, heading for
            // coord, and the new vessel is kept.
            if (!creature.realizedCreature.inShortcut)
            {
                creature.realizedCreature.NPCTransportationDestination = coord;
                creature.realizedCreature.SuckedIntoShortCut(outTile, false);
                if (creature.world.game.shortcuts.transportVessels.Any(i => i.creature == creature.realizedCreature))
                    vessel = creature.world.game.shortcuts.transportVessels.First(i => i.creature == creature.realizedCreature);
                Plugin.Log("Creature enter shortcut in back time");
            }
            else
            {
                Plugin.Log("Creature enter shortcut before back time, Reverse position");
                if (creature.world.game.shortcuts.transportVessels.Any(i => i.creature.abstractCreature == creature))
                {
                    vessel = creature.world.game.shortcuts.transportVessels.First(i => i.creature.abstractCreature == creature);
                    // Already in a vessel, the vessel's path is turned around. With lastPositions
                    // [A, B, C] and pos D the sequence is C, B, A, D, so pos becomes C and
                    // lastPositions becomes [B, A, D].
                    var vesselpos = vessel.lastPositions.Reverse().Append(vessel.pos);
                    vessel.pos = vesselpos.First();
                    vessel.lastPositions = vesselpos.Skip(1).ToArray();
                    if (vessel.room.realizedRoom == null)
                        vessel.room.RealizeRoom(creature.world, creature.world.game);
                }
            }
        }
    }
    /// <summary>
    /// Recorded after a successful grab; replaying it releases that grasp if it is still held.
    /// </summary>
    public class GrabEvent : RealizeCreatureEvent
    {
        readonly int graspUsed;
        public GrabEvent(Creature creature, int graspUsed) : base(creature)
        {
            this.graspUsed = graspUsed;
        }
        public override void DoEventAtThisTick(AbstractCreature creature, CreatureEvent nextTick)
        {
            base.DoEventAtThisTick(creature, nextTick);
            if (creature.realizedCreature.grasps[graspUsed] != null)
                creature.realizedCreature.ReleaseGrasp(graspUsed);
        }
    }
    /// <summary>
    /// Recorded before a grasp is released, with everything needed to redo the grab; replaying it
    /// grabs the object again with the same grasp, chunk, shareability and dominance.
    /// </summary>
    public class ReleaseEvent : RealizeCreatureEvent
    {
        readonly int graspUsed;
        readonly int chunkGrabbed;
        readonly Creature.Grasp.Shareability shareability;
        readonly float dominance;
        /// <summary>
        /// Weak reference, so the history does not keep the released object alive; if the object is
        /// gone, replay only restores the creature.
        /// </summary>
        WeakReference<PhysicalObject> grabbedObj;
        /// <summary>
        /// Holds overrideEquallyDominant and pacifying, in Grab's argument order.
        /// </summary>
        readonly bool[] lastTwo = new bool[2];
        public ReleaseEvent(Creature creature, int graspUsed, bool overrideEquallyDominant) : base(creature)
        {
            chunkGrabbed = creature.grasps[graspUsed].chunkGrabbed;
            this.graspUsed = graspUsed;
            shareability = creature.grasps[graspUsed].shareability;
            dominance = creature.grasps[graspUsed].dominance;
            lastTwo[0] = overrideEquallyDominant;
            lastTwo[1] = creature.grasps[graspUsed].pacifying;
            grabbedObj = new WeakReference<PhysicalObject>(creature.grasps[graspUsed].grabbed);
        }
        public override void DoEventAtThisTick(AbstractCreature creature, CreatureEvent nextTick)
        {
            base.DoEventAtThisTick(creature, nextTick);
            if (grabbedObj.TryGetTarget(out var obj))
            {
                creature.realizedCreature.Grab(obj, graspUsed, chunkGrabbed, shareability, dominance, lastTwo[0], lastTwo[1]);
            }
        }
    }
}
