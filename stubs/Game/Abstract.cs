// Plain stand-in for the game's abstract world layer: abstract objects and creatures, their states, positions and IDs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

public struct EntityID
{
    public int spawner;
    public int number;

    public EntityID(int spawner, int number)
    {
        this.spawner = spawner;
        this.number = number;
    }

    public override string ToString() => $"ID.{spawner}.{number}";

    public static bool operator ==(EntityID a, EntityID b) => a.spawner == b.spawner && a.number == b.number;

    public static bool operator !=(EntityID a, EntityID b) => !(a == b);

    public override bool Equals(object obj) => obj is EntityID other && other == this;

    public override int GetHashCode() => spawner * 100003 + number;
}

public struct WorldCoordinate
{
    public int room;
    public int x;
    public int y;
    public int abstractNode;

    public WorldCoordinate(int room, int x, int y, int abstractNode)
    {
        this.room = room;
        this.x = x;
        this.y = y;
        this.abstractNode = abstractNode;
    }

    public IntVector2 Tile
    {
        get => new IntVector2(x, y);
        set
        {
            x = value.x;
            y = value.y;
        }
    }

    public override string ToString() => $"{room}.{x}.{y}.{abstractNode}";
}

public class AbstractWorldEntity
{
    public World world;
    public WorldCoordinate pos;
    public EntityID ID;

    public AbstractRoom Room => world.GetAbstractRoom(pos.room);

    public virtual void Destroy() => Room?.RemoveEntity(this);
}

public class AbstractPhysicalObject : AbstractWorldEntity
{
    public AbstractPhysicalObject.AbstractObjectType type;
    public PhysicalObject realizedObject;
    public List<AbstractPhysicalObject.AbstractObjectStick> stuckObjects = new();

    public AbstractPhysicalObject(World world, AbstractPhysicalObject.AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID)
    {
        this.world = world;
        this.type = type;
        this.realizedObject = realizedObject;
        this.pos = pos;
        this.ID = ID;
    }

    /// <summary>
    /// Any type other than spear, rock or singularity bomb is realized as a plain Weapon in this
    /// stub, while the game builds the class that matches the type.
    /// </summary>
    public virtual void Realize() => HookChain<On.AbstractPhysicalObject.orig_Realize, On.AbstractPhysicalObject.hook_Realize>.Get(static self => self.RealizeBody())(this);

    private void RealizeBody()
    {
        if (realizedObject != null)
            return;
        if (type == AbstractObjectType.Spear)
            realizedObject = new Spear(this, world);
        else if (type == AbstractObjectType.Rock)
            realizedObject = new Rock(this, world);
        else if (type == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.SingularityBomb)
            realizedObject = new MoreSlugcats.SingularityBomb(this, world);
        else
            realizedObject = new Weapon(this, world);
    }

    public virtual void RealizeInRoom()
    {
        Realize();
        realizedObject.PlaceInRoom(Room.realizedRoom);
    }

    public virtual void Abstractize(WorldCoordinate coord)
    {
        realizedObject?.room?.RemoveObject(realizedObject);
        realizedObject = null;
        pos = coord;
    }

    public virtual void Move(WorldCoordinate newCoord)
    {
        if (newCoord.room != pos.room)
            ChangeRooms(newCoord);
        pos = newCoord;
    }

    public virtual void ChangeRooms(WorldCoordinate newCoord)
    {
        Room?.RemoveEntity(this);
        pos = newCoord;
        world.GetAbstractRoom(newCoord.room).AddEntity(this);
    }

    public List<AbstractPhysicalObject> GetAllConnectedObjects()
    {
        var list = new List<AbstractPhysicalObject> { this };
        foreach (var stick in stuckObjects)
            if (!list.Contains(stick.B))
                list.Add(stick.B);
        return list;
    }

    public override string ToString() => string.Join("<oA>", ID, type, pos);

