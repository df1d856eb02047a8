// Plain stand-in for the helper library's save, campaign and tutorial hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Nutils.extension
{
    /// <summary>
    /// Custom values as save text: JSON, turned into the asked type when read.
    /// </summary>
    public static class SaveValueText
    {
        public static string ToText(object value) => JsonConvert.SerializeObject(value);

        public static T Convert<T>(object value) => (value as JToken ?? JToken.FromObject(value)).ToObject<T>();
    }
}

namespace Nutils.hook
{
    using Nutils.extension;

    /// <summary>
    /// Named custom values on each death-persistent save. A registered name gets a new value on
    /// every save unless one was loaded; every value set is written into the save string.
    /// </summary>
    public static class DeathSaveDataHook
    {
        internal const string EntryKey = "NUTILSVALUE";
        private static readonly Dictionary<string, Type> registered = new();
        private static readonly ConditionalWeakTable<DeathPersistentSaveData, Dictionary<string, object>> values = new();

        public static void Register<T>(string name) where T : new() => registered[name] = typeof(T);

        private static Dictionary<string, object> ValuesOf(DeathPersistentSaveData data) =>
            values.GetValue(data, _ => registered.ToDictionary(i => i.Key, i => Activator.CreateInstance(i.Value)));

        public static bool TryGetCustomValue<T>(this DeathPersistentSaveData data, string name, out T value)
        {
            value = default;
            var stored = ValuesOf(data);
            if (!stored.TryGetValue(name, out var raw) || raw == null)
                return false;
            if (raw is not T)
            {
                try
                {
                    stored[name] = SaveValueText.Convert<T>(raw);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    return false;
                }
            }
            value = (T)stored[name];
            return true;
        }

        public static bool TrySetCustomValue<T>(this DeathPersistentSaveData data, string name, T value)
        {
            ValuesOf(data)[name] = value;
            return true;
        }

        internal static IEnumerable<(string name, string text)> SaveTexts(DeathPersistentSaveData data) =>
            ValuesOf(data).Where(i => i.Value != null).Select(i => (i.Key, SaveValueText.ToText(i.Value))).ToList();

        /// <summary>
        /// A loaded value: of its registered type, or kept as JSON until asked for.
        /// </summary>
        internal static void LoadText(DeathPersistentSaveData data, string name, string text)
        {
            var token = JToken.Parse(text);
            ValuesOf(data)[name] = registered.TryGetValue(name, out var type) ? token.ToObject(type) : token;
        }
    }

    /// <summary>
    /// Where a new game of a mod's character starts.
    /// </summary>
    public static class CampaignHook
    {
        private static readonly Dictionary<string, (string room, int x, int y, int abstractNode)> spawnPositions = new();

        public static void AddSpawnPos(string room, int x, int y, int abstractNode, string modID) => spawnPositions[modID] = (room, x, y, abstractNode);

        public static bool TryGetSpawnPos(string modID, out string room, out int x, out int y)
        {
            bool found = spawnPositions.TryGetValue(modID, out var pos);
            (room, x, y) = (pos.room, pos.x, pos.y);
            return found;
        }
    }

    /// <summary>
    /// A room object that hands its messages to the HUD's text prompt once there is one, then leaves the room.
    /// </summary>
    public class CustomTurtorial : UpdatableAndDeletable
    {
        private readonly Message[] messages;

        public CustomTurtorial(Room room, Message[] messages)
        {
            this.room = room;
            this.messages = messages;
        }

        public override void Update(bool eu)
        {
            base.Update(eu);
            var prompt = room?.game?.cameras?.FirstOrDefault()?.hud?.textPrompt;
            if (slatedForDeletetion || prompt == null)
                return;
            foreach (var message in messages)
                prompt.AddMessage(message.text.Replace("/[", "[").Replace("]/", "]"), message.wait, message.time, false, false);
            Destroy();
        }

        public class Message
        {
            public string text;
            public int wait;
            public int time;

            public static Message NewMessage(string text, int wait, int time) => new Message { text = text, wait = wait, time = time };
        }
    }
}
