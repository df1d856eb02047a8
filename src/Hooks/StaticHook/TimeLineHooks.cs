/*
 * Gives the single save slot of Plugin.TheCosmospectre separate world data for each time line,
 * keyed by the name in MenuHooks.CurrentName. When the game builds a SaveState, RegionState or
 * MiscWorldSaveData for that slugcat, the hooks attach a companion object through a
 * ConditionalWeakTable. On load, each companion reads its tagged entry from
 * unrecognizedSaveStrings into dictionaries keyed by time line name, then fills the live game
 * fields for the current time line. On save, it copies the live fields back and appends its own
 * tagged text. Other hooks swap the character name for the current time line in room settings,
 * oracle resets, community alignments, the overworld and den choice.
 */
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using MonoMod.RuntimeDetour;
using SlugBase.Features;
using SlugBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using static MoreSlugcats.MoreSlugcatsEnums;
using static TheCosmospectre.Hooks.StaticHook.TimeLineHooks;
using Newtonsoft.Json;
using UnityEngine;

namespace TheCosmospectre.Hooks.StaticHook
{
    internal static class TimeLineHooks
    {
        #region Hooks
        /// <summary>
        /// Registers every detour once at mod start; running it again would add a second copy of
        /// each On handler. The property detour finds its replacement by the method name string, so
        /// renaming OverWorld_PlayerCharacterNumber_get makes GetMethod return null.
        /// </summary>
        public static void OnModsInit()
        {
            _ = new Hook(typeof(OverWorld).GetProperty("PlayerCharacterNumber").GetGetMethod(), typeof(TimeLineHooks).GetMethod("OverWorld_PlayerCharacterNumber_get"));

            // The SaveState ctor attaches the companion, LoadGame restores it, and SaveToString
            // appends it. The ctor hook must run before the other two can find anything in
            // saveStateTable.
            On.SaveState.ctor += SaveState_ctor;
            On.SaveState.LoadGame += SaveState_LoadGame;
            On.SaveState.GetSaveStateDenToUse += SaveState_GetSaveStateDenToUse;
            On.SaveState.SaveToString += SaveState_SaveToString;

            // The same attach, load and save cycle for MiscWorldSaveData, which holds the oracle
            // conversation and throw counts and the SL oracle state.
            On.MiscWorldSaveData.ctor += MiscWorldSaveData_ctor;
            On.MiscWorldSaveData.FromString += MiscWorldSaveData_FromString;
            On.MiscWorldSaveData.ToString += MiscWorldSaveData_ToString;

            On.SLOrcacleState.ForceResetState += SLOrcacleState_ForceResetState;

            // RegionState companions attach in the ctor, sync after AdaptRegionStateToWorld and
            // append on save. GeneratePopulation consumes their needRefresh flag.
            On.RegionState.ctor += RegionState_ctor;
            On.RegionState.AdaptRegionStateToWorld += RegionState_AdaptRegionStateToWorld;
            On.RegionState.SaveToString += RegionState_SaveToString;
            On.WorldLoader.GeneratePopulation += WorldLoader_GeneratePopulation;

            On.RoomSettings.ctor += RoomSettings_ctor;

            On.HUD.RainMeter.Draw += RainMeter_Draw;

            On.Menu.SlugcatSelectMenu.MineForSaveData += SlugcatSelectMenu_MineForSaveData;
            On.CreatureCommunities.LoadDefaultCommunityAlignments += CreatureCommunities_LoadDefaultCommunityAlignments;

            Plugin.Log("Time Line Hooks Loaded");
        }
        #endregion

