/*
 * Extension helpers for saved data and prompt text. TryGetSaveData finds the death-persistent save
 * of a creature's story game, and ForceGet reads a stored custom value or makes a fresh one.
 * LoadCustomMessage reads a prompt file for the current language and queues its lines as HUD
 * messages.
 */
using BepInEx.Logging;
using System;
using System.Linq;
using TheCosmospectre.Hooks;
using RWCustom;
using System.IO;
using Mono.Cecil.Cil;
using Mono.Cecil;
using SlugBase.SaveData;

namespace TheCosmospectre;

public static class SaveDataTool
{
    public static bool TryGetSaveData(this Creature creature, out DeathPersistentSaveData data)
    {
        data = null;
        if (creature == null) return false;
        if (creature.abstractCreature.world.game.session is StoryGameSession session)
        {
            data = session.saveState.deathPersistentSaveData;
            return true;
        }
        return false;
    }

    /// <summary>
    /// When nothing is stored, returns a new T without saving it. Callers that change it must store
    /// it back themselves, as the L dev key does.
    /// </summary>
    public static T ForceGet<T>(this DeathPersistentSaveData data, string name) where T : class, new()
    {
        if (!Nutils.hook.DeathSaveDataHook.TryGetCustomValue<T>(data, name, out var t))
            t = new();
        return t;
    }

    public static void LoadCustomMessage(this HUD.TextPrompt prompt, string fileName, Action endAction = null, bool darken = false, bool hiddenHud = false, char? splitChar = null, int index = -1)
    {
        if (fileName == null) return;
        // The path uses the slugcat value with "The" removed plus the language short code. If that
        // file is missing, the English folder is tried, and failing that an error message is
        // queued.
        string path = $"text/prompt/{Plugin.TheCosmospectre.value.Replace("The", "")}/text_{LocalizationTranslator.LangShort(Custom.rainWorld.inGameTranslator.currentLanguage)}/{fileName}.txt";
        if (!File.Exists(AssetManager.ResolveFilePath(path)))
            path = $"text/prompt/{Plugin.TheCosmospectre.value.Replace("The", "")}/text_{LocalizationTranslator.LangShort(InGameTranslator.LanguageID.English)}/{fileName}.txt";
        if (!File.Exists(AssetManager.ResolveFilePath(path)))
        {
            prompt.messages.Add(new HUD.TextPrompt.Message($"Can't find conversation file At {path}", 0, 200, true, true));
            return;
        }
        // Blank lines are dropped, which keeps the first-character checks below from indexing an
        // empty string.
        var lines = File.ReadAllLines(AssetManager.ResolveFilePath(path)).Where(i => !string.IsNullOrWhiteSpace(i));
        var translator = Custom.rainWorld.inGameTranslator;
        if (splitChar == null)
            foreach (var s in lines)
            {
                var split = s.Split('|');
                LoadSingleLine(prompt, split, translator, darken, hiddenHud);
            }
        else
        {
            // Each line that starts with the split character opens the next section, counted from
            // 1. Lines load only while that count equals index, so index 2 loads from the second
            // marked line up to the third.
            int count = lines.Count(i => i[0] == splitChar.Value);
            int current = 0;
            foreach (var s in lines)
            {
                if (s[0] == splitChar.Value)
                {
                    current++;
                }
                if (current == index)
                {
                    var split = s.Split('|');
                    if (split.Length != 2)
                        if (split[0][0] == splitChar.Value)
                            split[0] = split[0].Substring(1);
                    LoadSingleLine(prompt, split, translator, darken, hiddenHud);
                }
            }
        }

        if (endAction == null) return;
        endAction.Invoke();
    }

    /// <summary>
    /// A line split into three parts gives the text followed by two integer timing values. Any
    /// other split shows the first part with 0 and 150.
    /// </summary>
    static void LoadSingleLine(HUD.TextPrompt prompt, string[] split, InGameTranslator igt, bool darken = false, bool hiddenHud = false)
    {
        if (split.Length == 3)
            prompt.messages.Add(new HUD.TextPrompt.Message(igt.Translate(split[0]), int.Parse(split[1]), int.Parse(split[2]), darken, hiddenHud));
        else
            prompt.messages.Add(new HUD.TextPrompt.Message(igt.Translate(split[0]), 0, 150, darken, hiddenHud));
    }
}
