// Plain stand-in for the game's story save: the save state, its world and death-persistent parts, region states and the progression that keeps the save strings.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MonoMod.RuntimeDetour;
using Nutils.hook;
using UnityEngine;

/// <summary>
/// Splitting and joining of the save strings' entries: "KEY&lt;xxB&gt;value&lt;xxA&gt;".
/// </summary>
internal static class SaveText
{
    public static IEnumerable<(string key, string value, string entry)> Entries(string text, string entryEnd, string keyEnd)
    {
        foreach (var entry in (text ?? "").Split(entryEnd))
        {
            if (entry.Length == 0)
                continue;
            var parts = entry.Split(keyEnd, 2);
            yield return (parts[0], parts.Length > 1 ? parts[1] : "", entry);
        }
    }

    public static List<string> List(string value, string separator) => value.Length == 0 ? new List<string>() : value.Split(separator).ToList();

    public static List<int> Ints(string value) => List(value, ".").Select(int.Parse).ToList();

    public static Dictionary<string, int> Counters(string value) => List(value, "<rgC>")
        .Select(i => i.Split("<rgD>")).ToDictionary(i => i[0], i => int.Parse(i[1]));

    public static string Join(IDictionary<string, int> counters) => string.Join("<rgC>", counters.Select(i => i.Key + "<rgD>" + i.Value));
}

public partial class RainWorld
{
    public PlayerProgression progression;
}

/// <summary>
/// One character's story save. Entries the stand-in does not know are kept in
/// <see cref="unrecognizedSaveStrings"/> and written back.
/// </summary>
public class SaveState
{
    public SlugcatStats.Name saveStateNumber;
    public string denPosition = "SU_S01";
    public int cycleNumber;
    public int food;
    public int totTime;
    public int deathTime;
    public DeathPersistentSaveData deathPersistentSaveData;
    public MiscWorldSaveData miscWorldSaveData;
    public RegionState[] regionStates = new RegionState[27 * 26];
    public List<string> pendingObjects = new();
    public List<int> respawnCreatures = new();
    public List<int> waitRespawnCreatures = new();
    public List<string> pendingFriendCreatures = new();
    public List<string> oeEncounters = new();
    public string creatureCommunitiesString;
    public List<string> unrecognizedSaveStrings = new();

    /// <summary>
    /// The loaded region state strings by region name, until a world of that region is loaded.
    /// </summary>
    internal readonly Dictionary<string, string> regionSaveStrings = new();

    public SaveState(SlugcatStats.Name saveStateNumber, PlayerProgression progression)
    {
        HookChain<On.SaveState.orig_ctor, On.SaveState.hook_ctor>.Get(static (self, number, progression) => self.Ctor(number, progression))(this, saveStateNumber, progression);
    }

    private void Ctor(SlugcatStats.Name saveStateNumber, PlayerProgression progression)
    {
        this.saveStateNumber = saveStateNumber;
        deathPersistentSaveData = new DeathPersistentSaveData(saveStateNumber);
        miscWorldSaveData = new MiscWorldSaveData(saveStateNumber);
    }

    public string GetSaveStateDenToUse() => HookChain<On.SaveState.orig_GetSaveStateDenToUse, On.SaveState.hook_GetSaveStateDenToUse>.Get(static self => self.denPosition)(this);

    public void LoadGame(string str, RainWorldGame game) => HookChain<On.SaveState.orig_LoadGame, On.SaveState.hook_LoadGame>.Get(static (self, str, game) => self.LoadGameBody(str))(this, str, game);

    private void LoadGameBody(string str)
    {
        unrecognizedSaveStrings.Clear();
        regionSaveStrings.Clear();
        foreach (var (key, value, entry) in SaveText.Entries(str, "<svA>", "<svB>"))
        {
            switch (key)
            {
                case "SAVE STATE NUMBER": break;
                case "DENPOS": denPosition = value; break;
                case "CYCLENUM": cycleNumber = int.Parse(value); break;
                case "FOOD": food = int.Parse(value); break;
                case "TOTTIME": totTime = int.Parse(value); break;
                case "DEATHTIME": deathTime = int.Parse(value); break;
                case "COMMUNITIES": creatureCommunitiesString = value; break;
                case "MISC": miscWorldSaveData.FromString(value); break;
                case "DEATHPERSISTENTSAVEDATA": deathPersistentSaveData.FromString(value); break;
                case "REGIONSTATE": regionSaveStrings[RegionState.RegionNameOf(value)] = value; break;
                case "OBJECTS": pendingObjects = SaveText.List(value, "<svC>"); break;
                case "RESPAWNS": respawnCreatures = SaveText.Ints(value); break;
                case "WAITRESPAWNS": waitRespawnCreatures = SaveText.Ints(value); break;
                case "FRIENDS": pendingFriendCreatures = SaveText.List(value, "<svC>"); break;
                case "OEENCOUNTERS": oeEncounters = SaveText.List(value, "<svC>"); break;
                default: unrecognizedSaveStrings.Add(entry); break;
            }
        }
    }

