/*
 * Hooks the game's static world setup so that, once the original builds every creature template,
 * the BigEel and Deer templates get their meat points overwritten.
 */
namespace TheCosmospectre.Hooks;

internal static class CreatureHooks
{
    public static void OnModsInit()
    {
        On.StaticWorld.InitStaticWorld += StaticWorld_InitStaticWorld;
        Plugin.Log("Creature Hooks Loaded");
    }

    private static void StaticWorld_InitStaticWorld(On.StaticWorld.orig_InitStaticWorld orig)
    {
        // The original must run first: it creates the templates, and running it afterwards would
        // replace the values set below.
        orig();
        StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.BigEel).meatPoints = 114514;
        StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.Deer).meatPoints = 114514;
    }
}
