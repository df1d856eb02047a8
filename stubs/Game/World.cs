// Plain stand-in for the game's program, game loop, sessions, regions, worlds and rooms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Menu;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

public partial class RainWorld
{
    /// <summary>
    /// Only these two names are keys, so indexing any other shader name throws
    /// KeyNotFoundException, where the game holds many more shaders.
    /// </summary>
    public Dictionary<string, FShader> Shaders = new[] { "FlatLight", "Hologram" }.ToDictionary(name => name, name => FShader.CreateShader(name, Shader.Find(name)));
    public ProcessManager processManager;
    public InGameTranslator inGameTranslator = new();
    public Options options = new Options();
    public Vector2 screenSize = new Vector2(1366f, 768f);
    public bool ExpeditionMode;

    public RainWorld()
    {
        Custom.rainWorld = this;
        processManager = new ProcessManager(this);
        progression = new PlayerProgression(this);
    }

    public void OnModsInit() => HookChain<On.RainWorld.orig_OnModsInit, On.RainWorld.hook_OnModsInit>.Get(static self => { })(this);

    /// <summary>
    /// The creature templates are built after every mod's init, so the mods' hooks on it run.
    /// </summary>
    public void PostModsInit() => HookChain<On.RainWorld.orig_PostModsInit, On.RainWorld.hook_PostModsInit>.Get(static self => StaticWorld.InitStaticWorld())(this);

    public class Options
    {
        public Vector2 SafeScreenOffset = Vector2.zero;
        public Vector2 ScreenSize = new Vector2(1366f, 768f);
    }
}

public partial class ProcessManager
{
    public RainWorld rainWorld;
    public MainLoopProcess currentMainLoop;
    public SlideShow.SlideShowID nextSlideshow;

    public ProcessManager(RainWorld rainWorld)
    {
        this.rainWorld = rainWorld;
    }

    /// <summary>
    /// Only logs the requested ID; unlike the game, no fade runs and no other process is started,
    /// so currentMainLoop is left as it was.
    /// </summary>
    public void RequestMainProcessSwitch(ProcessManager.ProcessID ID, float fadeOutSeconds)
    {
        Debug.Log($"[Game] main process switch to {ID}");
    }
}

public class MainLoopProcess
{
    public ProcessManager manager;

    public MainLoopProcess(ProcessManager manager)
    {
        this.manager = manager;
    }
}

public class GameSession
{
    /// <summary>
    /// The game argument is dropped here, whereas the game's session keeps a reference to its game.
    /// </summary>
    public GameSession(RainWorldGame game)
    {
    }
}

public class StoryGameSession : GameSession
{
    public SaveState saveState;
    public SlugcatStats.Name saveStateNumber;

    public StoryGameSession(SlugcatStats.Name saveStateNumber, RainWorldGame game) : base(game)
    {
        this.saveStateNumber = saveStateNumber;
    }
}

public class ArenaGameSession : GameSession
{
    public ArenaGameSession(RainWorldGame game) : base(game)
    {
    }
}

public class RainWorldGame : MainLoopProcess
{
    /// <summary>
    /// Set by the host before a game starts: arena or story, and the room and tile to start in (null for the save's den).
    /// </summary>
    public static bool startArena;
    public static string startRoom;
    public static IntVector2 startTile = new IntVector2(10, 5);
    public static SlugcatStats.Name startCharacter;

    public RainWorld rainWorld;
    public GameSession session;
    public OverWorld overWorld;
    public RoomCamera[] cameras;
    public ShortcutHandler shortcuts;
    public bool paused;
    public RoomRealizer roomRealizer;
    public GlobalRain globalRain = new GlobalRain();
    public List<AbstractCreature> Players = new();
    public float TimeSpeedFac = 1f;
    private int nextID = 1000;

    public RainWorldGame(ProcessManager manager) : base(manager)
    {
        HookChain<On.RainWorldGame.orig_ctor, On.RainWorldGame.hook_ctor>.Get(static (self, manager) => self.Start())(this, manager);
    }