    public class AbstractObjectType : ExtEnum<AbstractObjectType>
    {
        public static readonly AbstractObjectType Creature = new("Creature", true);
        public static readonly AbstractObjectType Rock = new("Rock", true);
        public static readonly AbstractObjectType Spear = new("Spear", true);
        public static readonly AbstractObjectType Oracle = new("Oracle", true);

        public AbstractObjectType(string value, bool register = false) : base(value, register)
        {
        }
    }

    public class AbstractObjectStick
    {
        public AbstractPhysicalObject A;
        public AbstractPhysicalObject B;

        public void Deactivate()
        {
            A.stuckObjects.Remove(this);
            B.stuckObjects.Remove(this);
        }
    }
}

public class AbstractCreature : AbstractPhysicalObject
{
    public CreatureTemplate creatureTemplate;
    public CreatureState state;
    public AbstractCreatureAI abstractAI;
    public bool tentacleImmune;
    public int timeSpentHere;
    public int distanceToMyNode;

    public AbstractCreature(World world, CreatureTemplate creatureTemplate, Creature realizedCreature, WorldCoordinate pos, EntityID ID)
        : base(world, AbstractObjectType.Creature, realizedCreature, pos, ID)
    {
        this.creatureTemplate = creatureTemplate;
        state = creatureTemplate.type == CreatureTemplate.Type.Slugcat ? new PlayerState(this, 0, null, false) : new HealthState(this);
    }

    public Creature realizedCreature
    {
        get => realizedObject as Creature;
        set => realizedObject = value;
    }

    public void Update(int time) => HookChain<On.AbstractCreature.orig_Update, On.AbstractCreature.hook_Update>.Get(static (self, time) => self.abstractAI?.Update(time))(this, time);

    public override void Realize() => realizedObject ??= creatureTemplate.type == CreatureTemplate.Type.Slugcat
        ? new Player(this, world) : CreatureFactory.Create(this, world);

    /// <summary>
    /// Empty in this stub, so abstractAI stays null and AbstractCreature.Update does nothing, while
    /// the game's InitiateAI creates an abstract AI for creatures whose template has one.
    /// </summary>
    public void InitiateAI()
    {
    }

    public override void Abstractize(WorldCoordinate coord) => HookChain<On.AbstractCreature.orig_Abstractize, On.AbstractCreature.hook_Abstractize>.Get(static (self, coord) => self.AbstractizeBody(coord))(this, coord);

    private void AbstractizeBody(WorldCoordinate coord) => base.Abstractize(coord);

    public void OpportunityToEnterDen(WorldCoordinate den)
    {
        Abstractize(den);
        pos = den;
    }
}

public class AbstractCreatureAI
{
    public ArtificialIntelligence RealAI;
    public WorldCoordinate destination;
    public List<WorldCoordinate> path = new();
    public int timeBuffer;

    public void Update(int time) => HookChain<On.AbstractCreatureAI.orig_Update, On.AbstractCreatureAI.hook_Update>.Get(static (self, time) => { })(this, time);

    public void NewWorld(World newWorld)
    {
    }

    public void SetDestination(WorldCoordinate destination)
    {
        this.destination = destination;
    }

    public void FindPath(WorldCoordinate destination)
    {
    }
}

public class OverseerAbstractAI : AbstractCreatureAI
{
    public bool playerGuide;
}

public class ArtificialIntelligence
{
    public PathFinder pathFinder;

    public virtual void Update() => HookChain<On.ArtificialIntelligence.orig_Update, On.ArtificialIntelligence.hook_Update>.Get(static self => { })(this);

    public virtual void NewRoom(Room room)
    {
    }
}

public class PathFinder
{
    public List<WorldCoordinate> CreatePathForAbstractreature(WorldCoordinate destination) => null;
}

public static class QuickConnectivity
{
    /// <summary>
    /// Returns the coordinate unchanged in this stub; the game looks up the abstract node for the
    /// position.
    /// </summary>
    public static WorldCoordinate DefineNodeOfLocalCoordinate(WorldCoordinate coord, World world, CreatureTemplate template) => coord;
}

public class CreatureState
{
    public bool alive = true;
    public int meatLeft;

    public CreatureState(AbstractCreature creature)
    {
    }