    public string SaveToString() => HookChain<On.SaveState.orig_SaveToString, On.SaveState.hook_SaveToString>.Get(static self => self.SaveToStringBody())(this);

    private string SaveToStringBody()
    {
        var sb = new StringBuilder();
        void Add(string key, object value) => sb.Append(key + "<svB>" + value + "<svA>");
        Add("SAVE STATE NUMBER", saveStateNumber);
        Add("DENPOS", denPosition);
        Add("CYCLENUM", cycleNumber);
        Add("FOOD", food);
        Add("TOTTIME", totTime);
        Add("DEATHTIME", deathTime);
        if (creatureCommunitiesString != null)
            Add("COMMUNITIES", creatureCommunitiesString);
        Add("MISC", miscWorldSaveData.ToString());
        Add("DEATHPERSISTENTSAVEDATA", deathPersistentSaveData.SaveToString());
        var regions = new Dictionary<string, string>(regionSaveStrings);
        foreach (var state in regionStates.Where(i => i != null))
            regions[state.regionName] = state.SaveToString();
        foreach (var region in regions.Values)
            Add("REGIONSTATE", region);
        Add("OBJECTS", string.Join("<svC>", pendingObjects));
        Add("RESPAWNS", string.Join(".", respawnCreatures));
        Add("WAITRESPAWNS", string.Join(".", waitRespawnCreatures));
        Add("FRIENDS", string.Join("<svC>", pendingFriendCreatures));
        Add("OEENCOUNTERS", string.Join("<svC>", oeEncounters));
        foreach (var entry in unrecognizedSaveStrings)
            sb.Append(entry + "<svA>");
        return sb.ToString();
    }
}

/// <summary>
/// The save's world data: iterator talks and the SL oracle's state.
/// </summary>
public class MiscWorldSaveData
{
    public SlugcatStats.Name saveStateNumber;
    public int SSaiConversationsHad;
    public int SSaiThrowOuts;
    public bool memoryArraysFrolicked;
    public SLOrcacleState SLOracleState;
    public List<string> unrecognizedSaveStrings = new();

    public MiscWorldSaveData(SlugcatStats.Name saveStateNumber)
    {
        HookChain<On.MiscWorldSaveData.orig_ctor, On.MiscWorldSaveData.hook_ctor>.Get(static (self, number) => self.Ctor(number))(this, saveStateNumber);
    }

    private void Ctor(SlugcatStats.Name saveStateNumber)
    {
        this.saveStateNumber = saveStateNumber;
        SLOracleState = new SLOrcacleState(false, saveStateNumber);
    }

    public override string ToString() => HookChain<On.MiscWorldSaveData.orig_ToString, On.MiscWorldSaveData.hook_ToString>.Get(static self => self.ToStringBody())(this);

    private string ToStringBody()
    {
        var sb = new StringBuilder();
        sb.Append("SSaiConversationsHad<mwB>" + SSaiConversationsHad + "<mwA>");
        sb.Append("SSaiThrowOuts<mwB>" + SSaiThrowOuts + "<mwA>");
        sb.Append("SLOracleState<mwB>" + SLOracleState + "<mwA>");
        if (memoryArraysFrolicked)
            sb.Append("MEMORYFROLICK<mwA>");
        foreach (var entry in unrecognizedSaveStrings)
            sb.Append(entry + "<mwA>");
        return sb.ToString();
    }

    public void FromString(string s) => HookChain<On.MiscWorldSaveData.orig_FromString, On.MiscWorldSaveData.hook_FromString>.Get(static (self, s) => self.FromStringBody(s))(this, s);

