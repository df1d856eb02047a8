// Plain stand-in for the game's creatures and the things that latch onto creatures: lizards, long legs, centipedes, eels, deer, worms, bees, jellyfish.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

/// <summary>
/// Realizes a non-player creature as its kind.
/// </summary>
public static class CreatureFactory
{
    public static Creature Create(AbstractCreature ac, World world)
    {
        var type = ac.creatureTemplate.type;
        if (type.value.EndsWith("Lizard"))
            return new Lizard(ac, world);
        if (type == CreatureTemplate.Type.DaddyLongLegs)
            return new DaddyLongLegs(ac, world);
        if (type == CreatureTemplate.Type.Centipede)
            return new Centipede(ac, world);
        if (type == CreatureTemplate.Type.BigEel)
            return new BigEel(ac, world);
        if (type == CreatureTemplate.Type.Deer)
            return new Deer(ac, world);
        var creature = new Creature(ac, world);
        CreatureBody.Build(creature, 1, 10f, 1f);
        return creature;
    }
}

/// <summary>
/// The shared plain parts of the creatures here: a body of chunks at the abstract position, and a
/// reach for the nearest live creature's chunk.
/// </summary>
internal static class CreatureBody
{
    public static void Build(Creature creature, int chunks, float rad, float mass)
    {
        var pos = new Vector2(creature.abstractCreature.pos.x * 20f + 10f, creature.abstractCreature.pos.y * 20f + 10f);
        creature.bodyChunks = Enumerable.Range(0, chunks).Select(i => new BodyChunk(creature, i, pos + new Vector2(-rad * i, 0f), rad, mass)).ToArray();
        creature.bodyChunkConnections = Enumerable.Range(1, chunks - 1).Select(i => new PhysicalObject.BodyChunkConnection(creature.bodyChunks[i - 1], creature.bodyChunks[i], rad)).ToArray();
        creature.grasps = new Creature.Grasp[1];
    }

    public static BodyChunk Nearest(Room room, Vector2 pos, float range, PhysicalObject except)
    {
        if (room == null)
            return null;
        return room.physicalObjects.SelectMany(list => list).OfType<Creature>()
            .Where(c => c != except && !c.dead && c.room == room)
            .SelectMany(c => c.bodyChunks)
            .Where(chunk => Vector2.Distance(chunk.pos, pos) < range + chunk.rad)
            .OrderBy(chunk => Vector2.Distance(chunk.pos, pos)).FirstOrDefault();
    }

    /// <summary>
    /// A hold on a chunk ends when the chunk's owner leaves the holder's room. Holders pull what
    /// they held since the last frame before they catch anew, so a catch their hooks undo never pulls.
    /// </summary>
    public static BodyChunk Keep(BodyChunk chunk, Room room) => chunk != null && chunk.owner.room == room && room != null ? chunk : null;

    /// <summary>
    /// Moves a held chunk toward the holder by up to strength a frame.
    /// </summary>
    public static void Pull(BodyChunk chunk, Vector2 to, float strength)
    {
        if (chunk != null)
            chunk.pos += Custom.DirVec(chunk.pos, to) * Mathf.Min(strength, Vector2.Distance(chunk.pos, to));
    }
}

public class LizardState : HealthState
{
    public float throatHealth = 1f;

    public LizardState(AbstractCreature creature) : base(creature)
    {
    }
}

/// <summary>
/// Two chunks, the head first. A hit from the front of the head is a hit in the mouth; a rock
/// turns it for a while. Its tongue catches what comes near the head.
/// </summary>
public class Lizard : Creature
{
    public LizardVoice voice;
    public LizardTongue tongue;
    public int turnedByRockDirection;
    public int turnedByRockCounter;

    public Lizard(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        if (!(abstractCreature.state is LizardState))
            abstractCreature.state = new LizardState(abstractCreature);
        // The game's lizard is built from three body chunks, but this stub builds two, so code
        // that reads a third chunk has none to find here.
        CreatureBody.Build(this, 2, 8f, 0.5f);
        voice = new LizardVoice(this);
        // Every lizard gets a tongue in this stub, while in the game only some lizard kinds have
        // one and the field stays null for the rest.
        tongue = new LizardTongue(this);
    }

