// Plain stand-in for the game's realized rooms: generated tiles, shortcuts, the update and draw lists, sounds and noise.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

public class Room
{
    public RainWorldGame game;
    public World world;
    public AbstractRoom abstractRoom;
    public RoomSettings roomSettings;
    public float gravity;
    public bool water;
    public Water waterObject;
    public float floatWaterLevel = -100f;
    public bool shortcutsLocked;
    public List<UpdatableAndDeletable> updateList = new();
    public List<IDrawable> drawableObjects = new();
    public List<PhysicalObject>[] physicalObjects = { new(), new(), new() };
    public AImap aimap = new AImap();
    public IntVector2[] shortcutEntrances;
    private readonly Room.Tile.TerrainType[,] tiles;

    /// <summary>
    /// Generates the geometry: a solid border, a floor two tiles high, a low pillar at x 30, and a
    /// shortcut entrance on the floor for each connection, from the right wall leftwards.
    /// </summary>
    public Room(RainWorldGame game, World world, AbstractRoom abstractRoom)
    {
        this.game = game;
        this.world = world;
        this.abstractRoom = abstractRoom;
        gravity = abstractRoom.zeroG ? 0f : 1f;
        roomSettings = new RoomSettings(abstractRoom.name, world.region, false, false, game.StoryCharacter);
        // The tile grid is generated from the room's width and height. The game loads each room's
        // geometry from its level files instead.
        tiles = new Room.Tile.TerrainType[TileWidth, TileHeight];
        for (int x = 0; x < TileWidth; x++)
            for (int y = 0; y < TileHeight; y++)
                tiles[x, y] = x == 0 || x == TileWidth - 1 || y < 2 || y == TileHeight - 1 || (x == 30 && y < 7)
                    ? Room.Tile.TerrainType.Solid : Room.Tile.TerrainType.Air;
        shortcutEntrances = abstractRoom.connections.Select((_, i) => new IntVector2(TileWidth - 3 - 3 * i, 2)).ToArray();
        foreach (var entrance in shortcutEntrances)
            tiles[entrance.x, entrance.y] = Room.Tile.TerrainType.ShortcutEntrance;
    }

    public int TileWidth => abstractRoom.width;
    public int TileHeight => abstractRoom.height;
    public float PixelHeight => Hook.Run(typeof(Room).GetProperty(nameof(PixelHeight)).GetGetMethod(), this, static self => self.TileHeight * 20f);

    /// <summary>
    /// Places what the room holds once it is realized: the abstract entities and, in the two oracle rooms of a story, the oracle.
    /// </summary>
    public void Loaded()
    {
        if (game.IsStorySession && (abstractRoom.name == "SS_AI" || abstractRoom.name == "SL_AI"))
            AddObject(new Oracle(new AbstractPhysicalObject(world, AbstractPhysicalObject.AbstractObjectType.Oracle, null,
                new WorldCoordinate(abstractRoom.index, TileWidth / 2, TileHeight / 2, -1), game.GetNewID()), this));
        if (abstractRoom.name == "TM_A01")
            AddObject(new AboveCloudsView(this, new RoomSettings.RoomEffect(RoomSettings.RoomEffect.Type.AboveCloudsView, 1f, false)));
    }

    public void AddObject(UpdatableAndDeletable obj) => HookChain<On.Room.orig_AddObject, On.Room.hook_AddObject>.Get(static (self, obj) => self.AddObjectBody(obj))(this, obj);

    private void AddObjectBody(UpdatableAndDeletable obj)
    {
        if (updateList.Contains(obj))
            return;
        updateList.Add(obj);
        obj.room = this;
        obj.slatedForDeletetion = false;
        if (obj is PhysicalObject physical)
            physicalObjects[0].Add(physical);
        if (obj is IDrawable drawable)
            AddDrawable(drawable);
        if (obj is PhysicalObject { graphicsModule: null } withGraphics)
            withGraphics.InitiateGraphicsModule();
        if (obj is PhysicalObject { graphicsModule: not null } drawn)
            AddDrawable(drawn.graphicsModule);
    }