    private void FromStringBody(string s)
    {
        unrecognizedSaveStrings.Clear();
        foreach (var (key, value, entry) in SaveText.Entries(s, "<mwA>", "<mwB>"))
        {
            switch (key)
            {
                case "SSaiConversationsHad": SSaiConversationsHad = int.Parse(value); break;
                case "SSaiThrowOuts": SSaiThrowOuts = int.Parse(value); break;
                case "SLOracleState": SLOracleState.FromString(value); break;
                case "MEMORYFROLICK": memoryArraysFrolicked = true; break;
                default: unrecognizedSaveStrings.Add(entry); break;
            }
        }
    }
}

/// <summary>
/// What the SL oracle remembers of the player.
/// </summary>
public class SLOrcacleState
{
    public int playerEncounters;
    public int playerEncountersWithMark;

    public SLOrcacleState(bool isDebugState, SlugcatStats.Name saveStateNumber)
    {
        ForceResetState(saveStateNumber);
    }

    /// <summary>
    /// Forgets every meeting: the state a new save of the character starts with.
    /// </summary>
    public void ForceResetState(SlugcatStats.Name saveStateNumber) => HookChain<On.SLOrcacleState.orig_ForceResetState, On.SLOrcacleState.hook_ForceResetState>.Get(static (self, number) =>
    {
        self.playerEncounters = 0;
        self.playerEncountersWithMark = 0;
    })(this, saveStateNumber);

    public override string ToString() => $"ENCOUNTERS<sloB>{playerEncounters}<sloA>MARKENCOUNTERS<sloB>{playerEncountersWithMark}<sloA>";

    public void FromString(string s)
    {
        foreach (var (key, value, _) in SaveText.Entries(s, "<sloA>", "<sloB>"))
        {
            if (key == "ENCOUNTERS")
                playerEncounters = int.Parse(value);
            else if (key == "MARKENCOUNTERS")
                playerEncountersWithMark = int.Parse(value);
        }
    }
}

public class GhostWorldPresence
{
    public class GhostID : ExtEnum<GhostID>
    {
        public GhostID(string value, bool register = false) : base(value, register)
        {
        }
    }
}

/// <summary>
/// The part of a save that stays when the player dies: karma, the mark, the alternate ending,
/// and the helper library's custom values.
/// </summary>
public class DeathPersistentSaveData
{
    public int karma;
    public int karmaCap = 4;
    public bool altEnding;
    public bool theMark;
    public Dictionary<GhostWorldPresence.GhostID, int> ghostsTalkedTo = new();
    public List<string> unrecognizedSaveStrings = new();

    public DeathPersistentSaveData(SlugcatStats.Name saveStateNumber)
    {
    }

    public string SaveToString()
    {
        var sb = new StringBuilder();
        sb.Append("KARMA<dpB>" + karma + "<dpA>");
        sb.Append("KARMACAP<dpB>" + karmaCap + "<dpA>");
        if (altEnding)
            sb.Append("ALTENDING<dpA>");
        if (theMark)
            sb.Append("HASTHEMARK<dpA>");
        sb.Append("GHOSTS<dpB>" + string.Join(",", ghostsTalkedTo.Select(i => i.Key.value + ":" + i.Value)) + "<dpA>");
        foreach (var (name, text) in DeathSaveDataHook.SaveTexts(this))
            sb.Append(DeathSaveDataHook.EntryKey + "<dpB>" + name + "<dpB>" + text + "<dpA>");
        foreach (var entry in unrecognizedSaveStrings)
            sb.Append(entry + "<dpA>");
        return sb.ToString();
    }

    public void FromString(string s)
    {
        unrecognizedSaveStrings.Clear();
        foreach (var (key, value, entry) in SaveText.Entries(s, "<dpA>", "<dpB>"))
        {
            switch (key)
            {
                case "KARMA": karma = int.Parse(value); break;
                case "KARMACAP": karmaCap = int.Parse(value); break;
                case "ALTENDING": altEnding = true; break;
                case "HASTHEMARK": theMark = true; break;
                case "GHOSTS":
                    ghostsTalkedTo = SaveText.List(value, ",").Select(i => i.Split(':'))
                        .ToDictionary(i => new GhostWorldPresence.GhostID(i[0]), i => int.Parse(i[1]));
                    break;
                case DeathSaveDataHook.EntryKey:
                    var parts = value.Split("<dpB>", 2);
                    DeathSaveDataHook.LoadText(this, parts[0], parts.Length > 1 ? parts[1] : "");
                    break;
                default: unrecognizedSaveStrings.Add(entry); break;
            }
        }
    }
}