    public bool dead => !alive;

    public virtual void LoadFromString(string[] s)
    {
        foreach (var entry in s)
        {
            var parts = entry.Split(':');
            if (parts[0] == "Dead")
                alive = false;
            else if (parts[0] == "Meat")
                meatLeft = int.Parse(parts[1]);
        }
    }

    public override string ToString() => (alive ? "" : "Dead<cB>") + $"Meat:{meatLeft}";
}

public class HealthState : CreatureState
{
    public float health = 1f;

    public HealthState(AbstractCreature creature) : base(creature)
    {
    }

    public override void LoadFromString(string[] s)
    {
        base.LoadFromString(s);
        foreach (var entry in s)
            if (entry.StartsWith("Health:"))
                health = float.Parse(entry.Substring(7), CultureInfo.InvariantCulture);
    }

    public override string ToString() => base.ToString() + "<cB>Health:" + health.ToString(CultureInfo.InvariantCulture);
}

public class PlayerState : CreatureState
{
    public int playerNumber;
    public bool permaDead;
    public int permanentDamageTracking;
    public int foodInStomach;
    public SlugcatStats.Name slugcatCharacter;

    public PlayerState(AbstractCreature crit, int playerNumber, SlugcatStats.Name slugcatCharacter, bool isGhost) : base(crit)
    {
        this.playerNumber = playerNumber;
        this.slugcatCharacter = slugcatCharacter;
    }

    public override void LoadFromString(string[] s)
    {
        base.LoadFromString(s);
        foreach (var entry in s)
            if (entry.StartsWith("Food:"))
                foodInStomach = int.Parse(entry.Substring(5));
    }

    public override string ToString() => base.ToString() + "<cB>Food:" + foodInStomach;
}

public class CreatureTemplate
{
    public CreatureTemplate.Type type;
    public bool AI;
    public int meatPoints;
    public float baseDamageResistance = 1f;
    public float baseStunResistance = 1f;
    public float[,] damageRestistances = new float[8, 2];

    public CreatureTemplate(CreatureTemplate.Type type, bool AI, float baseDamageResistance)
    {
        this.type = type;
        this.AI = AI;
        this.baseDamageResistance = baseDamageResistance;
    }

    public class Type : ExtEnum<Type>
    {
        public static readonly Type Slugcat = new("Slugcat", true);
        public static readonly Type GreenLizard = new("GreenLizard", true);
        public static readonly Type RedLizard = new("RedLizard", true);
        public static readonly Type DaddyLongLegs = new("DaddyLongLegs", true);
        public static readonly Type Centipede = new("Centipede", true);
        public static readonly Type BigEel = new("BigEel", true);
        public static readonly Type Deer = new("Deer", true);
        public static readonly Type Overseer = new("Overseer", true);

        public Type(string value, bool register = false) : base(value, register)
        {
        }
    }
}

public static class StaticWorld
{
    public static CreatureTemplate[] creatureTemplates = new CreatureTemplate[0];

    /// <summary>
    /// Builds one template per creature type; lizards, long legs and centipedes resist damage.
    /// </summary>
    public static void InitStaticWorld() => HookChain<On.StaticWorld.orig_InitStaticWorld, On.StaticWorld.hook_InitStaticWorld>.Get(static () =>
    {
        creatureTemplates = CreatureTemplate.Type.values.entries.Select(name =>
        {
            var type = new CreatureTemplate.Type(name);
            float resistance = type == CreatureTemplate.Type.GreenLizard || type == CreatureTemplate.Type.RedLizard ? 3f
                : type == CreatureTemplate.Type.DaddyLongLegs ? 8f : type == CreatureTemplate.Type.Centipede ? 2f : 1f;
            var template = new CreatureTemplate(type, type != CreatureTemplate.Type.Slugcat, resistance) { meatPoints = 3 };
            return template;
        }).ToArray();
    })();

    public static CreatureTemplate GetCreatureTemplate(CreatureTemplate.Type type) => creatureTemplates.First(i => i.type == type);
}
