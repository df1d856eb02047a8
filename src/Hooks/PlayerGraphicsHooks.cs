/*
 * Attaches a PlayerGraphicsModule to each PlayerGraphics whose player is this slugcat, then
 * forwards sprite setup, container moves, updates and drawing to it. Every hook runs the original
 * first, so the module always works on top of vanilla results. The module table is created in
 * OnModsInit, which must run before any PlayerGraphics is built.
 */
using Random = UnityEngine.Random;
using System.Runtime.CompilerServices;
using Mono.Cecil.Cil;
using MonoMod.Cil;

namespace TheCosmospectre.Hooks;

internal static class PlayerGraphicsHooks
{
    /// <summary>
    /// Weak keys tie each module's lifetime to its graphics object.
    /// </summary>
    public static ConditionalWeakTable<PlayerGraphics, PlayerGraphicsModule> modules;

    public static void OnModsInit()
    {
        modules = new();

        On.PlayerGraphics.ctor += PlayerGraphics_ctor;
        On.PlayerGraphics.DrawSprites += PlayerGraphics_DrawSprites;
        On.PlayerGraphics.InitiateSprites += PlayerGraphics_InitiateSprites;
        On.PlayerGraphics.Update += PlayerGraphics_Update;
        On.PlayerGraphics.AddToContainer += PlayerGraphics_AddToContainer;

        Plugin.Log("Player Graphics Hooks Loaded");
    }

    private static void PlayerGraphics_ctor(On.PlayerGraphics.orig_ctor orig, PlayerGraphics self, PhysicalObject ow)
    {
        orig(self, ow);

        // The TryGetValue check keeps Add from throwing on an existing key. Players of other
        // slugcats get no module, so the other hooks just run vanilla for them.
        if (!modules.TryGetValue(self, out _) && self.player.slugcatStats.name == Plugin.TheCosmospectre)
        {
            modules.Add(self, new PlayerGraphicsModule(self));
        }
    }

    private static void PlayerGraphics_InitiateSprites(On.PlayerGraphics.orig_InitiateSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        orig(self, sLeaser, rCam);

        if (modules.TryGetValue(self, out var module))
            module.InitSprites(sLeaser, rCam);
    }

    private static void PlayerGraphics_AddToContainer(On.PlayerGraphics.orig_AddToContainer orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        orig(self, sLeaser, rCam, newContatiner);
        if (modules.TryGetValue(self, out var module))
            module.AddToContainer(sLeaser, rCam, newContatiner);
    }

    private static void PlayerGraphics_Update(On.PlayerGraphics.orig_Update orig, PlayerGraphics self)
    {
        orig(self);
        if (modules.TryGetValue(self, out var module))
            module.Update();
    }

    private static void PlayerGraphics_DrawSprites(On.PlayerGraphics.orig_DrawSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, UnityEngine.Vector2 camPos)
    {
        orig(self, sLeaser, rCam, timeStacker, camPos);

        if (modules.TryGetValue(self, out var module))
            module.DrawSprites(sLeaser, rCam, timeStacker, camPos);
    }
}
