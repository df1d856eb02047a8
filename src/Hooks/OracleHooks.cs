/*
 * Routes oracle actions and conversations to custom handlers for this slugcat's story.
 * Registration methods fill static tables: actions map to sub-behavior IDs and factories, actions
 * map to conversation IDs, and names map to condition and text-replacement delegates. The hooks
 * installed by OnModsInit check these tables when an oracle picks a new action, sees the player,
 * starts a Moon conversation, or builds its conversation events. Conversation text comes from
 * per-language files, which are parsed line by line into text and wait events, with IF/ELSE/END
 * blocks and {name} placeholders. Entries must be registered before the hooked methods run, and
 * nothing in this class removes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using SlugBase.SaveData;
using Random = UnityEngine.Random;
using TheCosmospectre.Effects;

namespace TheCosmospectre.Hooks;

internal static class OracleHooks
{
    /// <summary>
    /// Kept so the SeePlayer hook can ask each register whose region and slugcat match the current
    /// room and story.
    /// </summary>
    private static readonly List<OracleSubBehaviorRegister> registers = [];

    /// <summary>
    /// The first register to bind an action keeps it; later duplicates are only logged and skipped.
    /// The factory Add comes after the action bindings, so a duplicate Id throws once those actions
    /// already point at it.
    /// </summary>
    public static void Register(OracleSubBehaviorRegister register)
    {
        var enumerator = register.BindAction();

        while (enumerator.MoveNext())
        {
            // BindAction must yield only SSOracleBehavior.Action values; any other item makes this
            // cast throw.
            var action = (SSOracleBehavior.Action)enumerator.Current;

            if (RegistAction.ContainsKey(action))
            {
                Plugin.LogError($"Already has this action at Bind SubBehavior: {action}, {register.Id}");
                continue;
            }

            RegistAction.Add(action, register.Id);
        }

        RegistBehavior.Add(register.Id, register.CreateBehavior);

        register.Register();

        registers.Add(register);
    }

    /// <summary>
    /// Also marks the conversation for auto-loading, so the AddEvents hooks append its file when
    /// that conversation is built.
    /// </summary>
    public static void RegisterConversation(SSOracleBehavior.Action action, Conversation.ID conv)
    {
        if (RegistConv.ContainsKey(action))
        {
            Plugin.LogError($"Already has this action at Bind Conversation: {action}");
            return;
        }
        AddToAutoLoadConversation(conv);
        RegistConv.Add(action, conv);
    }

    public static void AddToAutoLoadConversation(Conversation.ID conv)
    {
        if (!AutoConv.Contains(conv)) AutoConv.Add(conv);
    }

    public static void RegisterCondition(string name, Func<Conversation, bool> func)
    {
        if (RegistCondition.ContainsKey(name))
        {
            Plugin.LogError($"Already has this condition: {name}");
            return;
        }
        RegistCondition.Add(name, func);
    }

    public static void RegisterReplace(string name, Func<Conversation, string> func)
    {
        // Wraps the name in braces so the key equals the token ReplaceText cuts out, e.g. "count"
        // is stored as "{count}".
        name = $"{{{name}}}";
        if (RegistReplace.ContainsKey(name))
        {
            Plugin.LogError($"Already has this replacement: {name}");
            return;
        }
        RegistReplace.Add(name, func);
    }

    public static bool TryGetGame(this RainWorld rainWorld, out RainWorldGame game)
    {
        game = rainWorld.processManager.currentMainLoop as RainWorldGame;
        return game is not null;
    }

    /// <summary>
    /// A missing key yields a fresh instance that is not stored; callers must Set it back to
    /// persist changes, as the Moon hook does.
    /// </summary>
    public static T ForceGet<T>(this SlugBase.SaveData.SlugBaseSaveData data, string key) where T : class, new()
    {
        if (!data.TryGet<T>(key, out var result)) return new();
        return result;
    }

    /// <summary>
    /// Starts a conversation under the placeholder ID, then fills it from the file named by the
    /// bound conversation ID's value. Unbound actions return false and start nothing.
    /// </summary>
    public static bool TryLoadConversation(this SSOracleBehavior.ConversationBehavior behavior, SSOracleBehavior.Action id)
    {
        if (RegistConv.ContainsKey(id))
        {
            behavior.owner.InitateConversation(OracleEnums.CosmosPlaceHolder, behavior);
            behavior.owner.conversation.LoadTextFromCustomFile(RegistConv[id].value);
            return true;
        }
        return false;
    }

    public static void OnModsInit()
    {
        On.SSOracleBehavior.SeePlayer += SSOracleBehavior_SeePlayer;
        On.SSOracleBehavior.NewAction += SSOracleBehavior_NewAction;
        On.SSOracleBehavior.PebblesConversation.AddEvents += PebblesConversation_AddEvents;

        CustomOnModsInit();
    }

    private static void PebblesConversation_AddEvents(On.SSOracleBehavior.PebblesConversation.orig_AddEvents orig, SSOracleBehavior.PebblesConversation self)
    {
        // Vanilla events are added first, and the custom file's events are appended after them.
        orig.Invoke(self);
        if (AutoConv.Contains(self.id))
            self.LoadTextFromCustomFile(self.id.value);
    }

    /// <summary>
    /// Conversation IDs whose file, named by the ID's value, is appended by both AddEvents hooks.
    /// </summary>
    private static readonly HashSet<Conversation.ID> AutoConv = [];
    private static readonly Dictionary<SSOracleBehavior.Action, Conversation.ID> RegistConv = [];
    /// <summary>
    /// RegistAction and RegistBehavior are used together by the NewAction hook: action to
    /// sub-behavior ID, then ID to factory.
    /// </summary>
    private static readonly Dictionary<SSOracleBehavior.Action, SSOracleBehavior.SubBehavior.SubBehavID> RegistAction = [];
    private static readonly Dictionary<SSOracleBehavior.SubBehavior.SubBehavID, Func<SSOracleBehavior, SSOracleBehavior.SubBehavior>> RegistBehavior = [];
    private static readonly Dictionary<string, Func<Conversation, bool>> RegistCondition = [];
    private static readonly Dictionary<string, Func<Conversation, string>> RegistReplace = [];

    /// <summary>
    /// Puts the file's events ahead of whatever the conversation still had queued, with a 20-tick
    /// wait between them. A conversation is created when the behavior has none.
    /// </summary>
    public static void InterruptWithCustomFile(this SSOracleBehavior behavior, string fileName, char? randomStartPos = null, int index = -1)
    {
        behavior.conversation ??= new(behavior, behavior.currSubBehavior as SSOracleBehavior.ConversationBehavior, OracleEnums.CosmosPlaceHolder, behavior.dialogBox);

        var conv = behavior.conversation;
        conv.Interrupt("...", 10);

        var events = conv.events;

        if (interruptDatas.TryGetValue(conv, out var text))
        {
            // The last text of an earlier interrupt is remembered per conversation. Every queued
            // event before it is dropped, but that event itself is kept, and then the record is
            // forgotten.
            var removeEvent = events.Find(i => i is Conversation.TextEvent t && t.text == text);
            if (removeEvent is not null)
                events.RemoveRange(0, events.IndexOf(removeEvent));
            interruptDatas.Remove(conv);
        }

        // The loader appends into this empty list. The old queue, held in events, is appended
        // after the wait below.
        conv.events = [];
        conv.LoadTextFromCustomFile(fileName, randomStartPos, index);
        // Only files that produced a text event get a record. Any earlier record was removed
        // above, so Add never meets an existing key.
        if (conv.events.Any(i => i is Conversation.TextEvent))
            interruptDatas.Add(conv, (conv.events.Last(i => i is Conversation.TextEvent) as Conversation.TextEvent).text);

        conv.events.Add(new Conversation.WaitEvent(conv, 20));
        conv.events.AddRange(events);
    }

    public static void LoadTextFromCustomFile(this Conversation conversation, string fileName, char? randomStartPos = null, int index = -1)
    {
        // A zero-based index becomes one-based to match the group counter below, e.g. index 2
        // becomes 3 and selects the third marked group. Negative values stay as they are.
        index = index >= 0 ? index + 1 : index;
        Plugin.Log($"Load custom text: {fileName}, randomStart: {randomStartPos.HasValue && index == -1}{(index != -1 ? $", index: {index}" : "")}");
        // A null name is logged and adds no events.
        if (fileName is null) return;

        // The folder is the slugcat name with "The" removed. If the current language has no file,
        // the English one is used.
        var filePath = $"text/oracle/{Plugin.TheCosmospectre.value.Replace("The", "")}/text_{LocalizationTranslator.LangShort(conversation.interfaceOwner.rainWorld.inGameTranslator.currentLanguage)}/{fileName}.txt";
        if (!File.Exists(AssetManager.ResolveFilePath(filePath)))
            filePath = $"text/oracle/{Plugin.TheCosmospectre.value.Replace("The", "")}/text_{LocalizationTranslator.LangShort(InGameTranslator.LanguageID.English)}/{fileName}.txt";
        if (!File.Exists(AssetManager.ResolveFilePath(filePath)))
        {
            // If neither file exists, the missing path is shown in game as a text event instead of
            // failing.
            conversation.events.Add(new Conversation.TextEvent(conversation, 0, "Can't find conversation file At " + filePath, 200));
            return;
        }

        // Blank and whitespace-only lines are ignored in both modes.
        var lines = File.ReadAllLines(AssetManager.ResolveFilePath(filePath)).Where(i => !string.IsNullOrWhiteSpace(i));
        var igt = conversation.interfaceOwner.rainWorld.inGameTranslator;

        // cond gates the lines, and hadMet records whether any branch of the current block was
        // true. For example, with IF|a false, ELSE|b true and a bare ELSE, only the ELSE|b lines
        // load. An IF inside a block overwrites the outer state and is only logged.
        if (randomStartPos is null)
        {
            var cond = true;
            var hadMet = true;
            var hadCondition = false;
            foreach (var line in lines)
            {
                var split = line.Split('|');
                if (split[0] == "IF")
                {
                    if (hadCondition) Plugin.Log("!!!!USE CONDITION WITHIN CONDITION!!!");
                    LoadCondition(split, out cond, conversation);
                    hadMet = cond;
                    hadCondition = true;
                    continue;
                }
                if (split[0] == "ELSE")
                {
                    if (!hadCondition) Plugin.Log("!!!!USE ELSE WITHOUT CONDITION!!!");
                    if (hadMet) cond = false;
                    else if (split.Length > 1) LoadCondition(split, out cond, conversation);
                    else cond = true;
                    hadMet |= cond;
                    continue;
                }
                if (split[0] == "END")
                {
                    (hadMet, cond) = (false, true);
                    hadCondition = false;
                    continue;
                }
                if (!cond) continue;
                LoadSingleLine(conversation, split, igt);
            }
        }
        else
        {
            // Lines that start with the marker open groups, and one group is chosen uniformly from
            // 1 to count unless a positive index forces it. If no line carries the marker, c stays
            // 0 and nothing loads.
            var count = lines.Count(i => i[0] == randomStartPos);
            var rand = Random.Range(0, count) + 1;
            if (index > 0) rand = index;
            var c = 0;
            foreach (var line in lines)
            {
                if (line[0] == randomStartPos)
                    c++;
                // After its marker line, every unmarked line also loads until the next marker line
                // raises c past rand.
                if (c == rand)
                {
                    var split = line.Split('|');
                    // The marker is stripped only from the group's opening line. Two-field lines
                    // such as WAIT|n are left as they are.
                    if (split.Length != 2 && split[0][0] == randomStartPos.Value)
                        split[0] = split[0][1..];

                    LoadSingleLine(conversation, split, igt);
                }
            }
        }
    }

    /// <summary>
    /// Unknown names are logged and count as false.
    /// </summary>
    private static bool GetCondition(string conName, Conversation conv)
    {
        if (!RegistCondition.ContainsKey(conName))
        {
            Plugin.Log($"!!! UNKNOWN CONDITION NAME : {conName} !!!");
            return false;
        }
        return RegistCondition[conName](conv);
    }

    /// <summary>
    /// "text|a|b" passes both numbers to the TextEvent, and "WAIT|n" makes a wait of n. Any other
    /// shape uses only the first field with zeros. Text goes through placeholder replacement and
    /// then translation, and numbers that don't parse make int.Parse throw.
    /// </summary>
    private static void LoadSingleLine(Conversation conversation, string[] split, InGameTranslator igt)
    {
        if (split.Length == 3)
            conversation.events.Add(new Conversation.TextEvent(conversation, int.Parse(split[1]), igt.Translate(conversation.ReplaceText(split[0])), int.Parse(split[2])));

        else if (split.Length == 2 && split[0] == "WAIT")
            conversation.events.Add(new Conversation.WaitEvent(conversation, int.Parse(split[1])));

        else
            conversation.events.Add(new Conversation.TextEvent(conversation, 0, igt.Translate(conversation.ReplaceText(split[0])), 0));
    }

    private static void LoadCondition(string[] split, out bool currentCondition, Conversation conv)
    {
        // With more than two fields, the second field is the operator. "&" ANDs the remaining
        // names starting from true, and anything else ORs them starting from false. For example,
        // IF|&|a|b with a true and b false gives true.
        if (split.Length > 2)
        {
            Func<bool, bool, bool> func;
            if (split[1] == "&")
            {
                func = (a, b) => a & b;
                currentCondition = true;
            }
            else
            {
                func = (a, b) => a | b;
                currentCondition = false;
            }
            for (var i = 2; i < split.Length; i++)
                currentCondition = func(currentCondition, GetCondition(split[i], conv));
        }
        else
        {
            // "IF|name" or "ELSE|name" evaluates the single name.
            currentCondition = GetCondition(split[1], conv);
        }
    }

    /// <summary>
    /// Scans for {...} tokens. A known token is replaced everywhere in the text, and scanning
    /// resumes from the same position, so replaced text is scanned again. Unknown tokens are logged
    /// and skipped past. For example, "Left: {count}" with {count} giving "3" becomes "Left: 3".
    /// </summary>
    public static string ReplaceText(this Conversation conv, string orig)
    {
        var searchFrom = 0;
        while (true)
        {
            var start = orig.IndexOf('{', searchFrom);
            // When there is no '{', end is -1 too and the loop stops, even for an empty text.
            var end = start == -1 ? -1 : orig.IndexOf('}', start);
            if (end == -1 || start == -1) break;
            var des = orig[start..(end + 1)];
            if (RegistReplace.ContainsKey(des))
            {
                var re = RegistReplace[des](conv);
                orig = orig.Replace(des, re);
            }
            else
            {
                Plugin.LogError("Can't find replacement " + des);
                searchFrom = end + 1;
            }
        }
        return orig;
    }

    /// <summary>
    /// For a registered action this sets the counter and action as the original would, then
    /// activates the bound sub-behavior. Unregistered actions go to the original method.
    /// </summary>
    private static void SSOracleBehavior_NewAction(On.SSOracleBehavior.orig_NewAction orig, SSOracleBehavior self, SSOracleBehavior.Action nextAction)
    {
        if (RegistAction.ContainsKey(nextAction))
        {
            var subBehav = RegistAction[nextAction];
            Plugin.Log($"Use Behavior: {subBehav}");
            self.inActionCounter = 0;
            self.action = nextAction;
            // The sub-behavior is already current, so it is only reactivated, with no switch.
            if (self.currSubBehavior.ID == subBehav)
            {
                self.currSubBehavior.Activate(self.action, nextAction);
                return;
            }

            SSOracleBehavior.SubBehavior subBehavior = null;
            foreach (var behav in self.allSubBehaviors)
            {
                if (behav.ID == subBehav)
                {
                    subBehavior = behav;
                    break;
                }
            }

            // A factory runs once per oracle behavior. Its result is cached in allSubBehaviors and
            // reused on later switches.
            if (subBehavior is null)
            {
                subBehavior = RegistBehavior[subBehav](self);
                self.allSubBehaviors.Add(subBehavior);
            }

            // The new sub-behavior is activated before the old one is deactivated and replaced.
            subBehavior.Activate(self.action, nextAction);
            self.currSubBehavior.Deactivate();
            self.currSubBehavior = subBehavior;
        }
        else
        {
            orig(self, nextAction);
        }
    }

    private static void SSOracleBehavior_SeePlayer(On.SSOracleBehavior.orig_SeePlayer orig, SSOracleBehavior self)
    {
        var hasPlayer = false;
        foreach (var ply in self.oracle.room.game.Players)
        {
            if (ply.realizedCreature is Player)
                hasPlayer = true;
        }

        if (hasPlayer)
        {
            // Registers are matched by world name, which is "SS" unless overridden, and by story
            // slugcat.
            var matching = registers.Where(reg => reg.RegionName == self.oracle.room.world.name && reg.Slugcat == self.oracle.room.game.StoryCharacter);

            // Any stops at the first register that returns true, which also skips vanilla; later
            // registers are not asked.
            if (matching.Any(reg => reg.SeePlayer(self)))
                return;
        }
        orig(self);
    }

    public static void CustomOnModsInit()
    {
        On.SLOracleBehaviorHasMark.MoonConversation.AddEvents += MoonConversation_AddEvents;
        IL.SSOracleBehavior.Update += SSOracleBehavior_Update;
        On.SLOracleBehaviorHasMark.InitateConversation += SLOracleBehaviorHasMark_InitateConversation;
        // These Moon conversations get their file appended by MoonConversation_AddEvents.
        foreach (var conv in new[] { OracleEnums.SLCosmosTalk, OracleEnums.SLCosmosNormalTalk, OracleEnums.SLCosmosAllCollect, OracleEnums.SLCosmosAllCollectMax })
            AddToAutoLoadConversation(conv);

        Plugin.Log("Oracle Hook Loaded");
    }

    private static void SLOracleBehaviorHasMark_InitateConversation(
        On.SLOracleBehaviorHasMark.orig_InitateConversation orig,
        SLOracleBehaviorHasMark self)
    {
        // For this slugcat, the first marked meeting uses SLCosmosTalk. Later meetings use
        // SLCosmosNormalTalk until the collection count equals MaxCollectCount. At full collection
        // with karma 9 the first time, SLCosmosAllCollectMax plays; otherwise SLCosmosAllCollect
        // plays once, and then vanilla resumes. For example, completing at karma 5 gives
        // AllCollect, and a later visit at karma 9 still gives AllCollectMax.
        if (self.oracle.room.game.StoryCharacter == Plugin.TheCosmospectre)
        {
            if (self.State.playerEncountersWithMark <= 0)
            {
                if (self.State.playerEncounters < 0) self.State.playerEncounters = 0;
                self.currentConversation = new(OracleEnums.SLCosmosTalk, self,
                    SLOracleBehaviorHasMark.MiscItemType.NA);
            }
            else
            {
                var data = self.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.GetSlugBaseData();
                var oracleData = data.ForceGet<OracleData>(Plugin.OracleName);
                var collectedData = self.oracle.room.game.GetStorySession.saveState.deathPersistentSaveData
                    .ForceGet<CollectData>(Plugin.CollectName);
                if (collectedData.data.Count == Plugin.MaxCollectCount)
                {
                    if (!oracleData.moonAllCollectWithMaxKarma &&
                        self.oracle.room.game.GetStorySession.saveState.deathPersistentSaveData.karma == 9)
                    {
                        oracleData.moonAllCollect = true;
                        oracleData.moonAllCollectWithMaxKarma = true;
                        self.currentConversation = new(OracleEnums.SLCosmosAllCollectMax, self,
                            SLOracleBehaviorHasMark.MiscItemType.NA);
                    }
                    else if (!oracleData.moonAllCollect)
                    {
                        oracleData.moonAllCollect = true;
                        self.currentConversation = new(OracleEnums.SLCosmosAllCollect, self,
                            SLOracleBehaviorHasMark.MiscItemType.NA);
                    }
                    else
                    {
                        orig(self);
                    }

                    // Saved only in this branch, since it is the only place the flags change.
                    data.Set(Plugin.OracleName, oracleData);
                }
                else
                    self.currentConversation = new(OracleEnums.SLCosmosNormalTalk, self,
                        SLOracleBehaviorHasMark.MiscItemType.NA);
            }
        }
        else
            orig(self);
    }

    /// <summary>
    /// Weak keys let an entry disappear together with its conversation.
    /// </summary>
    private static readonly ConditionalWeakTable<Conversation, string> interruptDatas = new();

    private static void SSOracleBehavior_Update(ILContext il)
    {
        // A failed match is logged and leaves Update unpatched instead of throwing out of the
        // hook.
        try
        {
            var c = new ILCursor(il);
            // Finds where vanilla checks the story character against Artificer and then loads
            // local 10. The delegate takes the bool on the stack plus the behavior. For this
            // character, it adds the warp effect and makes the result true; for others it keeps
            // the vanilla result.
            c.GotoNext(MoveType.After,
                i => i.MatchLdsfld<MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName>(nameof(MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer)),
                i => i.MatchCall(out var info) && info.Name.Contains("op_Inequality"),
                i => i.Match(OpCodes.Brfalse_S),
                i => i.MatchLdloc(10));

            // Pushes the behavior so the delegate receives it after the bool already on the stack.
            c.Emit(OpCodes.Ldarg_0);

            c.EmitDelegate((bool re, SSOracleBehavior self) =>
            {
                if (self.oracle.room.game.StoryCharacter == Plugin.TheCosmospectre)
                {
                    self.oracle.room.AddObject(new WarpCreateEffect(self.player, self.oracle.room, true));
                    return true;
                }
                return re;
            });
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    /// <summary>
    /// Vanilla events come first, and then auto-loaded files append theirs.
    /// </summary>
    private static void MoonConversation_AddEvents(On.SLOracleBehaviorHasMark.MoonConversation.orig_AddEvents orig, SLOracleBehaviorHasMark.MoonConversation self)
    {
        orig(self);
        if (AutoConv.Contains(self.id))
            self.LoadTextFromCustomFile(self.id.value);
    }
}

/// <summary>
/// Describes one custom SS-style sub-behavior: its ID, the actions it handles, its factory and an
/// optional SeePlayer override. SeePlayer returns false by default, so vanilla SeePlayer still
/// runs.
/// </summary>
public abstract class OracleSubBehaviorRegister
{
    public abstract SSOracleBehavior.SubBehavior.SubBehavID Id { get; }
    public virtual string RegionName => "SS";
    public abstract SlugcatStats.Name Slugcat { get; }

    /// <summary>
    /// Must yield SSOracleBehavior.Action values, which OracleHooks.Register casts and binds to Id.
    /// </summary>
    public abstract IEnumerator BindAction();

    public abstract SSOracleBehavior.SubBehavior CreateBehavior(SSOracleBehavior owner);

    public virtual void Register() { }

    public virtual bool SeePlayer(SSOracleBehavior self) => false;
}