    public LizardState LizardState => abstractCreature.state as LizardState;

    public override void Update(bool eu)
    {
        base.Update(eu);
        if (turnedByRockCounter > 0)
            turnedByRockCounter--;
        tongue.Update();
    }

    public bool HitInMouth(Vector2 direction)
    {
        var facing = Custom.DirVec(bodyChunks[1].pos, bodyChunks[0].pos);
        return Vector2.Dot(direction.normalized, facing) < -0.5f;
    }

    public override void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos onAppendagePos, Creature.DamageType type, float damage, float stunBonus)
        => HookChain<On.Lizard.orig_Violence, On.Lizard.hook_Violence>.Get(static (self, source, dir, hitChunk, onAppendagePos, type, damage, stunBonus) => self.LizardViolence(source, dir, hitChunk, onAppendagePos, type, damage, stunBonus))(this, source, directionAndMomentum, hitChunk, onAppendagePos, type, damage, stunBonus);

    /// <summary>
    /// A hit in the mouth hurts the throat and does half again the damage; then the creature's violence.
    /// </summary>
    private void LizardViolence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos onAppendagePos, Creature.DamageType type, float damage, float stunBonus)
    {
        if (hitChunk != null && hitChunk.index == 0 && directionAndMomentum.HasValue && HitInMouth(directionAndMomentum.Value))
        {
            LizardState.throatHealth -= damage;
            damage *= 1.5f;
        }
        voice.MakeSound(LizardVoice.Emotion.PainImpact, damage);
        if (source?.owner is Rock)
        {
            turnedByRockDirection = Math.Sign(source.pos.x - source.lastPos.x);
            turnedByRockCounter = 20;
        }
        base.Violence(source, directionAndMomentum, hitChunk, onAppendagePos, type, damage, stunBonus);
    }
}

public class LizardVoice
{
    public Lizard lizard;

    public LizardVoice(Lizard lizard)
    {
        this.lizard = lizard;
    }

    /// <summary>
    /// Prints the sound; a silent one (no intensity) is not heard.
    /// </summary>
    public void MakeSound(LizardVoice.Emotion emotion, float intensity)
    {
        if (intensity > 0f)
            Debug.Log($"[Sound] {lizard.Template.type} {emotion} {intensity:0.##}");
    }

    public class Emotion : ExtEnum<Emotion>
    {
        public static readonly Emotion PainImpact = new("PainImpact", true);

        public Emotion(string value, bool register = false) : base(value, register)
        {
        }
    }
}

public class LizardTongue
{
    public Lizard lizard;
    public BodyChunk attached;

    public LizardTongue(Lizard lizard)
    {
        this.lizard = lizard;
    }

    /// <summary>
    /// A conscious lizard's tongue sticks to a live creature's chunk within 60 of the head and pulls it in.
    /// </summary>
    public void Update() => HookChain<On.LizardTongue.orig_Update, On.LizardTongue.hook_Update>.Get(static self =>
    {
        var head = self.lizard.bodyChunks[0];
        self.attached = self.lizard.Consious ? CreatureBody.Keep(self.attached, self.lizard.room) : null;
        CreatureBody.Pull(self.attached, head.pos, 0.5f);
        if (self.lizard.Consious)
            self.attached ??= CreatureBody.Nearest(self.lizard.room, head.pos, 60f, self.lizard);
    })(this);
}

/// <summary>
/// Its tentacles catch live creatures near it and pull them in; what reaches its body is eaten.
/// </summary>
public class DaddyLongLegs : Creature
{
    public DaddyTentacle[] tentacles;
    public List<DaddyLongLegs.EatObject> eatObjects = new();

    public DaddyLongLegs(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        CreatureBody.Build(this, 1, 20f, 2f);
        tentacles = new[] { new DaddyTentacle(this), new DaddyTentacle(this) };
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        foreach (var tentacle in tentacles)
            tentacle.Update();
        Eat(eu);
    }

