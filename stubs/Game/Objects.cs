// Plain stand-in for the game's items: weapons (spear, rock, singularity bomb), their flight and hits, lights, sounds and collision results.
using System;
using System.Linq;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

public class SoundID : ExtEnum<SoundID>
{
    public static readonly SoundID Bomb_Explode = new("Bomb_Explode", true);

    public SoundID(string value, bool register = false) : base(value, register)
    {
    }
}

public static class SharedPhysics
{
    public struct CollisionResult
    {
        public PhysicalObject obj;
        public BodyChunk chunk;
        public PhysicalObject.Appendage.Pos onAppendagePos;
        public bool hitSomething;

        /// <summary>
        /// The collision point argument is ignored, unlike the game's result, which stores it in
        /// its own field.
        /// </summary>
        public CollisionResult(PhysicalObject obj, BodyChunk chunk, PhysicalObject.Appendage.Pos onAppendagePos, bool hitSomething, Vector2 collisionPoint)
        {
            this.obj = obj;
            this.chunk = chunk;
            this.onAppendagePos = onAppendagePos;
            this.hitSomething = hitSomething;
        }
    }
}

/// <summary>
/// A throwable item with one body chunk and one sprite. Thrown, it flies along its direction and
/// hits the first creature chunk it reaches (not its thrower); it drops when it meets a wall.
/// </summary>
public class Weapon : PhysicalObject, IDrawable
{
    public Weapon.Mode mode = Weapon.Mode.Free;
    public Creature thrownBy;
    public Vector2 rotation = new Vector2(1f, 0f);
    public Vector2 lastRotation = new Vector2(1f, 0f);
    public float rotationSpeed;
    public Color color = Color.white;
    public Color blinkColor = Color.white;
    public int blink;

    public Weapon(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, Vector2.zero, 5f, 0.1f) };
    }

    protected virtual string ElementName => "Pebble1";

    public virtual void ChangeMode(Weapon.Mode newMode)
    {
        mode = newMode;
        if (newMode == Weapon.Mode.Carried)
            thrownBy = null;
    }

    public virtual void Thrown(Creature thrownBy, Vector2 thrownPos, IntVector2 throwDir, float frc, bool eu)
    {
        this.thrownBy = thrownBy;
        ChangeMode(Weapon.Mode.Thrown);
        var dir = new Vector2(throwDir.x, throwDir.y).normalized;
        firstChunk.HardSetPosition(thrownPos + dir * 10f);
        firstChunk.vel = dir * 40f * frc;
        rotation = lastRotation = dir;
        rotationSpeed = 0f;
    }

    public override void Update(bool eu)
    {
        lastRotation = rotation;
        if (blink > 0)
            blink--;
        if (grabbedBy.Count > 0 && mode != Weapon.Mode.Carried)
            ChangeMode(Weapon.Mode.Carried);
        else if (grabbedBy.Count == 0 && mode == Weapon.Mode.Carried)
            ChangeMode(Weapon.Mode.Free);
        var from = firstChunk.pos;
        base.Update(eu);
        if (room == null || mode != Weapon.Mode.Thrown)
        {
            rotation = Custom.DegToVec(Custom.VecToDeg(rotation) + rotationSpeed);
            return;
        }
        rotation = firstChunk.vel.magnitude > 1f ? firstChunk.vel.normalized : rotation;
        foreach (var creature in room.physicalObjects.SelectMany(list => list).OfType<Creature>().ToList())
        {
            if (creature == thrownBy || !creature.canBeHitByWeapons || creature.room != room)
                continue;
            foreach (var chunk in creature.bodyChunks)
                if (DistanceToSegment(chunk.pos, from, firstChunk.pos) < chunk.rad + firstChunk.rad)
                {
                    HitSomething(new SharedPhysics.CollisionResult(creature, chunk, null, true, chunk.pos), eu);
                    return;
                }
        }
        if (firstChunk.contactPoint.x != 0 || firstChunk.contactPoint.y != 0)
            ChangeMode(Weapon.Mode.Free);
    }

    private static float DistanceToSegment(Vector2 point, Vector2 a, Vector2 b)
    {
        var ab = b - a;
        float t = ab.sqrMagnitude < 0.0001f ? 0f : Mathf.Clamp01(Vector2.Dot(point - a, ab) / ab.sqrMagnitude);
        return Vector2.Distance(point, a + ab * t);
    }

    /// <summary>
    /// A plain weapon bounces off what it hits and drops; true when something was hit.
    /// </summary>
    public virtual bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
    {
        if (result.obj == null)
            return false;
        firstChunk.vel *= -0.2f;
        ChangeMode(Weapon.Mode.Free);
        return true;
    }

    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new[] { new FSprite(ElementName) };
    }

    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        var sprite = sLeaser.sprites[0];
        sprite.SetPosition(Vector2.Lerp(firstChunk.lastPos, firstChunk.pos, timeStacker) - camPos);
        sprite.rotation = Custom.VecToDeg(Vector2.Lerp(lastRotation, rotation, timeStacker));
        sprite.color = blink > 0 ? blinkColor : color;
        if (slatedForDeletetion || room != rCam.room)
            sLeaser.CleanSpritesAndRemove();
    }

    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
        color = palette.blackColor;
    }

    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner ??= rCam.ReturnFContainer("Items");
        foreach (var sprite in sLeaser.sprites)
        {
            sprite.RemoveFromContainer();
            newContatiner.AddChild(sprite);
        }
    }

    public class Mode : ExtEnum<Mode>
    {
        public static readonly Mode Free = new("Free", true);
        public static readonly Mode Thrown = new("Thrown", true);
        public static readonly Mode StuckInCreature = new("StuckInCreature", true);
        public static readonly Mode Carried = new("Carried", true);

        public Mode(string value, bool register = false) : base(value, register)
        {
        }
    }
}