    /// <summary>
    /// Starts the session, loads the start region and realizes the player in its room with its camera and HUD.
    /// </summary>
    private void Start()
    {
        rainWorld = manager.rainWorld;
        manager.currentMainLoop = this;
        shortcuts = new ShortcutHandler(this);
        var character = startCharacter;
        string room = startRoom;
        var tile = startTile;
        bool placed = room != null;
        if (startArena)
            session = new ArenaGameSession(this);
        else
        {
            var story = new StoryGameSession(character, this);
            session = story;
            bool newGame = !rainWorld.progression.GetProgLinesFromMemory().Any(l => l.Contains(character.value));
            story.saveState = rainWorld.progression.GetOrInitiateSaveState(character, this);
            if (room == null && newGame && Nutils.hook.CampaignHook.TryGetSpawnPos(character.value, out var spawnRoom, out var x, out var y))
            {
                room = spawnRoom;
                tile = new IntVector2(x, y);
                placed = true;
            }
            else
                room ??= story.saveState.GetSaveStateDenToUse();
        }
        room ??= "SU_A01";
        overWorld = new OverWorld(this);
        overWorld.LoadWorld(room.Split('_')[0], character, false);
        var abstractRoom = world.GetAbstractRoom(room);
        if (!placed)
            tile = new IntVector2(abstractRoom.width / 2, 3);
        var player = new AbstractCreature(world, StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.Slugcat), null,
            new WorldCoordinate(abstractRoom.index, tile.x, tile.y, -1), GetNewID());
        (player.state as PlayerState).slugcatCharacter = character;
        Players.Add(player);
        abstractRoom.AddEntity(player);
        abstractRoom.RealizeRoom(world, this);
        cameras = new[] { new RoomCamera(this, 0) };
        cameras[0].followAbstractCreature = player;
        cameras[0].MoveCamera(abstractRoom.realizedRoom, 0);
        player.RealizeInRoom();
        roomRealizer = new RoomRealizer(player, world);
    }

    public World world => overWorld.activeWorld;
    public bool IsArenaSession => session is ArenaGameSession;
    public bool IsStorySession => session is StoryGameSession;
    public StoryGameSession GetStorySession => session as StoryGameSession;
    public SlugcatStats.Name StoryCharacter => GetStorySession?.saveStateNumber;
    public List<AbstractCreature> AlivePlayers => Players.Where(p => p.state.alive).ToList();

    public EntityID GetNewID() => new EntityID(-1, nextID++);

    public void RawUpdate(float dt) => HookChain<On.RainWorldGame.orig_RawUpdate, On.RainWorldGame.hook_RawUpdate>.Get(static (self, dt) =>
    {
        self.Update();
        self.GrafUpdate(1f);
    })(this, dt);

    public void Update() => HookChain<On.RainWorldGame.orig_Update, On.RainWorldGame.hook_Update>.Get(static self => self.UpdateBody())(this);

    private void UpdateBody()
    {
        var rooms = world.abstractRooms.Where(r => r.realizedRoom != null).Select(r => r.realizedRoom).ToList();
        if (!paused)
        {
            foreach (var room in rooms)
                room.Update();
            shortcuts.Update();
            foreach (var player in Players)
                player.Update(1);
        }
        foreach (var room in rooms)
            room.PausedUpdate();
        foreach (var camera in cameras)
            camera.Update();
    }

    public void GrafUpdate(float timeStacker) => HookChain<On.RainWorldGame.orig_GrafUpdate, On.RainWorldGame.hook_GrafUpdate>.Get(static (self, timeStacker) =>
    {
        if (self.paused)
            return;
        foreach (var camera in self.cameras)
            camera.DrawUpdate(timeStacker, self.TimeSpeedFac);
    })(this, timeStacker);
}

namespace Expedition
{
    public static class ExpeditionGame
    {
        public static List<string> activeUnlocks = new();
    }
}