    public void Eat(bool eu) => HookChain<On.DaddyLongLegs.orig_Eat, On.DaddyLongLegs.hook_Eat>.Get(static (self, eu) => self.EatBody())(this, eu);

    /// <summary>
    /// A caught chunk at the body is eaten over 40 frames; then its creature dies.
    /// </summary>
    private void EatBody()
    {
        foreach (var tentacle in tentacles)
            if (tentacle.grabChunk != null && Vector2.Distance(tentacle.grabChunk.pos, mainBodyChunk.pos) < mainBodyChunk.rad + tentacle.grabChunk.rad + 10f
                && !eatObjects.Any(e => e.chunk == tentacle.grabChunk))
                eatObjects.Add(new DaddyLongLegs.EatObject(tentacle.grabChunk));
        foreach (var eaten in eatObjects.ToList())
        {
            if (CreatureBody.Keep(eaten.chunk, room) == null)
            {
                eatObjects.Remove(eaten);
                continue;
            }
            eaten.chunk.pos = Vector2.Lerp(eaten.chunk.pos, mainBodyChunk.pos, 0.1f);
            eaten.progression += 0.025f;
            if (eaten.progression >= 1f)
            {
                (eaten.chunk.owner as Creature)?.Die();
                eatObjects.Remove(eaten);
            }
        }
    }

    public override void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, Creature.DamageType type, float damage, float stunBonus)
        => HookChain<On.DaddyLongLegs.orig_Violence, On.DaddyLongLegs.hook_Violence>.Get(static (self, source, dir, hitChunk, hitAppendage, type, damage, stunBonus) => self.DaddyViolence(source, dir, hitChunk, hitAppendage, type, damage, stunBonus))(this, source, directionAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);

    private void DaddyViolence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, Creature.DamageType type, float damage, float stunBonus)
        => base.Violence(source, directionAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);

    public class EatObject
    {
        public BodyChunk chunk;
        public float progression;

        public EatObject(BodyChunk chunk)
        {
            this.chunk = chunk;
        }
    }
}

public class DaddyTentacle
{
    public DaddyLongLegs daddy;
    public BodyChunk grabChunk;

    public DaddyTentacle(DaddyLongLegs daddy)
    {
        this.daddy = daddy;
    }

    /// <summary>
    /// A conscious long legs' tentacle catches a live creature's chunk within 150 and pulls it in.
    /// </summary>
    public void Update() => HookChain<On.DaddyTentacle.orig_Update, On.DaddyTentacle.hook_Update>.Get(static self =>
    {
        var body = self.daddy.mainBodyChunk;
        self.grabChunk = self.daddy.Consious ? CreatureBody.Keep(self.grabChunk, self.daddy.room) : null;
        CreatureBody.Pull(self.grabChunk, body.pos, 1f);
        if (self.daddy.Consious)
            self.grabChunk ??= CreatureBody.Nearest(self.daddy.room, body.pos, 150f, self.daddy);
    })(this);
}

/// <summary>
/// The long legs' growth on a room's walls. Nothing here makes one; its bulb's update is an endpoint the plug-in hooks.
/// </summary>
public class DaddyCorruption : UpdatableAndDeletable
{
    public class Bulb
    {
        public DaddyCorruption owner;
        public float rad;
        public BodyChunk eatChunk;

        public void Update() => HookChain<On.DaddyCorruption.Bulb.orig_Update, On.DaddyCorruption.Bulb.hook_Update>.Get(static self => { })(this);
    }
}

public class Centipede : Creature
{
    public Centipede(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        CreatureBody.Build(this, 3, 7f, 0.3f);
    }
}

public class BigEel : Creature
{
    public BigEel(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        CreatureBody.Build(this, 3, 15f, 3f);
    }
}

public class Deer : Creature
{
    public Deer(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        CreatureBody.Build(this, 2, 20f, 5f);
    }
}

/// <summary>
/// A plant that lets out bees. Nothing here makes a plant or a bee; their methods are endpoints the plug-in hooks.
/// </summary>
public class SporePlant : PhysicalObject
{
    public SporePlant(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject)
    {
    }