        #region Utils
        /// <summary>
        /// Builds a new array on each call. GetSaveStateDenToUse tests the two-letter prefix of a
        /// den name against it to tell base-game regions from others.
        /// </summary>
        public static string[] GetVanillaRegions()
        {
            return new string[]{
                "SU",
                "HI",
                "DS",
                "CC",
                "GW",
                "SH",
                "SL",
                "SI",
                "LF",
                "UW",
                "SS",
                "SB",
                "UG",
                "VS",
                "LM",
                "RM",
                "OE",
                "LC",
                "MS",
                "DM",
                "CL",
                "HR",
            };
        }
        /// <summary>
        /// Runs the original den choice first and then corrects it only for Plugin.TheCosmospectre
        /// after altEnding. A den in a base-game region that the current time line's story does not
        /// contain is replaced by a random shelter in one of that time line's story regions. Any
        /// other den is kept if it is still a usable shelter in its region.
        /// </summary>
        private static string SaveState_GetSaveStateDenToUse(On.SaveState.orig_GetSaveStateDenToUse orig, SaveState self)
        {
            string res = orig.Invoke(self);
            
            SlugcatStats.Name actual = MenuHooks.CurrentName;
            // A SlugBase character with a WorldState feature uses the first entry whose index is
            // not -1 as its story world. First throws if no entry matches.
            if(SlugBase.SlugBaseCharacter.TryGet(actual,out var character) && GameFeatures.WorldState.TryGet(character,out var worldStates))
            {
                actual = worldStates.First(i=> i.index != -1);
            }
            

            #region Time Travel
            if (self.saveStateNumber == Plugin.TheCosmospectre && self.deathPersistentSaveData.altEnding)
            {
                // Assumes the den name has at least two characters, because the region is taken as
                // its first two. Example: the den is "SU_S01" and "SU" is not among the story
                // regions of the time line, so this branch is taken.
                if (GetVanillaRegions().Contains(res.Substring(0, 2))
                    && !SlugcatStats.getSlugcatStoryRegions(actual).Contains(res.Substring(0, 2)))
                {
                    //是原版的地区但是不是当前的地区,不可用,随机的为某地区
                    var regions = SlugcatStats.getSlugcatStoryRegions(actual);
                    // Random.Range with int arguments excludes the upper bound, so this index
                    // always stays inside regions.
                    string nr = regions[Random.Range(0, regions.Length)];
                    res = CheckOrGetExistShelter(nr,
                        actual.value
                        );
                    Plugin.Log("Time Warp : UNSTABLE WARP. Set pos at " + res);
                    return res;
                }
                // Passing the den as checkName keeps it when it is still a valid shelter in its
                // region, and otherwise picks a random shelter there. Non-base-game regions always
                // reach this path.
                res = CheckOrGetExistShelter(res.Substring(0, 2),
                        actual.value,
                        res);

            }
            #endregion
            return res;
        }
        /// <summary>
        /// Reads the region's world file and keeps lines that split into exactly three parts on " :
        /// ". An EXCLUSIVEROOM line for another name, or a HIDEROOM line for this name, bans its
        /// room. A line whose third part is SHELTER adds its first part unless that room is already
        /// banned. Because the ban list grows during the same scan, a ban line placed after its
        /// shelter line does not remove that shelter. Example: with name "B", the line "A :
        /// EXCLUSIVEROOM : XX_S01" bans XX_S01.
        /// </summary>
        private static string CheckOrGetExistShelter(string regionName, string name, string checkName = "")
        {
            string[] lines = File.ReadAllLines(AssetManager
                .ResolveFilePath($"world/{regionName.ToLower()}/world_{regionName.ToLower()}.txt"));
            List<string> banRoom = new List<string>();
            List<string> shelters = new List<string>();
            foreach (string line in lines)
            {
                string[] array = Regex.Split(line, " : ");
                if (array.Length == 3)
                {
                    if (array[1] == "EXCLUSIVEROOM" && array[0] != name) banRoom.Add(array[2]);
                    if (array[1] == "HIDEROOM" && array[0] == name) banRoom.Add(array[2]);
                    if (array[2] == "SHELTER" && !banRoom.Contains(array[0])) shelters.Add(array[0]);
                }

            }


            // With shelters found, checkName is returned only if it is among them; an empty
            // checkName always gets a random pick. With no shelters the result falls back to
            // "SU_S01".
            if (shelters.Count > 0)
            {
                if (checkName == "" || !shelters.Contains(checkName))
                    return shelters[Random.Range(0, shelters.Count)];
                else
                    return checkName;
            }
            else
                return "SU_S01";
        }
        /// <summary>
        /// Keeps, for every time line, its own copy of six SaveState fields, keyed by time line
        /// name. Only the current time line's entry is pushed into or pulled from the live
        /// SaveState.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        internal class SaveStateEx
        {
            /// <summary>
            /// A weak reference, so the companion does not keep its SaveState alive through the
            /// ConditionalWeakTable value. Every method returns early once the target has been
            /// collected.
            /// </summary>
            private WeakReference<SaveState> saveRef;

            private const string FEATUREKEY = "COSMOSSAVE";

            [JsonProperty]
            public Dictionary<string, List<string>> pendingObjectsAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, List<int>> respawnCreaturesAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, List<int>> waitRespawnCreaturesAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, List<string>> pendingFriendCreaturesAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, List<string>> oeEncountersAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, string> creatureCommunitiesStringAllTimeLine = new();

            /// <summary>
            /// Written on save as the value after LASTTIME, where the select menu later mines it to
            /// pick the time line shown before a game loads.
            /// </summary>
            public SlugcatStats.Name lastEnterTimeLine = Plugin.TheCosmospectre;

            public SaveStateEx(SaveState saveState)
            {
                saveRef = new(saveState);
            }

            /// <summary>
            /// Expects one entry shaped as FEATUREKEY, six data fields, LASTTIME and a name, all
            /// split by &lt;svP&gt;. That needs at least nine parts, and index 8 is the name. Only
            /// the first complete entry is read.
            /// </summary>
            public void LoadGame()
            {
                //加载太空鞑靼人数据
                var current = MenuHooks.CurrentName == null ? "NULL" : MenuHooks.CurrentName.value;
                Plugin.Log($"SaveStateEx : Current time line [{current}]");
                if (saveRef.TryGetTarget(out var state))
                {
                    foreach (var item in state.unrecognizedSaveStrings)
                    {
                        if (item.StartsWith(FEATUREKEY))
                        {
                            var ds = Regex.Split(item, "<svP>");
                            if (ds.Length >= 9)
                            {
                                Plugin.Log("SaveStateEx : Find data");
                                LBS.LoadFromString(out pendingObjectsAllTimeLine, ds[1]);
                                LBS.LoadFromString(out respawnCreaturesAllTimeLine, ds[2]);
                                LBS.LoadFromString(out waitRespawnCreaturesAllTimeLine, ds[3]);
                                LBS.LoadFromString(out pendingFriendCreaturesAllTimeLine, ds[4]);
                                LBS.LoadFromString(out oeEncountersAllTimeLine, ds[5]);
                                LBS.LoadFromString(out creatureCommunitiesStringAllTimeLine, ds[6]);

                                // Index 7 holds the literal LASTTIME marker, so the name is taken
                                // from index 8.
                                lastEnterTimeLine = new(ds[8]);

                                break;
                            }

                        }
                    }

                    // Removes every tagged entry, whether or not it was complete, so the only copy
                    // left is the one SaveToString appends.
                    state.unrecognizedSaveStrings
                        .RemoveAll(i => i.StartsWith(FEATUREKEY));

                    //增加时间线储存
                    if (pendingObjectsAllTimeLine.ContainsKey(MenuHooks.CurrentName.value))
                        Plugin.Log("SaveStateEx : Find " + MenuHooks.CurrentName.value + " data");
                    else
                        Plugin.Log("SaveStateEx : Not find " + MenuHooks.CurrentName.value + " data");
                    // Only the community strings get an explicit empty entry for the current time
                    // line here. LoadedCurrentStateFromDic indexes that key directly and needs it
                    // present.
                    LBS.AddDefault(pendingObjectsAllTimeLine);
                    LBS.AddDefault(respawnCreaturesAllTimeLine);
                    LBS.AddDefault(waitRespawnCreaturesAllTimeLine);
                    LBS.AddDefault(pendingFriendCreaturesAllTimeLine);
                    LBS.AddDefault(oeEncountersAllTimeLine);
                    if (!creatureCommunitiesStringAllTimeLine.ContainsKey(MenuHooks.CurrentName.value))
                        creatureCommunitiesStringAllTimeLine.Add(MenuHooks.CurrentName.value, "");

                    //加载对应时空数据
                    LoadedCurrentStateFromDic();
                }
            }
            /// <summary>
            /// Syncs the live fields into the dictionaries before writing, so the current time
            /// line's latest values are included. It also records the current time line as the last
            /// one entered. Only when Plugin.DevEnabled is set does it write the same text to a
            /// debug file.
            /// </summary>
            public string SaveToString()
            {
                Plugin.Log("SaveStateEx : Try save data");
                //保存数据前更新一下
                UpdateStateToDic();
                lastEnterTimeLine = MenuHooks.CurrentName;
                StringBuilder sb = new();
                sb.Append(FEATUREKEY + "<svP>");
                sb.Append(LBS.SaveToString(pendingObjectsAllTimeLine) + "<svP>");
                sb.Append(LBS.SaveToString(respawnCreaturesAllTimeLine) + "<svP>");
                sb.Append(LBS.SaveToString(waitRespawnCreaturesAllTimeLine) + "<svP>");
                sb.Append(LBS.SaveToString(pendingFriendCreaturesAllTimeLine) + "<svP>");
                sb.Append(LBS.SaveToString(oeEncountersAllTimeLine) + "<svP>");
                sb.Append(LBS.SaveToString(creatureCommunitiesStringAllTimeLine) + "<svP>");
                // The marker and name follow the sixth field's <svP>, which is how LoadGame finds
                // the name at index 8 and the menu miner finds it after ">LASTTIME".
                sb.Append($"LASTTIME<svP>{lastEnterTimeLine}");
                sb.Append("<svA>");
                if (Plugin.DevEnabled)
                {
                    StreamWriter sw = File.CreateText("Debug/cosmos/SaveStateEx.txt");
                    sw.Write(sb.ToString());
                    sw.Close();
                }

                return sb.ToString();
            }

            /// <summary>
            /// Pushes the current time line's stored values into the live SaveState fields. It
            /// relies on LoadGame having added the current key to the community dictionary first.
            /// </summary>
            private void LoadedCurrentStateFromDic()
            {
                if (!saveRef.TryGetTarget(out var state)) return;

                LBS.LoadData(pendingObjectsAllTimeLine, out state.pendingObjects);
                LBS.LoadData(respawnCreaturesAllTimeLine, out state.respawnCreatures);
                LBS.LoadData(waitRespawnCreaturesAllTimeLine, out state.waitRespawnCreatures);
                LBS.LoadData(pendingFriendCreaturesAllTimeLine, out state.pendingFriendCreatures);
                LBS.LoadData(oeEncountersAllTimeLine, out state.oeEncounters);
                string str = creatureCommunitiesStringAllTimeLine[MenuHooks.CurrentName.value];
                // An empty stored string becomes null on the live field, which is also how a time
                // line with no saved communities is represented.
                state.creatureCommunitiesString = string.IsNullOrEmpty(str) ? null : str;
            }

            /// <summary>
            /// The reverse of LoadedCurrentStateFromDic: each live SaveState field is handed to
            /// LBS.CopyData with its dictionary, including the community string.
            /// </summary>
            private void UpdateStateToDic()
            {
                if (!saveRef.TryGetTarget(out var state)) return;
                LBS.CopyData(pendingObjectsAllTimeLine, state.pendingObjects);
                LBS.CopyData(respawnCreaturesAllTimeLine, state.respawnCreatures);
                LBS.CopyData(waitRespawnCreaturesAllTimeLine, state.waitRespawnCreatures);
                LBS.CopyData(pendingFriendCreaturesAllTimeLine, state.pendingFriendCreatures);
                LBS.CopyData(oeEncountersAllTimeLine, state.oeEncounters);
                LBS.CopyData(creatureCommunitiesStringAllTimeLine, state.creatureCommunitiesString);
            }
        }

