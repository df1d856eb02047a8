// Plain stand-in for the game's mod management: the installed mods read from their folders, and the active list.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

public static class ModManager
{
    /// <summary>
    /// Whether the bundled expansion mods are on (the host sets them).
    /// </summary>
    public static bool MSC, MMF, Expedition;

    /// <summary>
    /// The mod folders, each with a modinfo.json (the host sets them).
    /// </summary>
    public static List<string> ModFolders = new();

    private static List<Mod> activeMods;

    /// <summary>
    /// Every mod in <see cref="ModFolders"/>, read from its modinfo.json.
    /// </summary>
    public static List<Mod> InstalledMods => ModFolders.ConvertAll(Mod.Read);

    /// <summary>
    /// The active mods: every installed mod until the host applies a list.
    /// </summary>
    public static List<Mod> ActiveMods
    {
        get => activeMods ??= InstalledMods;
        set => activeMods = value;
    }

    public class Mod
    {
        public string id, path;

        internal static Mod Read(string folder)
        {
            var info = JObject.Parse(File.ReadAllText(Path.Combine(folder, "modinfo.json")));
            return new Mod { id = (string)info["id"], path = folder };

        }
    }
}