    public class Bee : CosmeticSprite
    {
        /// <summary>
        /// In this stub the bee agrees to hunt any chunk it is offered, including null or dead
        /// ones, while the game's bee checks the chunk and turns some down.
        /// </summary>
        public bool HuntChunkIfPossible(BodyChunk potentialHuntChunk) => HookChain<On.SporePlant.Bee.orig_HuntChunkIfPossible, On.SporePlant.Bee.hook_HuntChunkIfPossible>.Get(static (self, chunk) => true)(this, potentialHuntChunk);

        public void Attach(BodyChunk chunk) => HookChain<On.SporePlant.Bee.orig_Attach, On.SporePlant.Bee.hook_Attach>.Get(static (self, chunk) => { })(this, chunk);
    }

    public class AttachedBee : UpdatableAndDeletable
    {
        public BodyChunk attachedChunk;

        public override void Update(bool eu) => HookChain<On.SporePlant.AttachedBee.orig_Update, On.SporePlant.AttachedBee.hook_Update>.Get(static (self, eu) => { })(this, eu);
    }
}

/// <summary>
/// Nothing here makes a worm; its tongue's update is an endpoint the plug-in hooks.
/// </summary>
public class TubeWorm : Creature
{
    public TubeWorm(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
    }

    public class Tongue
    {
        public BodyChunk attachedChunk;

        public void Update() => HookChain<On.TubeWorm.Tongue.orig_Update, On.TubeWorm.Tongue.hook_Update>.Get(static self => { })(this);

        public void Release()
        {
            attachedChunk = null;
        }
    }
}

public class WormGrass : UpdatableAndDeletable
{
    public class Worm : UpdatableAndDeletable
    {
        public BodyChunk attachedChunk;

        public override void Update(bool eu) => HookChain<On.WormGrass.Worm.orig_Update, On.WormGrass.Worm.hook_Update>.Get(static (self, eu) => { })(this, eu);
    }
}

namespace MoreSlugcats
{
    /// <summary>
    /// Nothing here makes one; its update is an endpoint the plug-in hooks.
    /// </summary>
    public class BigJellyFish : PhysicalObject
    {
        public BodyChunk[] latchOnToBodyChunks = new BodyChunk[4];

        public BigJellyFish(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject)
        {
        }

        public override void Update(bool eu) => HookChain<On.MoreSlugcats.BigJellyFish.orig_Update, On.MoreSlugcats.BigJellyFish.hook_Update>.Get(static (self, eu) => self.JellyUpdate(eu))(this, eu);

        private void JellyUpdate(bool eu) => base.Update(eu);
    }

    /// <summary>
    /// Nothing here makes one; its update is an endpoint the plug-in hooks.
    /// </summary>
    public class Inspector : Creature
    {
        public BodyChunk[] headGrabChunk = new BodyChunk[2];

        public Inspector(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
        {
        }

        public override void Update(bool eu) => HookChain<On.MoreSlugcats.Inspector.orig_Update, On.MoreSlugcats.Inspector.hook_Update>.Get(static (self, eu) => self.InspectorUpdate(eu))(this, eu);

        private void InspectorUpdate(bool eu) => base.Update(eu);
    }
}

namespace On
{
    public static class Lizard
    {
        public delegate void orig_Violence(global::Lizard self, global::BodyChunk source, UnityEngine.Vector2? directionAndMomentum, global::BodyChunk hitChunk, global::PhysicalObject.Appendage.Pos onAppendagePos, global::Creature.DamageType type, float damage, float stunBonus);
        public delegate void hook_Violence(orig_Violence orig, global::Lizard self, global::BodyChunk source, UnityEngine.Vector2? directionAndMomentum, global::BodyChunk hitChunk, global::PhysicalObject.Appendage.Pos onAppendagePos, global::Creature.DamageType type, float damage, float stunBonus);
        public static event hook_Violence Violence { add => HookChain<orig_Violence, hook_Violence>.Add(value); remove => HookChain<orig_Violence, hook_Violence>.Remove(value); }
    }