        /// <summary>
        /// Keeps each RegionState's per-time-line fields for one region and is stored as JSON. With
        /// OptIn only the [JsonProperty] dictionaries are serialized, so regionRef and needRefresh
        /// are never saved or restored.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        internal class RegionStateEx
        {
            private WeakReference<RegionState> regionRef;
            /// <summary>
            /// Tag prefix that marks this class's entry among the region's unrecognizedSaveStrings.
            /// </summary>
            private const string FEATUREKEY = "IHATETHISFEATURE";
            [JsonProperty]
            public Dictionary<string, List<string>> saveObjectsAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, List<string>> savedPopulationAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, List<string>> savedSticksAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, Dictionary<string, int>> swarmRoomCountersAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, Dictionary<string, int>> lineageCountersAllTimeLine = new();
            [JsonProperty]
            public Dictionary<string, List<string>> roomVisitAllTimeLine = new();
            /// <summary>
            /// This is set when the current time line has no population stored for this region.
            /// WorldLoader_GeneratePopulation reads and clears it to force a fresh population once.
            /// </summary>
            public bool needRefresh = false;
            /// <summary>
            /// A deserialized instance has no regionRef, so Init must follow FromSaveStrings before
            /// any other call. The tagged strings are removed between the two steps so the region
            /// never saves two copies.
            /// </summary>
            public static RegionStateEx CreateNewStateEx(RegionState regionState)
            {
                var state = FromSaveStrings(regionState);
                regionState.unrecognizedSaveStrings.RemoveAll(i => i.StartsWith(FEATUREKEY));
                state.Init(regionState);
                return state;
            }
            //保存状态
            public string SaveToString()
            {
                if (!regionRef.TryGetTarget(out var region)) return "";

                UpdateStateToDic();
                
                string str = JsonConvert.SerializeObject(this);
                Plugin.Log($"RegionStateEx : Save Custom Region Data at {region.regionName}:{MenuHooks.CurrentName}");
                if (Plugin.DevEnabled)
                {
                    StreamWriter sw = File.CreateText("Debug/cosmos/RegionStateEx_"+region.regionName+".json");
                    sw.Write(str);
                    sw.Close();
                }
                return
                        FEATUREKEY + "<rgB>" +
                        str +
                        "<rgA>";
            }
            //init
            public void Init(RegionState regionState)
            {
                regionRef = new(regionState);
                //init
                //如果全部数据里面没有这个时间线，重生
                if (!savedPopulationAllTimeLine.ContainsKey(MenuHooks.CurrentName.value))
                    needRefresh = true;
                LBS.AddDefault(saveObjectsAllTimeLine);
                LBS.AddDefault(savedPopulationAllTimeLine);
                LBS.AddDefault(savedSticksAllTimeLine);
                LBS.AddDefault(swarmRoomCountersAllTimeLine);
                LBS.AddDefault(lineageCountersAllTimeLine);
                LBS.AddDefault(roomVisitAllTimeLine);
                LoadedCurrentStateFromDic();
            }
            //load
            private void LoadedCurrentStateFromDic()
            {
                Plugin.Log("RegionStateEx : Loaded State");
                if (!regionRef.TryGetTarget(out var region)) return;

                LBS.LoadData(saveObjectsAllTimeLine,out region.savedObjects);
                LBS.LoadData(savedPopulationAllTimeLine, out region.savedPopulation);
                LBS.LoadData(savedSticksAllTimeLine, out region.savedSticks);
                LBS.LoadData(swarmRoomCountersAllTimeLine, out region.swarmRoomCounters);
                LBS.LoadData(lineageCountersAllTimeLine, out region.lineageCounters);
                LBS.LoadData(roomVisitAllTimeLine, out region.roomsVisited);
            }

            /// <summary>
            /// Public because the AdaptRegionStateToWorld hook calls it after the game adapts the
            /// region, and SaveToString calls it before writing.
            /// </summary>
            public void UpdateStateToDic()
            {
                if (!regionRef.TryGetTarget(out var region)) return;
                LBS.CopyData(saveObjectsAllTimeLine, region.savedObjects);
                LBS.CopyData(savedPopulationAllTimeLine, region.savedPopulation);
                LBS.CopyData(savedSticksAllTimeLine, region.savedSticks);
                LBS.CopyData(swarmRoomCountersAllTimeLine, region.swarmRoomCounters);
                LBS.CopyData(lineageCountersAllTimeLine, region.lineageCounters);
                LBS.CopyData(roomVisitAllTimeLine, region.roomsVisited);
            }
            /// <summary>
            /// Uses the first tagged entry that contains &lt;rgB&gt; and parses the text after it.
            /// If parsing throws, the exception is logged and an empty instance is returned. If no
            /// entry qualifies, an empty instance is returned as well, so every time line then
            /// starts without stored region data.
            /// </summary>
            internal static RegionStateEx FromSaveStrings(RegionState region)
            {
                foreach (var item in region.unrecognizedSaveStrings.Where(i => i.StartsWith(FEATUREKEY)))
                {
                    var arr = Regex.Split(item, "<rgB>");
                    if (arr.Length >= 2)
                    {
                        try
                        {
                            Plugin.Log("RegionStateEx : Loaded Custom Region Data at " + region.regionName);

                            return JsonConvert.DeserializeObject<RegionStateEx>(arr[1]);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                            return new();
                        }
                    }
                }
                return new();//失败情况下创建一个新的
            }
        }