/// <summary>
/// Stabs the creature it hits for its damage bonus and sticks in it.
/// </summary>
public class Spear : Weapon
{
    public float spearDamageBonus = 1f;
    public PhysicalObject stuckInObject;
    public BodyChunk stuckInChunk;

    public Spear(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
    {
        firstChunk.mass = 0.07f;
    }

    public AbstractSpear abstractSpear => abstractPhysicalObject as AbstractSpear;

    protected override string ElementName => "SmallSpear";

    public override void Update(bool eu)
    {
        if (mode == Weapon.Mode.StuckInCreature && (stuckInChunk == null || stuckInObject.room != room))
            ChangeMode(Weapon.Mode.Free);
        base.Update(eu);
        if (mode == Weapon.Mode.StuckInCreature)
            firstChunk.HardSetPosition(stuckInChunk.pos);
    }

    public override void ChangeMode(Weapon.Mode newMode)
    {
        if (newMode != Weapon.Mode.StuckInCreature)
            (stuckInObject, stuckInChunk) = (null, null);
        base.ChangeMode(newMode);
    }

    public override bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
    {
        if (!(result.obj is Creature creature))
            return base.HitSomething(result, eu);
        var chunk = result.chunk ?? creature.mainBodyChunk;
        creature.Violence(firstChunk, firstChunk.vel * firstChunk.mass, chunk, result.onAppendagePos, Creature.DamageType.Stab, spearDamageBonus, 20f);
        stuckInObject = creature;
        stuckInChunk = chunk;
        mode = Weapon.Mode.StuckInCreature;
        firstChunk.vel = Vector2.zero;
        return true;
    }
}

public class AbstractSpear : AbstractPhysicalObject
{
    public int electricCharge;
    public bool needle;

    /// <summary>
    /// The stub keeps no explosive field, so that flag reaches only the hook chain, while the
    /// game's spear stores it.
    /// </summary>
    public AbstractSpear(World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive)
        : base(world, AbstractObjectType.Spear, realizedObject, pos, ID)
    {
        HookChain<On.AbstractSpear.orig_ctor_World_Spear_WorldCoordinate_EntityID_bool, On.AbstractSpear.hook_ctor_World_Spear_WorldCoordinate_EntityID_bool>
            .Get(static (self, world, realized, pos, ID, explosive) => { })(this, world, realizedObject, pos, ID, explosive);
    }
}

/// <summary>
/// Knocks and stuns the creature it hits.
/// </summary>
public class Rock : Weapon
{
    public Rock(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
    {
        firstChunk.mass = 0.2f;
    }

    public override bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
    {
        if (result.obj is Creature creature)
            creature.Violence(firstChunk, firstChunk.vel * firstChunk.mass, result.chunk ?? creature.mainBodyChunk, result.onAppendagePos, Creature.DamageType.Blunt, 0.01f, 45f);
        return base.HitSomething(result, eu);
    }
}

/// <summary>
/// A light, tied to an object it follows; it goes when that object leaves the room, unless kept alive.
/// </summary>
public class LightSource : UpdatableAndDeletable, IDrawable
{
    public Vector2 pos;
    public float rad;
    public float alpha;
    public Color color;
    public UpdatableAndDeletable tiedToObject;
    public bool stayAlive;