/// <summary>
/// The saved state of one region: its creatures and objects, room counters and visited rooms.
/// </summary>
public class RegionState
{
    public World world;
    public string regionName;
    public List<string> savedPopulation = new();
    public List<string> savedObjects = new();
    public List<string> savedSticks = new();
    public Dictionary<string, int> swarmRoomCounters = new();
    public Dictionary<string, int> lineageCounters = new();
    public List<string> roomsVisited = new();
    public List<string> unrecognizedSaveStrings = new();

    public RegionState(SaveState saveState, World world)
    {
        HookChain<On.RegionState.orig_ctor, On.RegionState.hook_ctor>.Get(static (self, saveState, world) => self.Ctor(saveState, world))(this, saveState, world);
    }

    /// <summary>
    /// Takes the region's loaded string from the save, if any, and takes the region's slot in the save.
    /// </summary>
    private void Ctor(SaveState saveState, World world)
    {
        this.world = world;

        regionName = world.name;
        if (saveState == null)
            return;
        if (saveState.regionStates[world.region.regionNumber] is RegionState old)
            saveState.regionSaveStrings[old.regionName] = old.SaveToString();
        saveState.regionStates[world.region.regionNumber] = this;
        if (!saveState.regionSaveStrings.TryGetValue(regionName, out var text))
            return;
        foreach (var (key, value, entry) in SaveText.Entries(text, "<rgA>", "<rgB>"))
        {
            switch (key)
            {
                case "REGIONNAME": break;
                case "POPULATION": savedPopulation = SaveText.List(value, "<rgC>"); break;
                case "OBJECTS": savedObjects = SaveText.List(value, "<rgC>"); break;
                case "STICKS": savedSticks = SaveText.List(value, "<rgC>"); break;
                case "SWARMROOMS": swarmRoomCounters = SaveText.Counters(value); break;
                case "LINEAGES": lineageCounters = SaveText.Counters(value); break;
                case "ROOMSVISITED": roomsVisited = SaveText.List(value, "<rgC>"); break;
                default: unrecognizedSaveStrings.Add(entry); break;
            }
        }
    }

    internal static string RegionNameOf(string text) =>
        SaveText.Entries(text, "<rgA>", "<rgB>").FirstOrDefault(i => i.key == "REGIONNAME").value ?? "";

    /// <summary>
    /// Takes the world's creatures (not the players) and the realized rooms into the saved lists.
    /// </summary>
    public void AdaptRegionStateToWorld(int playerShelter, int activeGate) => HookChain<On.RegionState.orig_AdaptRegionStateToWorld, On.RegionState.hook_AdaptRegionStateToWorld>.Get(static (self, shelter, gate) => self.AdaptBody())(this, playerShelter, activeGate);

    private void AdaptBody()
    {
        if (world == null)
            return;
        savedPopulation.Clear();
        foreach (var room in world.abstractRooms)
        {
            savedPopulation.AddRange(room.creatures.Where(i => i.creatureTemplate.type != CreatureTemplate.Type.Slugcat).Select(i => i.ToString()));
            if (room.realizedRoom != null && !roomsVisited.Contains(room.name))
                roomsVisited.Add(room.name);
        }
    }

    public string SaveToString() => HookChain<On.RegionState.orig_SaveToString, On.RegionState.hook_SaveToString>.Get(static self => self.SaveToStringBody())(this);

    private string SaveToStringBody()
    {
        var sb = new StringBuilder();
        sb.Append("REGIONNAME<rgB>" + regionName + "<rgA>");
        sb.Append("POPULATION<rgB>" + string.Join("<rgC>", savedPopulation) + "<rgA>");
        sb.Append("OBJECTS<rgB>" + string.Join("<rgC>", savedObjects) + "<rgA>");
        sb.Append("STICKS<rgB>" + string.Join("<rgC>", savedSticks) + "<rgA>");
        sb.Append("SWARMROOMS<rgB>" + SaveText.Join(swarmRoomCounters) + "<rgA>");
        sb.Append("LINEAGES<rgB>" + SaveText.Join(lineageCounters) + "<rgA>");
        sb.Append("ROOMSVISITED<rgB>" + string.Join("<rgC>", roomsVisited) + "<rgA>");
        foreach (var entry in unrecognizedSaveStrings)
            sb.Append(entry + "<rgA>");
        return sb.ToString();
    }
}