        /// <summary>
        /// Does the same for MiscWorldSaveData using LBS text fields joined by &lt;mwP&gt;, not
        /// JSON. It keeps per-time-line oracle conversation and throw counts, and the SL oracle
        /// state as a string.
        /// </summary>
        internal class MiscWorldSaveDataEx
        {
            private WeakReference<MiscWorldSaveData> dataRef;
            private const string FEATUREKEY = "COSMOSMISC";
            public Dictionary<string, int> SSConvAllTimeLine = new();
            public Dictionary<string, int> SSThrowAllTimeLine = new();
            public Dictionary<string, int> DMConvAllTimeLine = new();
            public Dictionary<string, int> DMThrowAllTimeLine = new();
            public Dictionary<string, string> SLStateAllTimeLine = new();

            public MiscWorldSaveDataEx(MiscWorldSaveData data)
            {
                dataRef = new(data);
            }
            //加载数据
            public void FromString(string str)
            {
                if (!dataRef.TryGetTarget(out var data)) return;
                var isFind = false;
                foreach (var unrecognizedSaveString in data.unrecognizedSaveStrings)
                {
                    if (unrecognizedSaveString.StartsWith(FEATUREKEY))
                    {
                        var ds = Regex.Split(unrecognizedSaveString, "<mwP>");
                        if (ds.Length >= 6)
                        {
                            isFind = true;
                            Plugin.Log("MiscEx : Load data");
                            LBS.LoadFromString(out SSConvAllTimeLine, ds[1]);
                            LBS.LoadFromString(out SSThrowAllTimeLine, ds[2]);
                            LBS.LoadFromString(out DMConvAllTimeLine, ds[3]);
                            LBS.LoadFromString(out DMThrowAllTimeLine, ds[4]);
                            LBS.LoadFromString(out SLStateAllTimeLine, ds[5]);
                            break;
                        }
                    }
                }
                // Every tagged entry is dropped even when none was complete, so ToString's
                // appended text stays the only copy.
                data.unrecognizedSaveStrings.RemoveAll(i => i.StartsWith(FEATUREKEY));
                if (!isFind)
                    Plugin.Log("MiscEx : Can't found misc dataEx");
                LBS.AddDefault(SSConvAllTimeLine);
                LBS.AddDefault(SSThrowAllTimeLine);
                LBS.AddDefault(DMConvAllTimeLine);
                LBS.AddDefault(DMThrowAllTimeLine);
                LBS.AddDefault(SLStateAllTimeLine);
                // Only the SS counters and the SL state are pushed to the live object here. The DM
                // dictionaries are read, defaulted and written back unchanged.
                LBS.LoadData(SSConvAllTimeLine, out data.SSaiConversationsHad);
                LBS.LoadData(SSThrowAllTimeLine, out data.SSaiThrowOuts);
                // An empty stored SL state means this time line has never saved one, so the oracle
                // state is reset for it. The reset hook swaps in the current time line. A stored
                // one is loaded.
                LBS.LoadData(SLStateAllTimeLine, out var s);
                if (s == string.Empty)
                    data.SLOracleState.ForceResetState(data.saveStateNumber);
                else
                    data.SLOracleState.FromString(s);
            }
            //储存数据
            public override string ToString()
            {
                Plugin.Log("MiscEx : Up to date & Save misc dataEx");
                if (!dataRef.TryGetTarget(out var data)) return string.Empty;

                LBS.CopyData(SSConvAllTimeLine, data.SSaiConversationsHad);
                LBS.CopyData(SSThrowAllTimeLine, data.SSaiThrowOuts);
                LBS.CopyData(SLStateAllTimeLine, data.SLOracleState.ToString());
                StringBuilder sb = new();
                sb.Append(FEATUREKEY + "<mwP>" + LBS.SaveToString(SSConvAllTimeLine) + "<mwP>");
                sb.Append(LBS.SaveToString(SSThrowAllTimeLine) + "<mwP>");
                sb.Append(LBS.SaveToString(DMConvAllTimeLine) + "<mwP>");
                sb.Append(LBS.SaveToString(DMThrowAllTimeLine) + "<mwP>");
                sb.Append(LBS.SaveToString(SLStateAllTimeLine) + "<mwA>");
                if (Plugin.DevEnabled)
                {
                    StreamWriter sw = File.CreateText("Debug/cosmos/MiscStateEx.txt");
                    sw.Write(sb.ToString());
                    sw.Close();
                }

                return sb.ToString();
            }
        }
        #endregion