    public LightSource(Vector2 pos, float rad, float alpha, Color color, UpdatableAndDeletable tiedToObject)
    {
        this.pos = pos;
        this.rad = rad;
        this.alpha = alpha;
        this.color = color;
        this.tiedToObject = tiedToObject;
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        if (tiedToObject is PhysicalObject { bodyChunks.Length: > 0 } tied)
            pos = tied.firstChunk.pos;
        if (tiedToObject != null && (tiedToObject.slatedForDeletetion || tiedToObject.room != room) && !stayAlive)
            Destroy();
    }

    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new[] { new FSprite("Futile_White") };
    }

    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        sLeaser.sprites[0].SetPosition(pos - camPos);
        sLeaser.sprites[0].scale = rad / 8f;
        sLeaser.sprites[0].alpha = alpha;
        sLeaser.sprites[0].color = color;
        if (slatedForDeletetion || room != rCam.room)
            sLeaser.CleanSpritesAndRemove();
    }

    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
    }

    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner ??= rCam.ReturnFContainer("ForegroundLights");
        foreach (var sprite in sLeaser.sprites)
        {
            sprite.RemoveFromContainer();
            newContatiner.AddChild(sprite);
        }
    }
}

/// <summary>
/// A grass whose update the plug-in rewrites with an IL hook only.
/// </summary>
public class BubbleGrass : PhysicalObject
{
    public BubbleGrass(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject)
    {
    }
}

namespace MoreSlugcats
{
    public static partial class MoreSlugcatsEnums
    {
        public static class AbstractObjectType
        {
            public static readonly AbstractPhysicalObject.AbstractObjectType SingularityBomb = new("SingularityBomb", true);
        }

        public static class MSCSoundID
        {
            public static readonly SoundID Core_On = new("Core_On", true);
            public static readonly SoundID Core_Removed = new("Core_Removed", true);
        }
    }

    /// <summary>
    /// Explodes when its flight hits a creature or a wall; creatures within the fear range of its
    /// scare object flee.
    /// </summary>
    public partial class SingularityBomb : Weapon
    {
        public Color explodeColor = new Color(0.2f, 0.2f, 1f);
        public SingularityBomb.ScareObject scareObj;
        private bool ignited;

        public SingularityBomb(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
        {
            firstChunk.mass = 0.2f;
        }

        protected override string ElementName => "Circle20";

        /// <summary>
        /// A flight that ends (on a wall or a creature) sets it off, once.
        /// </summary>
        public override void Update(bool eu)
        {
            bool flying = mode == Weapon.Mode.Thrown;
            base.Update(eu);
            if (flying && mode == Weapon.Mode.Free)
                Ignite();
        }

        public override bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
        {
            if (result.obj == null)
                return false;
            ChangeMode(Weapon.Mode.Free);
            Ignite();
            return true;
        }

        private void Ignite()
        {
            if (ignited)
                return;
            ignited = true;
            Explode();
        }

        public void Explode() => HookChain<On.MoreSlugcats.SingularityBomb.orig_Explode, On.MoreSlugcats.SingularityBomb.hook_Explode>.Get(static self => self.ExplodeBody())(this);

        /// <summary>
        /// A plain blast where it is, then it is gone.
        /// </summary>
        private void ExplodeBody()
        {
            // The game's explosion also spawns its own visual and pull effects; the stub adds only
            // one plain Explosion before destroying the bomb.
            room.AddObject(new Explosion(room, this, firstChunk.pos, 7, 450f, 6.2f, 10f, 280f, 0.25f, thrownBy, 0.3f, 160f, 1f));
            Destroy();
        }

        public void CreateFear()
        {
            scareObj = new SingularityBomb.ScareObject(firstChunk.pos);
            room.AddObject(scareObj);
        }

        public class ScareObject : UpdatableAndDeletable
        {
            public Vector2 pos;
            public int lifeTime;
            public float fearRange = 800f;

            public ScareObject(Vector2 pos)
            {
                this.pos = pos;
            }

            /// <summary>
            /// Lives until its life time counts up to 400; conscious creatures other than players within range flee.
            /// </summary>
            public override void Update(bool eu)
            {
                base.Update(eu);
                foreach (var creature in room.physicalObjects.SelectMany(list => list).OfType<Creature>())
                    if (!(creature is Player) && creature.Consious && Custom.Dist(creature.mainBodyChunk.pos, pos) < fearRange)
                        creature.mainBodyChunk.vel += Custom.DirVec(pos, creature.mainBodyChunk.pos) * 0.5f;
                if (++lifeTime > 400)
                    Destroy();
            }
        }
    }

