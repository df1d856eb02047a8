namespace TheCosmospectre.Hooks.ModFix
{
    /// <summary>
    /// Holds no hooks of its own; OnModsInit only reports that the set is loaded.
    /// </summary>
    public static class DevToolsHooks
    {
        public static void OnModsInit()
        {
            Plugin.Log("Dev Tools Hooks Loaded");
        }
    }
}