public class GlobalRain
{
    public object deathRain;
    public float flood;
    public float drainWorldFlood;
    public float RumbleSound;
}

public class RainCycle
{
    /// <summary>
    /// A fixed length here, where the game picks each cycle's length at random within a range.
    /// </summary>
    public int cycleLength = 24000;
    public int timer;
    public bool deathRainHasHit;
    public int dayNightCounter;
}

public partial class Region
{
    public string name;
    public int regionNumber;

    public Region(string name)
    {
        this.name = name;
        // The number comes from the name's first two letters through RegionIndex, not from the
        // game's list of regions: "SU" gives 18 * 26 + 20 + 1 = 489, so its rooms get indexes from
        // 489000 up.
        regionNumber = RegionIndex(name);
    }

    public bool IsRoomInRegion(int room) => room / 1000 == RegionIndex(name);

    /// <summary>
    /// Rooms of each region get indexes in their own thousand, so a room index tells its region.
    /// </summary>
    public static int RegionIndex(string name) => (name[0] - 'A') * 26 + (name[1] - 'A') + 1;
}

public class OverWorld
{
    public RainWorldGame game;
    public World activeWorld;

    public OverWorld(RainWorldGame game)
    {
        this.game = game;
    }

    public SlugcatStats.Name PlayerCharacterNumber => Hook.Run(typeof(OverWorld).GetProperty(nameof(PlayerCharacterNumber)).GetGetMethod(), this,
        static self => self.game.StoryCharacter ?? RainWorldGame.startCharacter);

    /// <summary>
    /// Builds the region's world at once from its world file and makes it the active world.
    /// </summary>
    public void LoadWorld(string worldName, SlugcatStats.Name playerCharacterNumber, bool singleRoomWorld)
    {
        var loader = new WorldLoader(game, playerCharacterNumber, singleRoomWorld, worldName, new Region(worldName));
        loader.Load();
        activeWorld = loader.world;
    }
}

public class World
{
    public RainWorldGame game;
    public Region region;
    public string name;
    public List<AbstractRoom> abstractRooms = new();
    public List<RoomPreparer> loadingRooms = new();
    public RainCycle rainCycle = new RainCycle();
    public RegionState regionState;

    public World(RainWorldGame game, Region region, string name)
    {
        this.game = game;
        this.region = region;
        this.name = name;
    }

    public AbstractRoom GetAbstractRoom(string room) => abstractRooms.FirstOrDefault(r => r.name == room);

    public AbstractRoom GetAbstractRoom(int room) => abstractRooms.FirstOrDefault(r => r.index == room);
}

public class RoomPreparer
{
    /// <summary>
    /// Always reports done and Update does nothing, so no room is prepared over several frames as
    /// in the game.
    /// </summary>
    public bool done = true;

    public void Update()
    {
    }
}

public class WorldLoader
{
    public RainWorldGame game;
    public World world;
    private readonly string worldName;

    public WorldLoader(RainWorldGame game, SlugcatStats.Name playerCharacter, bool singleRoomWorld, string worldName, Region region)
    {
        this.game = game;
        this.worldName
 = worldName;
        world = new World(game, region, worldName);
    }