    /// <summary>
    /// A spear that holds an electric charge (the abstract spear's), spent in a short circuit.
    /// </summary>
    public class ElectricSpear : Spear
    {
        public ElectricSpear(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
        {
        }

        public void Recharge() => abstractSpear.electricCharge = 3;

        public void ExplosiveShortCircuit() => abstractSpear.electricCharge = 0;
    }
}

namespace On
{
    public static class AbstractSpear
    {
        public delegate void orig_ctor_World_Spear_WorldCoordinate_EntityID_bool(global::AbstractSpear self, global::World world, global::Spear realizedObject, global::WorldCoordinate pos, global::EntityID ID, bool explosive);
        public delegate void hook_ctor_World_Spear_WorldCoordinate_EntityID_bool(orig_ctor_World_Spear_WorldCoordinate_EntityID_bool orig, global::AbstractSpear self, global::World world, global::Spear realizedObject, global::WorldCoordinate pos, global::EntityID ID, bool explosive);
        public static event hook_ctor_World_Spear_WorldCoordinate_EntityID_bool ctor_World_Spear_WorldCoordinate_EntityID_bool { add => HookChain<orig_ctor_World_Spear_WorldCoordinate_EntityID_bool, hook_ctor_World_Spear_WorldCoordinate_EntityID_bool>.Add(value); remove => HookChain<orig_ctor_World_Spear_WorldCoordinate_EntityID_bool, hook_ctor_World_Spear_WorldCoordinate_EntityID_bool>.Remove(value); }
        /// <summary>
        /// This stub's AbstractSpear has only the five-argument constructor, so no code here runs
        /// the electric or hue overloads named by these events, though the game's spear has such
        /// constructors.
        /// </summary>
        public delegate void orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool(global::AbstractSpear self, global::World world, global::Spear realizedObject, global::WorldCoordinate pos, global::EntityID ID, bool explosive, bool electric);
        public delegate void hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool(orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool orig, global::AbstractSpear self, global::World world, global::Spear realizedObject, global::WorldCoordinate pos, global::EntityID ID, bool explosive, bool electric);
        public static event hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool ctor_World_Spear_WorldCoordinate_EntityID_bool_bool { add => HookChain<orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool, hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool>.Add(value); remove => HookChain<orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool, hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool>.Remove(value); }
        public delegate void orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_float(global::AbstractSpear self, global::World world, global::Spear realizedObject, global::WorldCoordinate pos, global::EntityID ID, bool explosive, float hue);
        public delegate void hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_float(orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_float orig, global::AbstractSpear self, global::World world, global::Spear realizedObject, global::WorldCoordinate pos, global::EntityID ID, bool explosive, float hue);
        public static event hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_float ctor_World_Spear_WorldCoordinate_EntityID_bool_float { add => HookChain<orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_float, hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_float>.Add(value); remove => HookChain<orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_float, hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_float>.Remove(value); }
    }
}

namespace On.MoreSlugcats
{
    public static class SingularityBomb
    {
        public delegate void orig_Explode(global::MoreSlugcats.SingularityBomb self);
        public delegate void hook_Explode(orig_Explode orig, global::MoreSlugcats.SingularityBomb self);
        public static event hook_Explode Explode { add => HookChain<orig_Explode, hook_Explode>.Add(value); remove => HookChain<orig_Explode, hook_Explode>.Remove(value); }
    }
}