        #region Hooks

        //储存太空鞑靼人数据
        private static ConditionalWeakTable<RegionState, RegionStateEx> regionStateTable = new();
        //储存太空鞑靼人数据
        private static ConditionalWeakTable<SaveState, SaveStateEx> saveStateTable = new();
        //储存太空鞑靼人数据
        private static ConditionalWeakTable<MiscWorldSaveData, MiscWorldSaveDataEx> miscTable = new();


        #region EX
        /// <summary>
        /// A MonoMod detour on the property getter, which receives the original getter as a
        /// delegate. In a Cosmospectre story game it reports the current time line, so code that
        /// asks the overworld for the character gets that name.
        /// </summary>
        public static SlugcatStats.Name OverWorld_PlayerCharacterNumber_get(Func<OverWorld, SlugcatStats.Name> orig, OverWorld self)
        {
            if (self.game.StoryCharacter == Plugin.TheCosmospectre)
                return MenuHooks.CurrentName;
            return orig(self);
        }
        /// <summary>
        /// Swaps the slot's own name for the current time line before the original reset runs. A
        /// reset requested with any other name passes through unchanged.
        /// </summary>
        private static void SLOrcacleState_ForceResetState(On.SLOrcacleState.orig_ForceResetState orig, SLOrcacleState self, SlugcatStats.Name saveStateNumber)
        {
            if (saveStateNumber == Plugin.TheCosmospectre)
                saveStateNumber = MenuHooks.CurrentName;
            orig(self, saveStateNumber);
        }

