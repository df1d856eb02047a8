/*
 * Mod entry point. OnEnable hooks game start-up and registers the death-persistent save types, and
 * PostModsInit creates the slugcat and intro IDs. OnModsInit installs the feature hook groups, the
 * two SS oracle behaviors, the options interface and the art assets, guarded by isLoaded. The
 * class also holds the save-key constants, the sixteen collectible region codes and the logging
 * helpers, which copy messages to a file when a Debug/cosmos folder exists at start-up.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Permissions;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using BepInEx;
using Menu;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.RuntimeDetour;
using Nutils;
using Nutils.hook;
using RWCustom;
using SlugBase.SaveData;
using TheCosmospectre.Hooks;
using TheCosmospectre.Hooks.ModFix;
using TheCosmospectre.Hooks.StaticHook;
using TheCosmospectre.Objects;
using UnityEngine;

#pragma warning disable CS0618

namespace TheCosmospectre;

[BepInPlugin(ModID, "The Cosmospectre", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    public const string ModID = "TheCosmospectre";
    /// <summary>
    /// Size of the full collection; it matches the length of AllCollectRegion, and the oracle talks
    /// compare the stored region count against it.
    /// </summary>
    public const int MaxCollectCount = 16;
    public static SlugcatStats.Name TheCosmospectre;
    public static SlideShow.SlideShowID CosmoIntro;
    public static MenuScene.SceneID CosmoIntroSceneId;
    /// <summary>
    /// Keys under which save data is stored. SaveName and CollectName are registered with the
    /// death-persistent save hook in OnEnable, while OracleName is used with the world save data.
    /// </summary>
    public const string SaveName = "Cosmospectre";
    public const string CollectName = "Cosmospectre_Collect";
    public const string ProgressName = "Cosmospectre_Progress";
    public const string OracleName = "Cosmospectre_Oracle";
    public static Texture2D noiseTex;
    public static Texture2D leaserTex;
    public static Options options;
    public static bool isLoaded;

    public void OnEnable()
    {
        // Failures here are logged to both the Unity log and the BepInEx log instead of
        // propagating.
        try
        {
            On.RainWorld.OnModsInit += RainWorld_OnModsInit;
            On.RainWorld.PostModsInit += RainWorld_PostModsInit;
            On.Menu.ModdingMenu.AfterModApplyingActions += ModdingMenu_AfterModApplyingActions;
            DeathSaveDataHook.Register<SaveData>(SaveName);
            DeathSaveDataHook.Register<CollectData>(CollectName);
            // Adds a spawn position in SB_TOPSIDE tied to this mod's ID.
            CampaignHook.AddSpawnPos("SB_TOPSIDE", 20, 11, -1, ModID);
            options = new Options();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            Logger.LogError(e);
        }
    }

    private void ModdingMenu_AfterModApplyingActions(On.Menu.ModdingMenu.orig_AfterModApplyingActions orig, ModdingMenu self)
    {
        // If the mod is no longer among the active mods after mod applying, the lastAble option is
        // cleared and the config is saved before the original method runs.
        if (ModManager.ActiveMods.All(i => i.id != ModID))
        {
            Log("Disabled Mod");
            options.lastAble.Value = false;
            options.config.Save();
        }

        orig.Invoke(self);
    }

    private void RainWorld_PostModsInit(On.RainWorld.orig_PostModsInit orig, RainWorld self)
    {
        orig.Invoke(self);
        // Passing false creates these IDs without registering new enum entries.
        TheCosmospectre = new(ModID, false);
        CosmoIntro = new SlideShow.SlideShowID("Cosmo_Intro", false);
        CosmoIntroSceneId = new MenuScene.SceneID("Cosmo_Intro_Scene1", false);
    }

    private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
    {
        try
        {
            // The original method is wrapped on its own, so an exception in it still lets this
            // mod's setup below run.
            orig.Invoke(self);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        try
        {
            // isLoaded stops the setup from running twice if OnModsInit is called again. It is set
            // only after every step succeeds, so a failure leaves it false.
            if (!isLoaded)
            {
                // A Debug/cosmos folder turns on dev mode: it adds the debug key hook, creates an
                // emptied log file and enables file logging in Log and LogError.
                if (Directory.Exists("Debug/cosmos"))
                {
                    On.RainWorldGame.RawUpdate += RainWorldGame_RawUpdate;
                    File.CreateText("Debug/cosmos/cosmospectre.log").Close();
                    Debug.LogWarning("[Cosmospectre] Debug Enable");
                    DevEnabled = true;
                }
                ObjectHooks.OnModsInit();
                PlayerHooks.OnModsInit();
                TimeStopHooks.OnModsInit();
                SpearHooks.OnModsInit();
                HudHooks.OnModsInit();
                DevToolsHooks.OnModsInit();
                TimeBackHooks.OnModsInit();
                CreatureHooks.OnModsInit();
                PlayerGraphicsHooks.OnModsInit();
                SceneHooks.OnModsInit();
                OracleHooks.OnModsInit();
                MenuHooks.OnModsInit();
                TimeLineHooks.OnModsInit();
                ModFixerHooks.OnModsInit();
                OracleHooks.Register(new Oracles.SSOracleCosmosBehaviorRegister());
                OracleHooks.Register(new Oracles.SSOracleCosmosNormalBehaviorRegister());
                MachineConnector.SetRegisteredOI(ModID, options);
                LoadRes();
                isLoaded = true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void RainWorldGame_RawUpdate(On.RainWorldGame.orig_RawUpdate orig, RainWorldGame self, float dt)
    {
        orig.Invoke(self, dt);
        // Dev keys for this slugcat's story game: K switches to the alternate end slideshow, and L
        // adds every collectible region to the save.
        if (self.session is StoryGameSession session)
        {
            if (session.saveStateNumber == TheCosmospectre)
            {
                if (Input.GetKeyDown(KeyCode.K))
                {
                    self.manager.RequestMainProcessSwitch(ProcessManager.ProcessID.SlideShow, 2.5f);
                    self.manager.nextSlideshow = CosmosAltEnd;
                }

                if (Input.GetKeyDown(KeyCode.L))
                {
                    var data = self.GetStorySession.saveState.deathPersistentSaveData.ForceGet<CollectData>(CollectName);
                    // Add replaces existing entries, so pressing L again keeps the count at
                    // sixteen. The whole collection is then stored back through the hook.
                    foreach (var pair in AllCollectRegion)
                        data.Add(new CollectData.RegionData(pair));
                    DeathSaveDataHook.TrySetCustomValue(self.GetStorySession.saveState.deathPersistentSaveData, CollectName, data);
                    Log("Unlock all collect");
                }
            }
        }
    }

    public static bool IsUnlockedAll() => options.UnlockedAll;


    /// <summary>
    /// Loads the sprite atlases, then the shaders and two textures from the cosmospectre asset
    /// bundle, adding the shaders under names prefixed with TheCosmospectre. Shaders.Add fails on a
    /// name that already exists, so this relies on the isLoaded guard to run only once.
    /// </summary>
    public void LoadRes()
    {
        Futile.atlasManager.LoadAtlas("atlas/cosmoarm");
        Futile.atlasManager.LoadAtlas("atlas/cosmobody");
        Futile.atlasManager.LoadAtlas("atlas/cosmoface");
        Futile.atlasManager.LoadAtlas("atlas/cosmohead");
        Futile.atlasManager.LoadAtlas("atlas/cosmohips");
        Futile.atlasManager.LoadAtlas("atlas/cosmolegs");
        Futile.atlasManager.LoadAtlas("atlas/cosmotail");
        Futile.atlasManager.LoadAtlas("atlas/cosmotail2");
        Futile.atlasManager.LoadAtlas("atlas/cosmosin");
        Futile.atlasManager.LoadImage("atlas/Star");
        Futile.atlasManager.LoadImage("atlas/StarSpear");

        var bundle = AssetBundle.LoadFromFile(AssetManager.ResolveFilePath("assets/cosmospectre"));
        Custom.rainWorld.Shaders.Add("TheCosmospectreTimeShockWave", FShader.CreateShader("TheCosmospectreTimeShockWave", bundle.LoadAsset<Shader>("TimeShockWave")));
        Custom.rainWorld.Shaders.Add("TheCosmospectreCircleHUD", FShader.CreateShader("TheCosmospectreCircleHUD", bundle.LoadAsset<Shader>("CircleHUD")));
        Custom.rainWorld.Shaders.Add("TheCosmospectreWarpNoise", FShader.CreateShader("TheCosmospectreWarpNoise", bundle.LoadAsset<Shader>("WarpNoise")));
        Custom.rainWorld.Shaders.Add("TheCosmospectreWarpLight", FShader.CreateShader("TheCosmospectreWarpLight", bundle.LoadAsset<Shader>("WarpLight")));
        Custom.rainWorld.Shaders.Add("TheCosmospectreLeaser", FShader.CreateShader("TheCosmospectreLeaser", bundle.LoadAsset<Shader>("Leaser")));
        Custom.rainWorld.Shaders.Add("TheCosmospectreFlatLight", FShader.CreateShader("TheCosmospectreFlatLight", bundle.LoadAsset<Shader>("FlatLight")));

        noiseTex = bundle.LoadAsset<Texture2D>("T_FX_Tile_0021");
        leaserTex = bundle.LoadAsset<Texture2D>("T_FX_Tile_0010");
    }


    public static void Log(string m)
    {
        Debug.Log($"[The Cosmospectre] {m}");
        // The file copy is written only in dev mode, appending to the log file that was emptied at
        // start-up.
        if(DevEnabled)
            File.AppendAllText("Debug/cosmos/cosmospectre.log", $"[Message]\t{m}\n");
    }

    public static void LogError(string m)
    {
        UnityEngine.Debug.LogError($"[The Cosmospectre] {m}");
        if (DevEnabled)
            File.AppendAllText("Debug/cosmos/cosmospectre.log", $"[Error]\t\t{m}\n");
    }

    public static bool DevEnabled = false;

    /// <summary>
    /// Region codes counted toward the collection; these sixteen entries match MaxCollectCount.
    /// </summary>
    public static readonly string[] AllCollectRegion = { "CC", "DS", "GW", "HI", "LF", "MS", "OE", "SB", "SH", "SI", "SL", "SS", "SU", "UW", "VS", "TM" };

    public static readonly SlideShow.SlideShowID CosmosAltEnd = new SlideShow.SlideShowID("CosmosAltEnd", false);

    public static readonly PlacedObject.Type CosmosToken = new PlacedObject.Type("CosmosToken", true);

    public static readonly MenuDepthIllustration.MenuShader Light = new MenuDepthIllustration.MenuShader("Light", true);
}
