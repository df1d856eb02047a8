/*
 * Records and replays the history of a non-creature physical object, in the same way as the
 * creature module but without special events. Update is called once per tick from the
 * PhysicalObject.Update hook. Forward in time, it snapshots chunk positions, abstract position and
 * weapon rotation every MaxDelay ticks. In reverse, Reverse walks back through the snapshots and
 * interpolates between neighbours as TotCounter falls.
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
    public class TimeBackObjectModule
    {
        const int MaxDelay = 3;
        public WeakReference<PhysicalObject> objectRef;
        List<ObjectEvent> events = new List<ObjectEvent>();
        List<ObjectEvent> spEvents = new List<ObjectEvent>();
        ObjectEvent currentEvent;
        ObjectEvent preEvent;
        public TimeBackObjectModule(PhysicalObject obj)
        {
            objectRef = new WeakReference<PhysicalObject>(obj);
        }
        long locCounter;
        int abCounter;
        public void Update()
        {
            locCounter += 1;
            if (!TimeBackHooks.Reverse)
            {
                if (locCounter >= MaxDelay)
                {
                    CaptureEvent();
                    locCounter %= MaxDelay;
                }
                if (currentEvent != null || preEvent != null)
                {
                    currentEvent = null;
                    preEvent = null;
                }
            }
            else
            {
                if (objectRef.TryGetTarget(out var obj))
                    Reverse(obj);
            }
        }
        public void CaptureEvent()
        {
            if (objectRef.TryGetTarget(out var obj))
            {
                if (obj.room != null)
                {
                    events.Add(new ObjectEvent(obj));
                    abCounter = 0;
                }
                else
                {
                    events.Add(new ObjectEvent(obj.abstractPhysicalObject));
                    abCounter++;
                }
                // Staying abstract for ten times the span removes the module. Here the division
                // comes first: 10 * 40 / 3 = 133, times 10 gives 1330.
                if (abCounter > TimeBackHooks.MaxBackLength * 40 / MaxDelay * 10)
                {
                    TimeBackHooks.objModules.Remove(obj);
                    events.Clear();
                    Plugin.Log($"Remove module for {obj.abstractPhysicalObject.type}; ID: {obj.abstractPhysicalObject.ID}");
                }
                else
                {
                    // At most MaxBackLength * 40 / MaxDelay snapshots are kept, and the oldest is
                    // dropped first.
                    while (events.Count > TimeBackHooks.MaxBackLength * 40 / MaxDelay)
                        events.RemoveAt(0);
                }
            }
        }
        public bool EnoughForReverse { get => true; }
        public void Reverse(PhysicalObject obj)
        {
            // The session starts from a snapshot of the present rather than a popped event, so
            // playback first blends from where the object is now.
            if (currentEvent == null && (events.Count > 0 || spEvents.Count > 0))
            {
                var nowEvent = obj.room == null ? new ObjectEvent(obj.abstractPhysicalObject) : new ObjectEvent(obj);
                currentEvent = nowEvent;
                preEvent = PopLastEvent();
                currentEvent.DoEventAtThisTick(obj, nowEvent);

                // Weapons are switched to free mode with no spin before playback moves them.
                if (obj is Weapon weapon)
                {
                    weapon.ChangeMode(Weapon.Mode.Free);
                    weapon.rotationSpeed = 0f;
                }
            }
            if (preEvent != null && currentEvent != null)
            {
                // One older snapshot is reached each time the falling clock passes its tick.
                if (NowTime < preEvent.timeTick)
                {
                    currentEvent.DoEventAtPreTick(obj);
                    preEvent.DoEventAtThisTick(obj, currentEvent);
                    currentEvent = preEvent;
                    preEvent = PopLastEvent();
                }
                if (preEvent != null)
                    currentEvent.DoEventLerp(obj, preEvent, Mathf.InverseLerp(currentEvent.timeTick, preEvent.timeTick, NowTime));
            }
            else if (currentEvent != null)
            {
                // With no older snapshot left, the object stays where the last applied snapshot
                // put it.
                currentEvent.DoEventAtPreTick(obj);
            }
        }
        public ObjectEvent PopLastEvent()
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
        public long NowTime { get => TimeBackHooks.TotCounter; }
    }
    /// <summary>
    /// Snapshot of an object: its tick, abstract position and, if it was in a room, chunk positions
    /// and weapon rotation.
    /// </summary>
    public class ObjectEvent
    {
        public readonly long timeTick;
        public Vector2[] lastChunkPos;
        public Vector2[] chunkPos;
        public readonly WorldCoordinate pos;
        readonly Vector2 rotation;
        public ObjectEvent(PhysicalObject ob) : this(ob.abstractPhysicalObject)
        {
            chunkPos = ob.bodyChunks.Select(i => i.pos).ToArray();
            if (ob is Weapon weapon)
                rotation = weapon.rotation;
        }
        /// <summary>
        /// Abstract-only constructor: chunkPos stays null, which DoEventLerp checks before moving
        /// chunks.
        /// </summary>
        public ObjectEvent(AbstractPhysicalObject ob)
        {
            timeTick = TimeBackHooks.TotCounter;
            pos = ob.pos;
        }
        public virtual void DoEventAtThisTick(PhysicalObject obj, ObjectEvent nextTick)
        {
            obj.abstractPhysicalObject.pos = pos;
        }
        public virtual void DoEventAtPreTick(PhysicalObject obj)
        {

        }
        public virtual void DoEventLerp(PhysicalObject obj, ObjectEvent preTick, float timeStacker)
        {
            obj.abstractPhysicalObject.pos.Tile = IntVector2.FromVector2(Vector2.Lerp(pos.Tile.ToVector2(), preTick.pos.Tile.ToVector2(), timeStacker));
            // Chunks move only in a room, and only if both snapshots captured chunk positions.
            // Held objects keep their positions so they follow their holder; weapon rotation still
            // rewinds.
            if (preTick != null && obj.room != null && chunkPos != null && preTick.chunkPos != null
                && obj.grabbedBy.Count == 0)
            {
                for (int i = 0; i < obj.bodyChunks.Length; i++)
                {
                    obj.bodyChunks[i].pos = Vector2.Lerp(chunkPos[i], preTick.chunkPos[i], timeStacker);
                }
            }
            // Rotation is blended for every weapon, including a held one. A snapshot not taken
            // from a realized weapon carries the zero vector as its rotation.
            if (obj is Weapon weapon)
            {
                weapon.lastRotation = weapon.rotation;
                weapon.rotation = Vector2.Lerp(rotation, preTick.rotation, timeStacker);
            }
        }
    }
}
