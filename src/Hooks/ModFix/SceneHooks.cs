namespace TheCosmospectre.Hooks.ModFix
{
    /// <summary>
    /// Holds no hooks of its own; OnModsInit only reports that the set is loaded.
    /// </summary>
    public static class SceneHooks
    {
        public static void OnModsInit()
        {
            Plugin.Log("Scene Hooks Loaded");
        }
    }
}
