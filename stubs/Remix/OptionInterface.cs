// Plain stand-in for the game's settings library: a mod's settings interface, its bound values and their file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Menu.Remix.MixedUI;

/// <summary>
/// A mod's settings: the values bound in <see cref="config"/> and the tabs built by
/// <see cref="Initialize"/>.
/// </summary>
public class OptionInterface
{
    /// <summary>
    /// The folder the settings files are kept in (the host sets it); each mod's file is
    /// &lt;folder&gt;/&lt;modID&gt;.txt with key=value lines.
    /// </summary>
    public static string ConfigFolder = "config";

    public readonly ConfigHolder config = new();
    public OpTab[] Tabs = new OpTab[0];

    public virtual void Initialize()
    {
        Tabs = new OpTab[0];
    }

    public static string Translate(string text) => text;

    public class ConfigHolder
    {
        /// <summary>
        /// Every bound value by key, in binding order.
        /// </summary>
        public readonly Dictionary<string, ConfigurableBase> configurables = new();
        internal string modID;

        private string FilePath => Path.Combine(ConfigFolder, modID + ".txt");

        public Configurable<T> Bind<T>(string key, T defaultValue, ConfigAcceptableBase accept = null)
        {
            var configurable = new Configurable<T>(key, defaultValue, accept);
            configurables[key] = configurable;
            return configurable;
        }

        /// <summary>
        /// Writes every bound value to the mod's file.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(ConfigFolder);
            File.WriteAllLines(FilePath, configurables.Values.Select(c => $"{c.key}={c.ValueString}"));
        }

        /// <summary>
        /// Reads the mod's file back into the bound values; unknown keys and unreadable values
        /// are skipped, keeping the default.
        /// </summary>
        internal void Load()
        {
            if (!File.Exists(FilePath))
                return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var split = line.IndexOf('=');
                if (split < 0 || !configurables.TryGetValue(line[..split], out var configurable))
                    continue;
                try
                {
                    configurable.ValueString = line[(split + 1)..];
                }
                catch (System.Exception e) when (e is System.FormatException or System.ArgumentException or System.OverflowException)
                {
                    System.Console.WriteLine($"[config] {modID}: bad value skipped: {line}");
                }
            }
        }
    }
}

public static class MachineConnector
{
    /// <summary>
    /// Registers a mod's settings interface and reads its saved values back.
    /// </summary>
    public static void SetRegisteredOI(string modID, OptionInterface oi)
    {
        oi.config.modID = modID;
        oi.config.Load();
    }
}