    private void AddDrawable(IDrawable drawable)
    {
        drawableObjects.Add(drawable);
        foreach (var camera in game.cameras ?? new RoomCamera[0])
            if (camera.room == this)
                camera.NewObjectInRoom(drawable);
    }

    public void RemoveObject(UpdatableAndDeletable obj)
    {
        updateList.Remove(obj);
        if (obj is PhysicalObject physical)
        {
            physicalObjects[0].Remove(physical);
            drawableObjects.Remove(physical.graphicsModule);
        }
        if (obj is IDrawable drawable)
            drawableObjects.Remove(drawable);
    }

    /// <summary>
    /// Updates every object, then its graphics, and drops what was slated for deletion.
    /// </summary>
    public void Update()
    {
        foreach (var obj in updateList.ToList())
        {
            if (obj.slatedForDeletetion || obj.room != this)
                continue;
            obj.Update(false);
            if (obj is PhysicalObject physical && physical.room == this)
            {
                physical.graphicsModule?.Update();
                physical.GraphicsModuleUpdated(true, false);
            }
        }
        foreach (var obj in updateList.Where(o => o.slatedForDeletetion).ToList())
            RemoveObject(obj);
    }

    public void PausedUpdate() => HookChain<On.Room.orig_PausedUpdate, On.Room.hook_PausedUpdate>.Get(static self =>
    {
        foreach (var obj in self.updateList.ToList())
            obj.PausedUpdate();
    })(this);

    public Room.Tile GetTile(int x, int y) => HookChain<On.Room.orig_GetTile_int_int, On.Room.hook_GetTile_int_int>.Get(static (self, x, y) => self.GetTileBody(x, y))(this, x, y);

    private Room.Tile GetTileBody(int x, int y)
    {
        var terrain = x < 0 || y < 0 || x >= TileWidth || y >= TileHeight ? Room.Tile.TerrainType.Solid : tiles[x, y];
        return new Room.Tile(x, y, terrain, false, false, false, terrain == Room.Tile.TerrainType.ShortcutEntrance ? 1 : 0, 0);
    }

    public Room.Tile GetTile(IntVector2 pos) => GetTile(pos.x, pos.y);

    public Room.Tile GetTile(Vector2 pos) => GetTile(GetTilePosition(pos));

    public IntVector2 GetTilePosition(Vector2 pos) => new IntVector2(Mathf.FloorToInt(pos.x / 20f), Mathf.FloorToInt(pos.y / 20f));

    public Vector2 MiddleOfTile(IntVector2 pos) => new Vector2(pos.x * 20f + 10f, pos.y * 20f + 10f);

    public Vector2 MiddleOfTile(Vector2 pos) => MiddleOfTile(GetTilePosition(pos));

    public WorldCoordinate LocalCoordinateOfNode(int node)
    {
        var tile = node < shortcutEntrances.Length ? shortcutEntrances[node] : new IntVector2(TileWidth / 2, 2);
        return new WorldCoordinate(abstractRoom.index, tile.x, tile.y, node);
    }

    public ShortcutData shortcutData(IntVector2 pos)
    {
        int node = Array.IndexOf(shortcutEntrances, pos);
        return new ShortcutData(this, node < 0 ? ShortcutData.Type.DeadEnd : ShortcutData.Type.RoomExit, node, pos);
    }

    public bool VisualContact(Vector2 a, Vector2 b)
    {
        for (float t = 0f; t <= 1f; t += 10f / Mathf.Max(10f, Vector2.Distance(a, b)))
            if (GetTile(Vector2.Lerp(a, b, t)).Solid)
                return false;
        return true;
    }

    /// <summary>
    /// The body is empty, so there is no camera shake, unlike the game, where this moves and shakes
    /// the screen.
    /// </summary>
    public void ScreenMovement(Vector2? pos, Vector2 bump, float shake)
    {
    }