        /// <summary>
        /// Sets halfTimeShown before the original draw when the HUD owner is a Cosmospectre player
        /// and either the time line is Saint or the player's room uses the AerieBlizzard danger
        /// type.
        /// </summary>
        private static void RainMeter_Draw(On.HUD.RainMeter.orig_Draw orig, HUD.RainMeter self, float timeStacker)
        {
            Player p = self.hud.owner as Player;
            if (p != null && p.slugcatStats.name == Plugin.TheCosmospectre && 
                (MenuHooks.CurrentName == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Saint 
                || (p.room != null && p.room.roomSettings.DangerType == RoomRain.DangerType.AerieBlizzard)))
            {
                self.halfTimeShown = true;
            }
            orig(self, timeStacker);
        }

        /// <summary>
        /// Room settings for Cosmospectre load as the current time line's character, so room files
        /// specific to that character are chosen.
        /// </summary>
        private static void RoomSettings_ctor(On.RoomSettings.orig_ctor orig, RoomSettings self, string name, Region region, bool template, bool firstTemplate, SlugcatStats.Name playerChar)
        {
            if (playerChar == Plugin.TheCosmospectre)
                playerChar = MenuHooks.CurrentName;
            orig(self, name, region, template, firstTemplate, playerChar);
        }

        /// <summary>
        /// 菜单的显示时间线
        /// </summary>
        private static Menu.SlugcatSelectMenu.SaveGameData SlugcatSelectMenu_MineForSaveData(On.Menu.SlugcatSelectMenu.orig_MineForSaveData orig, ProcessManager manager, SlugcatStats.Name slugcat)
        {
            var res = orig(manager, slugcat);
            //如果显示菜单为太空鞑靼人

            if (slugcat == Plugin.TheCosmospectre)
            {
                //挖掘时间线
                if (manager.rainWorld.progression.currentSaveState?.saveStateNumber != Plugin.TheCosmospectre)
                {
                    string[] progLinesFromMemory = manager.rainWorld.progression.GetProgLinesFromMemory();
                    for (int i = 0; i < progLinesFromMemory.Length; i++)
                    {
                        string[] array = Regex.Split(progLinesFromMemory[i], "<progDivB>");
                        // A progression line counts only if it splits into exactly two parts on
                        // <progDivB>, is a SAVE STATE line and belongs to this slugcat.
                        if (array.Length == 2 && array[0] == "SAVE STATE" 
                            && BackwardsCompatibilityRemix.ParseSaveNumber(array[1]) == slugcat)
                        {
                            // The search key starts with ">" because SaveStateEx writes
                            // "<svP>LASTTIME<svP>name<svA>". The mined value is the text between
                            // the next <svP> and <svA>, that is, the name.
                            List<SaveStateMiner.Result> list = SaveStateMiner.Mine(manager.rainWorld, array[1],
                                //设定为菜单显示数据的时间线储存在上次时间储存的位置
                                new List<SaveStateMiner.Target>
                                {
                                        new SaveStateMiner.Target(">LASTTIME", "<svP>", "<svA>", 35)
                                });
                            // With no LASTTIME found, only CurrentName is reset and
                            // LastCurrentName is left as it was.
                            if (list.Count == 0)
                            {
                                Plugin.Log("No last time line,use default");
                                //设定宇宙鞑靼人存档
                                MenuHooks.CurrentName = Plugin.TheCosmospectre;
                            }
                            else
                            {

                                Plugin.Log("Find last time line: " + list[0].data);
                                // A mined name that is not a registered SlugcatStats.Name falls
                                // back to Cosmospectre rather than creating an unknown name.
                                if (SlugcatStats.Name.values.entries.Contains(list[0].data))
                                {
                                    //设定对应菜单数据文本 
                                    //本身挖存档数据显示菜单
                                    var actually = new SlugcatStats.Name(list[0].data);
                                    MenuHooks.CurrentName = actually;
                                    MenuHooks.LastCurrentName = actually;
                                }
                                else
                                {
                                    var actually = Plugin.TheCosmospectre;
                                    MenuHooks.CurrentName = actually;
                                    MenuHooks.LastCurrentName = actually;
                                }
                            }
                        }
                    }
                }


            }
            return res;
        }

