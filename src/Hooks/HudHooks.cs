using TheCosmospectre.Huds;

namespace TheCosmospectre.Hooks
{
    internal static class HudHooks
    {
        /// <summary>
        /// The gauge of the HUD built last for this character; a new HUD (for example after a
        /// warp to another region) replaces it.
        /// </summary>
        public static GravityHud gravityHud;

        /// <summary>
        /// Vertical shift of the sky drawing in ObjectHooks; nothing moves it, so 0.
        /// </summary>
        public static float Offset = 0f;

        /// <summary>
        /// Blend between the added long sky (0) and the stock backgrounds (1); nothing fades it,
        /// so every background draws as it is.
        /// </summary>
        public static float BgAlpha = 1f;

        public static void OnModsInit()
        {
            On.HUD.HUD.InitSinglePlayerHud += HUD_InitSinglePlayerHud;

            Plugin.Log("Hud Hooks Loaded");
        }

        static void HUD_InitSinglePlayerHud(On.HUD.HUD.orig_InitSinglePlayerHud orig, HUD.HUD self, RoomCamera cam)
        {
            orig.Invoke(self, cam);

            // Added after orig so the food meter the gauge sits beside already exists.
            if (self.owner is Player player && player.slugcatStats.name == Plugin.TheCosmospectre)
                self.AddPart(gravityHud = new GravityHud(self));
        }
    }
}
