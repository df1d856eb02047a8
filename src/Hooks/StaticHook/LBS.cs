/*
 * Small JSON and dictionary helpers. Values are serialized with Newtonsoft.Json and stored per
 * name in string-keyed dictionaries; overloads without a name use the menu's current timeline name
 * as the key.
 */
using System.Collections.Generic;
using TheCosmospectre.Hooks.StaticHook;
using Newtonsoft.Json;
using UnityEngine;
using System;

namespace TheCosmospectre.Hooks.StaticHook
{
    public static class LBS
    {
        /// <summary>
        /// A parse that throws yields a fresh T and logs both the exception and the input; a parse
        /// that returns null without throwing leaves data null.
        /// </summary>
        public static void LoadFromString<T>(out T data, string str) where T : new()
        {
            try
            {
                data = JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception ex)
            {
                data = new();

                Debug.LogException(ex);
                Plugin.Log("Error when loaded " + str);
            }
        }

        public static string SaveToString<T>(T data) where T : new() => JsonConvert.SerializeObject(data);

        /// <summary>
        /// Delegates to the named overload below, using MenuHooks.CurrentName.value as the key.
        /// </summary>
        public static void AddDefault<T>(Dictionary<string, T> dic) where T : new() => AddDefault(dic, MenuHooks.CurrentName.value);

        /// <summary>
        /// String needs its own overload because it has no parameterless constructor and so cannot
        /// meet the new() constraint; its default entry is the empty string.
        /// </summary>
        public static void AddDefault(Dictionary<string, string> dic)
        {
            if (!dic.ContainsKey(MenuHooks.CurrentName.value))
                dic.Add(MenuHooks.CurrentName.value, string.Empty);
        }

        public static void CopyData<T>(Dictionary<string, T> dic, T list) => dic[MenuHooks.CurrentName.value] = list;

        public static void LoadData<T>(Dictionary<string, T> dic, out T orig) => LoadData(dic, out orig, MenuHooks.CurrentName.value);

        public static void AddDefault<T>(Dictionary<string, T> dic, string name) where T : new()
        {
            if (!dic.ContainsKey(name))
                dic.Add(name, new());
        }

        public static void CopyData<T>(Dictionary<string, T> dic, string name, T list)
        {
            dic[name] = list;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException when name is absent, so AddDefault should run
        /// first.
        /// </summary>
        public static void LoadData<T>(Dictionary<string, T> dic, out T orig, string name)
        {
            orig = dic[name];
        }
    }
}