        /// <summary>
        /// Default community alignments follow the current time line's character, but only when a
        /// time line is set. Otherwise the original receives the slot's own name.
        /// </summary>
        private static void CreatureCommunities_LoadDefaultCommunityAlignments(On.CreatureCommunities.orig_LoadDefaultCommunityAlignments orig, CreatureCommunities self, SlugcatStats.Name saveStateNumber)
        {
            if (saveStateNumber == Plugin.TheCosmospectre && MenuHooks.CurrentName != null)
                saveStateNumber = MenuHooks.CurrentName;
            orig(self, saveStateNumber);
        }
        #endregion
        /// <summary>
        /// When the region's companion has needRefresh set, the population is regenerated once as
        /// if fresh. This applies only in story mode after altEnding with a RegionState present, so
        /// in any other case the flag stays set.
        /// </summary>
        private static void WorldLoader_GeneratePopulation(On.WorldLoader.orig_GeneratePopulation orig, WorldLoader self, bool fresh)
        {
            //if in story mode
            if (self.world.game.session is StoryGameSession session &&
                session.saveState.deathPersistentSaveData.altEnding
                //and exist region state
                && session.saveState.regionStates[self.world.region.regionNumber] is RegionState state
                //and get data
                && regionStateTable.TryGetValue(state, out var ex)
                //and need refresh
                && ex.needRefresh
                )
            {
                fresh = true;
                // Cleared here so later loads of the same region during the session use the stored
                // population again.
                ex.needRefresh = false;
                Plugin.Log($"RegionStateEx : {MenuHooks.CurrentName}:{self.world.region.name}:{self.world.region.regionNumber} need refresh!");
            }
            orig(self, fresh);
        }