    public static class LizardTongue
    {
        public delegate void orig_Update(global::LizardTongue self);
        public delegate void hook_Update(orig_Update orig, global::LizardTongue self);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
    }

    public static class DaddyLongLegs
    {
        public delegate void orig_Eat(global::DaddyLongLegs self, bool eu);
        public delegate void hook_Eat(orig_Eat orig, global::DaddyLongLegs self, bool eu);
        public static event hook_Eat Eat { add => HookChain<orig_Eat, hook_Eat>.Add(value); remove => HookChain<orig_Eat, hook_Eat>.Remove(value); }
        public delegate void orig_Violence(global::DaddyLongLegs self, global::BodyChunk source, UnityEngine.Vector2? directionAndMomentum, global::BodyChunk hitChunk, global::PhysicalObject.Appendage.Pos hitAppendage, global::Creature.DamageType type, float damage, float stunBonus);
        public delegate void hook_Violence(orig_Violence orig, global::DaddyLongLegs self, global::BodyChunk source, UnityEngine.Vector2? directionAndMomentum, global::BodyChunk hitChunk, global::PhysicalObject.Appendage.Pos hitAppendage, global::Creature.DamageType type, float damage, float stunBonus);
        public static event hook_Violence Violence { add => HookChain<orig_Violence, hook_Violence>.Add(value); remove => HookChain<orig_Violence, hook_Violence>.Remove(value); }
    }

    public static class DaddyTentacle
    {
        public delegate void orig_Update(global::DaddyTentacle self);
        public delegate void hook_Update(orig_Update orig, global::DaddyTentacle self);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
    }

    public static class DaddyCorruption
    {
        public static class Bulb
        {
            public delegate void orig_Update(global::DaddyCorruption.Bulb self);
            public delegate void hook_Update(orig_Update orig, global::DaddyCorruption.Bulb self);
            public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
        }
    }

    public static class SporePlant
    {
        public static class Bee
        {
            public delegate void orig_Attach(global::SporePlant.Bee self, global::BodyChunk chunk);
            public delegate void hook_Attach(orig_Attach orig, global::SporePlant.Bee self, global::BodyChunk chunk);
            public static event hook_Attach Attach { add => HookChain<orig_Attach, hook_Attach>.Add(value); remove => HookChain<orig_Attach, hook_Attach>.Remove(value); }
            public delegate bool orig_HuntChunkIfPossible(global::SporePlant.Bee self, global::BodyChunk potentialHuntChunk);
            public delegate bool hook_HuntChunkIfPossible(orig_HuntChunkIfPossible orig, global::SporePlant.Bee self, global::BodyChunk potentialHuntChunk);
            public static event hook_HuntChunkIfPossible HuntChunkIfPossible { add => HookChain<orig_HuntChunkIfPossible, hook_HuntChunkIfPossible>.Add(value); remove => HookChain<orig_HuntChunkIfPossible, hook_HuntChunkIfPossible>.Remove(value); }
        }

        public static class AttachedBee
        {
            public delegate void orig_Update(global::SporePlant.AttachedBee self, bool eu);
            public delegate void hook_Update(orig_Update orig, global::SporePlant.AttachedBee self, bool eu);
            public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
        }
    }

    public static class TubeWorm
    {
        public static class Tongue
        {
            public delegate void orig_Update(global::TubeWorm.Tongue self);
            public delegate void hook_Update(orig_Update orig, global::TubeWorm.Tongue self);
            public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
        }
    }

    public static class WormGrass
    {
        public static class Worm
        {
            public delegate void orig_Update(global::WormGrass.Worm self, bool eu);
            public delegate void hook_Update(orig_Update orig, global::WormGrass.Worm self, bool eu);
            public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
        }
    }
}

namespace On.MoreSlugcats
{
    public static class BigJellyFish
    {
        public delegate void orig_Update(global::MoreSlugcats.BigJellyFish self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::MoreSlugcats.BigJellyFish self, bool eu);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
    }

    public static class Inspector
    {
        public delegate void orig_Update(global::MoreSlugcats.Inspector self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::MoreSlugcats.Inspector self, bool eu);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
    }
}
