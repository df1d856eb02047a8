// Plain stand-in for the character helper library: characters read from the mods' character files, their features, and save data on the world save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SlugBase
{
    /// <summary>
    /// A character defined by a JSON file in a mod's "slugbase" folder: its id and features.
    /// </summary>
    public class SlugBaseCharacter
    {
        public SlugcatStats.Name Name;
        internal JObject features;

        /// <summary>
        /// The characters of the active mods; each id is registered as a character name.
        /// </summary>
        internal static List<SlugBaseCharacter> All() => ModManager.ActiveMods
            .Select(mod => Path.Combine(mod.path, "slugbase"))
            .Where(Directory.Exists)
            .SelectMany(folder => Directory.GetFiles(folder, "*.json"))
            .Select(file => JObject.Parse(File.ReadAllText(file)))
            .Select(json => new SlugBaseCharacter
            {
                Name = new SlugcatStats.Name((string)json["id"], true),
                features = json["features"] as JObject ?? new JObject()
            })
            .ToList();

        public static bool TryGet(SlugcatStats.Name name, out SlugBaseCharacter character)
        {
            character = name == null ? null : All().FirstOrDefault(i => i.Name == name);
            return character != null;
        }
    }
}

namespace SlugBase.Features
{
    /// <summary>
    /// A feature read from a character file's "features" by its id.
    /// </summary>
    public class GameFeature<T>
    {
        private readonly string id;
        private readonly Func<JToken, T> parse;

        public GameFeature(string id, Func<JToken, T> parse)
        {
            this.id = id;
            this.parse = parse;
        }

        public bool TryGet(SlugBaseCharacter character, out T value)
        {
            value = default;
            if (character?.features[id] is not JToken token)
                return false;
            value = parse(token);
            return true;
        }
    }

    public static class GameFeatures
    {
        /// <summary>
        /// The characters whose world (regions, creatures) the character plays in.
        /// </summary>
        public static readonly GameFeature<SlugcatStats.Name[]> WorldState = new("world_state",
            token => token.Values<string>().Select(i => new SlugcatStats.Name(i)).ToArray());
    }
}

namespace SlugBase.SaveData
{
    /// <summary>
    /// JSON values by key, kept as entries of the world save's unrecognized save strings.
    /// </summary>
    public class SlugBaseSaveData
    {
        private const string Prefix = "SLUGBASE<mwB>";
        private readonly List<string> strings;

        internal SlugBaseSaveData(List<string> strings)
        {
            this.strings = strings;
        }

        private int IndexOf(string key) => strings.FindIndex(i => i.StartsWith(Prefix + key + "<mwB>"));

        public bool TryGet<T>(string key, out T value)
        {
            value = default;
            int index = IndexOf(key);
            if (index < 0)
                return false;
            value = JsonConvert.DeserializeObject<T>(strings[index][(Prefix + key + "<mwB>").Length..]);
            return true;
        }

        public void Set<T>(string key, T value)
        {
            string entry = Prefix + key + "<mwB>" + JsonConvert.SerializeObject(value);
            int index = IndexOf(key);
            if (index < 0)
                strings.Add(entry);
            else
                strings[index] = entry;
        }
    }

    public static class SaveDataExtensions
    {
        public static SlugBaseSaveData GetSlugBaseData(this MiscWorldSaveData data) => new(data.unrecognizedSaveStrings);
    }
}