        /// <summary>
        /// Attaches a companion only for Cosmospectre misc data and only once per object.
        /// </summary>
        private static void MiscWorldSaveData_ctor(On.MiscWorldSaveData.orig_ctor orig, MiscWorldSaveData self, SlugcatStats.Name saveStateNumber)
        {
            orig(self, saveStateNumber);
            if (saveStateNumber == Plugin.TheCosmospectre 
                && !miscTable.TryGetValue(self, out _))
                    miscTable.Add(self, new(self));
        }


        /// <summary>
        /// The companion's text is appended after the original output, so its tagged entry follows
        /// the game's own fields.
        /// </summary>
        private static string MiscWorldSaveData_ToString(On.MiscWorldSaveData.orig_ToString orig, MiscWorldSaveData self)
        {
            string res = orig(self);
            if (miscTable.TryGetValue(self, out var ex))
                res += ex.ToString();
            return res;
        }

        /// <summary>
        /// Swaps saveStateNumber to the current time line for the original parse and the companion
        /// load. The companion's ForceResetState call then resets the oracle for that time line.
        /// The number is switched back to Cosmospectre afterwards, so saving still targets the
        /// right slot. Example: CurrentName is Saint, so both loads see Saint and the object ends
        /// up as Cosmospectre again.
        /// </summary>
        private static void MiscWorldSaveData_FromString(On.MiscWorldSaveData.orig_FromString orig, MiscWorldSaveData self, string s)
        {
            bool alternative = false;
            // The assignment inside the condition records whether the swap happened, so only
            // swapped objects are restored.
            if (alternative = self.saveStateNumber == Plugin.TheCosmospectre)
                self.saveStateNumber = MenuHooks.CurrentName;
            orig(self, s);
            if (miscTable.TryGetValue(self, out var ex))
                ex.FromString(s);
            if (alternative) self.saveStateNumber = Plugin.TheCosmospectre;
        }

        /// <summary>
        /// Attaches only when a time line is already set. SaveStateEx indexes its dictionaries by
        /// MenuHooks.CurrentName.value and needs it non-null.
        /// </summary>
        private static void SaveState_ctor(On.SaveState.orig_ctor orig, SaveState self, SlugcatStats.Name saveStateNumber, PlayerProgression progression)
        {
            orig(self, saveStateNumber, progression);
            //方便方法的调用，挂载数据类
            if (MenuHooks.CurrentName != null && self.saveStateNumber == Plugin.TheCosmospectre 
                && !saveStateTable.TryGetValue(self, out _))
                saveStateTable.Add(self, new(self));
        }

        /// <summary>
        /// Runs after the original, reading unrecognizedSaveStrings as the original load left them.
        /// </summary>
        private static void SaveState_LoadGame(On.SaveState.orig_LoadGame orig, SaveState self, string str, RainWorldGame game)
        {
            orig(self, str, game);
            //加载太空鞑靼人存档数据
            if (saveStateTable.TryGetValue(self, out var ex))
                ex.LoadGame();
        }

        /// <summary>
        /// Appends the companion's tagged text to the original save string.
        /// </summary>
        private static string SaveState_SaveToString(On.SaveState.orig_SaveToString orig, SaveState self)
        {
            string str = orig(self);
            //添加太空鞑靼人存档数据
            if (saveStateTable.TryGetValue(self, out var ex))
                str += ex.SaveToString();
            return str;
        }
        /// <summary>
        /// A region gets a companion only when its SaveState has one, so non-Cosmospectre saves and
        /// saves made with no time line set are left untouched.
        /// </summary>
        private static void RegionState_ctor(On.RegionState.orig_ctor orig, RegionState self, SaveState saveState, World world)
        {
            orig(self, saveState, world);
            //如果现有的存档状态出现了，及时的更新存档数据
            if (!regionStateTable.TryGetValue(self, out _) && saveStateTable.TryGetValue(saveState, out var _))
                regionStateTable.Add(self, RegionStateEx.CreateNewStateEx(self));
        }
        /// <summary>
        /// The original adapts first, and the adapted live fields are then copied into the current
        /// time line's entries.
        /// </summary>
        private static void RegionState_AdaptRegionStateToWorld(On.RegionState.orig_AdaptRegionStateToWorld orig, RegionState self, int playerShelter, int activeGate)
        {
            orig(self, playerShelter, activeGate);

            if (regionStateTable.TryGetValue(self, out var ex))
            {
                ex.UpdateStateToDic();
            }
            
        }
        /// <summary>
        /// Appends the JSON entry after the original region text. The log line appears only when
        /// Plugin.DevEnabled is set.
        /// </summary>
        private static string RegionState_SaveToString(On.RegionState.orig_SaveToString orig, RegionState self)
        {
            string str = orig(self);
            if (regionStateTable.TryGetValue(self, out var ex))
            {

                if (Plugin.DevEnabled)
                    Plugin.Log($"RegionData:{MenuHooks.CurrentName}:{self.regionName} try save");
                str += ex.SaveToString();
            }
            return str;
        }
        #endregion

    }
}