/// <summary>
/// How the creature communities feel about the player. Nothing here makes one; its default
/// alignments are an endpoint the plug-in hooks.
/// </summary>
public class CreatureCommunities
{
    /// <summary>
    /// The original body does nothing here, unlike the game, which sets the communities' starting
    /// feelings toward the player for the given character. Anything beyond the empty default has to
    /// come from a hook.
    /// </summary>
    public void LoadDefaultCommunityAlignments(SlugcatStats.Name saveStateNumber) => HookChain<On.CreatureCommunities.orig_LoadDefaultCommunityAlignments, On.CreatureCommunities.hook_LoadDefaultCommunityAlignments>.Get(static (self, number) => { })(this, saveStateNumber);
}

/// <summary>
/// Keeps each character's save string in memory, one progression line each.
/// </summary>
public class PlayerProgression
{
    public SaveState currentSaveState;
    private readonly Dictionary<string, string> saveStrings = new();

    /// <summary>
    /// Reads nothing from disk and ignores the game object, unlike the game, whose progression
    /// loads its saved progression file when it is created. This stub always starts with no stored
    /// saves.
    /// </summary>
    public PlayerProgression(RainWorld rainWorld)
    {
    }


    public string[] GetProgLinesFromMemory() => saveStrings.Values.Select(i => "SAVE STATE<progDivB>" + i).ToArray();

    /// <summary>
    /// A new save state for the character, loaded from its stored string when there is one; it becomes the current one.
    /// </summary>
    public SaveState GetOrInitiateSaveState(SlugcatStats.Name saveStateNumber, RainWorldGame game)
    {
        var state = new SaveState(saveStateNumber, this);
        if (saveStrings.TryGetValue(saveStateNumber.value, out var text))
            state.LoadGame(text, game);
        return currentSaveState = state;
    }

    /// <summary>
    /// Writes the save state's string as its character's stored save and returns it.
    /// </summary>
    public string SaveToMemory(SaveState state) => saveStrings[state.saveStateNumber.value] = state.SaveToString();
}

/// <summary>
/// Finds values in a save string without loading it.
/// </summary>
public static class SaveStateMiner
{
    public class Target
    {
        public string name;
        public string divider;
        public string endDivider;
        public int maxLength;

        public Target(string name, string divider, string endDivider, int maxLength)
        {
            this.name = name;
            this.divider = divider;
            this.endDivider = endDivider;
            this.maxLength = maxLength;
        }
    }

    public class Result
    {
        public string name;
        public string data;

        public Result(string name, string data)
        {
            this.name = name;
            this.data = data;
        }
    }

    /// <summary>
    /// For each target found as name followed by its divider: the text up to the end divider (at most maxLength characters).
    /// </summary>
    public static List<Result> Mine(RainWorld rainWorld, string saveString, List<Target> targets)
    {
        var results = new List<Result>();
        foreach (var target in targets)
        {
            int start = saveString.IndexOf(target.name + target.divider, System.StringComparison.Ordinal);
            if (start < 0)
                continue;
            start += target.name.Length + target.divider.Length;
            int end = saveString.IndexOf(target.endDivider, start, System.StringComparison.Ordinal);
            string data = end < 0 ? saveString[start..] : saveString[start..end];
            results.Add(new Result(target.name, data.Length > target.maxLength ? data[..target.maxLength] : data));
        }
        return results;
    }
}

namespace On
{
    public static class SaveState
    {
        public delegate void orig_ctor(global::SaveState self, global::SlugcatStats.Name saveStateNumber, global::PlayerProgression progression);
        public delegate void hook_ctor(orig_ctor orig, global::SaveState self, global::SlugcatStats.Name saveStateNumber, global::PlayerProgression progression);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }

        public delegate void orig_LoadGame(global::SaveState self, string str, global::RainWorldGame game);
        public delegate void hook_LoadGame(orig_LoadGame orig, global::SaveState self, string str, global::RainWorldGame game);
        public static event hook_LoadGame LoadGame { add => HookChain<orig_LoadGame, hook_LoadGame>.Add(value); remove => HookChain<orig_LoadGame, hook_LoadGame>.Remove(value); }