    /// <summary>
    /// Reads the ROOMS block of the world file: `ROOM : CONNECTIONS[ : TAG]`; then fills the population.
    /// </summary>
    public void Load()
    {
        var lines = File.ReadAllLines(AssetManager.ResolveFilePath($"world/{worldName.ToLower()}/world_{worldName.ToLower()}.txt"));
        bool inRooms = false;
        var connections = new List<string[]>();
        foreach (var line in lines.Select(l => l.Trim()))
        {
            if (line == "ROOMS" || line == "END ROOMS")
            {
                inRooms = line == "ROOMS";
                continue;
            }
            var parts = Regex.Split(line, " : ");
            if (!inRooms || parts.Length < 2)
                continue;
            var room = new AbstractRoom(parts[0], Region.RegionIndex(worldName) * 1000 + world.abstractRooms.Count, world)
            {
                shelter = parts.Length > 2 && parts[2] == "SHELTER",
                zeroG = parts.Length > 2 && parts[2] == "ZEROG"
            };
            world.abstractRooms.Add(room);
            connections.Add(parts[1].Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToArray());
        }
        for (int i = 0; i < world.abstractRooms.Count; i++)
        {
            var room = world.abstractRooms[i];
            room.connections = connections[i].Select(c => world.GetAbstractRoom(c)?.index ?? -1).ToArray();
            room.nodes = room.connections.Select(_ => new AbstractRoomNode(AbstractRoomNode.Type.Exit)).ToArray();
        }
        if (game.IsStorySession)
            world.regionState = new RegionState(game.GetStorySession.saveState, world);
        GeneratePopulation(false);
    }

    /// <summary>
    /// The body is empty, so only hooked code runs and no creatures are spawned from the world file
    /// as the game's loader does.
    /// </summary>
    public void GeneratePopulation(bool fresh) => HookChain<On.WorldLoader.orig_GeneratePopulation, On.WorldLoader.hook_GeneratePopulation>.Get(static (self, fresh) => { })(this, fresh);
}

public class AbstractRoomNode
{
    public AbstractRoomNode.Type type;

    public AbstractRoomNode(AbstractRoomNode.Type type)
    {
        this.type = type;
    }

    public class Type : ExtEnum<Type>
    {
        public static readonly Type Exit = new("Exit", true);
        public static readonly Type Den = new("Den", true);

        public Type(string value, bool register = false) : base(value, register)
        {
        }
    }
}

public class AbstractRoom
{
    public string name;
    public int index;
    public World world;
    public Room realizedRoom;
    public int[] connections = new int[0];
    public AbstractRoomNode[] nodes = new AbstractRoomNode[0];
    public bool shelter;
    public bool zeroG;
    /// <summary>
    /// Every room has the same fixed size, where the game reads each room's size from its room
    /// file; an unplaced player in Start thus gets tile (25, 3).
    /// </summary>
    public int width = 50;
    public int height = 30;
    public List<AbstractWorldEntity> entities = new();

    public AbstractRoom(string name, int index, World world)
    {
        this.name = name;
        this.index = index;
        this.world = world;
    }

    public List<AbstractCreature> creatures => entities.OfType<AbstractCreature>().ToList();

    public void AddEntity(AbstractWorldEntity ent)
    {
        if (!entities.Contains(ent))
            entities.Add(ent);
        ent.pos.room = index;
    }

    public void RemoveEntity(AbstractWorldEntity ent) => entities.Remove(ent);

    public int ExitIndex(int targetRoom) => Array.IndexOf(connections, targetRoom);

    public void RealizeRoom(World world, RainWorldGame game)
    {
        if (realizedRoom != null)
            return;
        realizedRoom = new Room(game, world, this);
        realizedRoom.Loaded();
    }
}

/// <summary>
/// Only keeps its arguments, where the game's realizer also realizes and abstracts rooms around the
/// followed creature as it moves.
/// </summary>
public class RoomRealizer
{
    public AbstractCreature followCreature;
    public World world;

    public RoomRealizer(AbstractCreature followCreature, World world)
    {
        this.followCreature = followCreature;
        this.world = world;
    }
}

public static class AssetManager
{
    /// <summary>
    /// The folders searched in order; the host sets them (the plug-in's files, then the game's data).
    /// </summary>
    public static List<string> searchFolders = new() { "mod", "stubs/data" };

    public static string ResolveFilePath(string path)
    {
        foreach (var folder in searchFolders)
        {
            var full = Path.Combine(folder, path);
            if (File.Exists(full) || Directory.Exists(full))
                return Path.GetFullPath(full);
        }
        return Path.GetFullPath(Path.Combine(searchFolders[0], path));
    }
}
