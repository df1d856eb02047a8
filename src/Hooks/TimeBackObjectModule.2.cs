using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace TheCosmospectre.Hooks
{
    public class TimeBackObjectModule
    {
        readonly WeakReference<PhysicalObject> objRef;
        ObjectEvent currentEvent;
        ObjectEvent preEvent;
        /// <summary>
        /// Timestamps come from the shared counter, so every object rewinds on the same timeline.
        /// </summary>
        public long NowTime => TimeBackHooks.TotCounter;
        /// <summary>
        /// A snapshot is stored once every 3 updates.
        /// </summary>
        public const int MaxDelay = 3;

        int counter = 0;
        List<ObjectEvent> events = new List<ObjectEvent>();

        public TimeBackObjectModule(PhysicalObject obj)
        {
            objRef = new WeakReference<PhysicalObject>(obj);
        }

        public void Update()
        {
            if (!objRef.TryGetTarget(out var obj))
                return;

            if (!TimeBackHooks.Reverse)
            {
                // Snapshots are recorded only while time runs forward and the event list is never
                // trimmed, so memory grows with play time.
                counter++;
                if (counter == MaxDelay)
                {
                    counter = 0;
                    events.Add(new(obj));
                }

                if (currentEvent != null)
                {
                    // Going forward again drops the rewind cursor so the next rewind starts from
                    // the current state.
                    currentEvent = null;
                    preEvent = null;
                }
            }
            else
            {
                if (currentEvent == null
                    && events.Count > 0)
                {
                    // Rewind starts by blending from the object's present state toward the most
                    // recent snapshot.
                    currentEvent = new(obj);
                    preEvent = events.Pop();

                    if (obj is Weapon weapon)
                    {
                        // Weapons are set free with no spin so their own motion does not fight the
                        // interpolation.
                        weapon.ChangeMode(Weapon.Mode.Free);
                        weapon.rotationSpeed = 0f;
                    }
                }

                if (currentEvent != null && preEvent != null)
                {
                    // Once the counter passes the older snapshot, the cursor steps back one
                    // snapshot; with none left the object stays where it is.
                    if (NowTime < preEvent.timeTick)
                    {
                        if (events.Count > 0)
                        {
                            currentEvent = preEvent;
                            preEvent = events.Pop();
                        }
                        else
                        {
                            preEvent = null;
                            return;
                        }
                    }

                    // InverseLerp clamps to 0..1; with current at tick 30, previous at 27 and now
                    // at 28 the factor is 2/3.
                    currentEvent.Lerp(obj, preEvent, Mathf.InverseLerp(currentEvent.timeTick, preEvent.timeTick, NowTime));
                }
            }
        }
    }

    public class ObjectEvent
    {
        readonly Vector2[] pos;
        readonly Vector2 rotation;
        public readonly long timeTick;

        public ObjectEvent(PhysicalObject obj)
        {
            // Positions are kept per body chunk, so Lerp relies on the chunk count not changing.
            pos = obj.bodyChunks.Select(i => i.pos).ToArray();
            timeTick = TimeBackHooks.TotCounter;
            if (obj is Weapon weapon)
                rotation = weapon.rotation;
        }

        public void Lerp(PhysicalObject source, ObjectEvent preEvent, float timeStacker)
        {
            // Held objects keep their positions so they follow their holder; weapon rotation still
            // rewinds.
            if (source.grabbedBy.Count == 0)
            {
                for (int i = 0; i < source.bodyChunks.Length; i++)
                {
                    source.bodyChunks[i].pos = Vector2.Lerp(pos[i], preEvent.pos[i], timeStacker);
                }
            }
            if (source is Weapon weapon)
            {
                // lastRotation is set so the rewound rotation renders smoothly.
                weapon.lastRotation = weapon.rotation;
                weapon.rotation = Vector2.Lerp(rotation, preEvent.rotation, timeStacker);
            }
        }
    }
}