        public delegate string orig_GetSaveStateDenToUse(global::SaveState self);
        public delegate string hook_GetSaveStateDenToUse(orig_GetSaveStateDenToUse orig, global::SaveState self);
        public static event hook_GetSaveStateDenToUse GetSaveStateDenToUse { add => HookChain<orig_GetSaveStateDenToUse, hook_GetSaveStateDenToUse>.Add(value); remove => HookChain<orig_GetSaveStateDenToUse, hook_GetSaveStateDenToUse>.Remove(value); }

        public delegate string orig_SaveToString(global::SaveState self);
        public delegate string hook_SaveToString(orig_SaveToString orig, global::SaveState self);
        public static event hook_SaveToString SaveToString { add => HookChain<orig_SaveToString, hook_SaveToString>.Add(value); remove => HookChain<orig_SaveToString, hook_SaveToString>.Remove(value); }
    }

    public static class MiscWorldSaveData
    {
        public delegate void orig_ctor(global::MiscWorldSaveData self, global::SlugcatStats.Name saveStateNumber);
        public delegate void hook_ctor(orig_ctor orig, global::MiscWorldSaveData self, global::SlugcatStats.Name saveStateNumber);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }

        public delegate void orig_FromString(global::MiscWorldSaveData self, string s);
        public delegate void hook_FromString(orig_FromString orig, global::MiscWorldSaveData self, string s);
        public static event hook_FromString FromString { add => HookChain<orig_FromString, hook_FromString>.Add(value); remove => HookChain<orig_FromString, hook_FromString>.Remove(value); }

        public delegate string orig_ToString(global::MiscWorldSaveData self);
        public delegate string hook_ToString(orig_ToString orig, global::MiscWorldSaveData self);
        public static event hook_ToString ToString { add => HookChain<orig_ToString, hook_ToString>.Add(value); remove => HookChain<orig_ToString, hook_ToString>.Remove(value); }
    }

    public static class SLOrcacleState
    {
        public delegate void orig_ForceResetState(global::SLOrcacleState self, global::SlugcatStats.Name saveStateNumber);
        public delegate void hook_ForceResetState(orig_ForceResetState orig, global::SLOrcacleState self, global::SlugcatStats.Name saveStateNumber);
        public static event hook_ForceResetState ForceResetState { add => HookChain<orig_ForceResetState, hook_ForceResetState>.Add(value); remove => HookChain<orig_ForceResetState, hook_ForceResetState>.Remove(value); }
    }

    public static class RegionState
    {
        public delegate void orig_ctor(global::RegionState self, global::SaveState saveState, global::World world);
        public delegate void hook_ctor(orig_ctor orig, global::RegionState self, global::SaveState saveState, global::World world);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }

        public delegate void orig_AdaptRegionStateToWorld(global::RegionState self, int playerShelter, int activeGate);
        public delegate void hook_AdaptRegionStateToWorld(orig_AdaptRegionStateToWorld orig, global::RegionState self, int playerShelter, int activeGate);
        public static event hook_AdaptRegionStateToWorld AdaptRegionStateToWorld { add => HookChain<orig_AdaptRegionStateToWorld, hook_AdaptRegionStateToWorld>.Add(value); remove => HookChain<orig_AdaptRegionStateToWorld, hook_AdaptRegionStateToWorld>.Remove(value); }

        public delegate string orig_SaveToString(global::RegionState self);
        public delegate string hook_SaveToString(orig_SaveToString orig, global::RegionState self);
        public static event hook_SaveToString SaveToString { add => HookChain<orig_SaveToString, hook_SaveToString>.Add(value); remove => HookChain<orig_SaveToString, hook_SaveToString>.Remove(value); }
    }

    public static class CreatureCommunities
    {
        public delegate void orig_LoadDefaultCommunityAlignments(global::CreatureCommunities self, global::SlugcatStats.Name saveStateNumber);
        public delegate void hook_LoadDefaultCommunityAlignments(orig_LoadDefaultCommunityAlignments orig, global::CreatureCommunities self, global::SlugcatStats.Name saveStateNumber);
        public static event hook_LoadDefaultCommunityAlignments LoadDefaultCommunityAlignments { add => HookChain<orig_LoadDefaultCommunityAlignments, hook_LoadDefaultCommunityAlignments>.Add(value); remove => HookChain<orig_LoadDefaultCommunityAlignments, hook_LoadDefaultCommunityAlignments>.Remove(value); }
    }
}