    public void PlaySound(SoundID soundId, Vector2 pos, float vol, float pitch)
    {
        // The sound is only written to the log, while the game plays it through the camera's
        // virtual microphone.
        Debug.Log($"[Sound] {soundId} vol {vol}");
    }

    public void PlaySound(SoundID soundId, Vector2 pos) => PlaySound(soundId, pos, 1f, 1f);

    /// <summary>
    /// The body is empty, so no creature hears the noise, unlike the game, which passes it on to
    /// creatures in the room.
    /// </summary>
    public void InGameNoise(Noise.InGameNoise noise)
    {
    }

    public void MakeBackgroundNoise(float vol)
    {
    }

    public class Tile
    {
        public Room.Tile.TerrainType Terrain;
        public bool verticalBeam;
        public bool horizontalBeam;
        public bool wallbehind;
        public int shortCut;
        public int waterInt;

        public Tile(int x, int y, Room.Tile.TerrainType tType, bool vBeam, bool hBeam, bool wbhnd, int sc, int wtr)
        {
            // The x and y arguments are dropped here, while the game's Tile stores them as its X
            // and Y fields.
            Terrain = tType;

            verticalBeam = vBeam;
            horizontalBeam = hBeam;
            wallbehind = wbhnd;
            shortCut = sc;
            waterInt = wtr;
        }

        public bool Solid => Terrain == TerrainType.Solid;

        public enum TerrainType
        {
            Air,
            Solid,
            Slope,
            Floor,
            ShortcutEntrance
        }
    }
}

public class Water
{
    public void Explosion(Explosion explosion)
    {
    }
}

public class AImap
{
    public void NewWorld(int room)
    {
    }
}

public struct ShortcutData
{
    public Room room;
    public ShortcutData.Type shortCutType;
    public int destNode;
    public IntVector2 StartTile;

    public WorldCoordinate startCoord => new WorldCoordinate(room.abstractRoom.index, StartTile.x, StartTile.y, destNode);

    public ShortcutData(Room room, ShortcutData.Type type, int destNode, IntVector2 startTile)
    {
        this.room = room;
        shortCutType = type;
        this.destNode = destNode;
        StartTile = startTile;
    }

    public enum Type
    {
        Normal,
        RoomExit,
        CreatureHole,
        NPCTransportation,
        DeadEnd
    }
}

public static class Noise
{
    public struct InGameNoise
    {
        public InGameNoise(Vector2 pos, float strength, UpdatableAndDeletable sourceObject, float interesting)
        {
        }
    }
}

public class RoomSettings
{
    public RoomRain.DangerType DangerType = RoomRain.DangerType.Rain;

    public RoomSettings(string name, Region region, bool template, bool firstTemplate, SlugcatStats.Name playerChar)
    {
        HookChain<On.RoomSettings.orig_ctor, On.RoomSettings.hook_ctor>.Get(static (self, name, region, template, firstTemplate, playerChar) => { })(this, name, region, template, firstTemplate, playerChar);
    }

    public class RoomEffect
    {
        public RoomEffect(RoomSettings.RoomEffect.Type type, float amount, bool inherited)
        {
        }

        public class Type : ExtEnum<Type>
        {
            public static readonly Type AboveCloudsView = new("AboveCloudsView", true);

            public Type(string value, bool register = false) : base(value, register)
            {
            }
        }
    }
}

public class RoomRain
{
    public class DangerType : ExtEnum<DangerType>
    {
        public static readonly DangerType Rain = new("Rain", true);
        public static readonly DangerType AerieBlizzard = new("AerieBlizzard", true);

        public DangerType(string value, bool register = false) : base(value, register)
        {
        }
    }
}

public class PlacedObject
{
    public class Type : ExtEnum<Type>
    {
        public Type(string value, bool register = false) : base(value, register)
        {
        }
    }
}
