// Plain stand-in for the hook library's generated On events of the game's types that the stand-in runs as hook chains.
using MonoMod.RuntimeDetour;

namespace On
{
    /// <summary>
    /// Each event here passes its handler to HookChain instead of installing a runtime detour, as
    /// the hook library's generated On events do.
    /// </summary>
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public static event hook_OnModsInit OnModsInit { add => HookChain<orig_OnModsInit, hook_OnModsInit>.Add(value); remove => HookChain<orig_OnModsInit, hook_OnModsInit>.Remove(value); }
        public delegate void orig_PostModsInit(global::RainWorld self);
        public delegate void hook_PostModsInit(orig_PostModsInit orig, global::RainWorld self);
        public static event hook_PostModsInit PostModsInit { add => HookChain<orig_PostModsInit, hook_PostModsInit>.Add(value); remove => HookChain<orig_PostModsInit, hook_PostModsInit>.Remove(value); }
    }
    public static class RainWorldGame
    {
        public delegate void orig_ctor(global::RainWorldGame self, ProcessManager manager);
        public delegate void hook_ctor(orig_ctor orig, global::RainWorldGame self, ProcessManager manager);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }
        public delegate void orig_Update(global::RainWorldGame self);
        public delegate void hook_Update(orig_Update orig, global::RainWorldGame self);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
        public delegate void orig_RawUpdate(global::RainWorldGame self, float dt);
        public delegate void hook_RawUpdate(orig_RawUpdate orig, global::RainWorldGame self, float dt);
        public static event hook_RawUpdate RawUpdate { add => HookChain<orig_RawUpdate, hook_RawUpdate>.Add(value); remove => HookChain<orig_RawUpdate, hook_RawUpdate>.Remove(value); }
        public delegate void orig_GrafUpdate(global::RainWorldGame self, float timeStacker);
        public delegate void hook_GrafUpdate(orig_GrafUpdate orig, global::RainWorldGame self, float timeStacker);
        public static event hook_GrafUpdate GrafUpdate { add => HookChain<orig_GrafUpdate, hook_GrafUpdate>.Add(value); remove => HookChain<orig_GrafUpdate, hook_GrafUpdate>.Remove(value); }
    }
    public static class PhysicalObject
    {
        public delegate void orig_ctor(global::PhysicalObject self, global::AbstractPhysicalObject abstractPhysicalObject);
        public delegate void hook_ctor(orig_ctor orig, global::PhysicalObject self, global::AbstractPhysicalObject abstractPhysicalObject);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }
        public delegate void orig_Update(global::PhysicalObject self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::PhysicalObject self, bool eu);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
    }
    public static class Creature
    {
        public delegate void orig_ctor(global::Creature self, global::AbstractCreature abstractCreature, global::World world);
        public delegate void hook_ctor(orig_ctor orig, global::Creature self, global::AbstractCreature abstractCreature, global::World world);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }
        public delegate void orig_Update(global::Creature self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::Creature self, bool eu);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
        public delegate bool orig_Grab(global::Creature self, global::PhysicalObject obj, int graspUsed, int chunkGrabbed, global::Creature.Grasp.Shareability shareability, float dominance, bool overrideEquallyDominant, bool pacifying);
        public delegate bool hook_Grab(orig_Grab orig, global::Creature self, global::PhysicalObject obj, int graspUsed, int chunkGrabbed, global::Creature.Grasp.Shareability shareability, float dominance, bool overrideEquallyDominant, bool pacifying);
        public static event hook_Grab Grab { add => HookChain<orig_Grab, hook_Grab>.Add(value); remove => HookChain<orig_Grab, hook_Grab>.Remove(value); }
        public delegate void orig_ReleaseGrasp(global::Creature self, int grasp);
        public delegate void hook_ReleaseGrasp(orig_ReleaseGrasp orig, global::Creature self, int grasp);
        public static event hook_ReleaseGrasp ReleaseGrasp { add => HookChain<orig_ReleaseGrasp, hook_ReleaseGrasp>.Add(value); remove => HookChain<orig_ReleaseGrasp, hook_ReleaseGrasp>.Remove(value); }
        public delegate void orig_Violence(global::Creature self, global::BodyChunk source, UnityEngine.Vector2? directionAndMomentum, global::BodyChunk hitChunk, global::PhysicalObject.Appendage.Pos hitAppendage, global::Creature.DamageType type, float damage, float stunBonus);
        public delegate void hook_Violence(orig_Violence orig, global::Creature self, global::BodyChunk source, UnityEngine.Vector2? directionAndMomentum, global::BodyChunk hitChunk, global::PhysicalObject.Appendage.Pos hitAppendage, global::Creature.DamageType type, float damage, float stunBonus);
        public static event hook_Violence Violence { add => HookChain<orig_Violence, hook_Violence>.Add(value); remove => HookChain<orig_Violence, hook_Violence>.Remove(value); }
        public delegate void orig_SuckedIntoShortCut(global::Creature self, RWCustom.IntVector2 entrancePos, bool carriedByOther);
        public delegate void hook_SuckedIntoShortCut(orig_SuckedIntoShortCut orig, global::Creature self, RWCustom.IntVector2 entrancePos, bool carriedByOther);
        public static event hook_SuckedIntoShortCut SuckedIntoShortCut { add => HookChain<orig_SuckedIntoShortCut, hook_SuckedIntoShortCut>.Add(value); remove => HookChain<orig_SuckedIntoShortCut, hook_SuckedIntoShortCut>.Remove(value); }
        public delegate void orig_SpitOutOfShortCut(global::Creature self, RWCustom.IntVector2 pos, global::Room newRoom, bool spitOutAllSticks);
        public delegate void hook_SpitOutOfShortCut(orig_SpitOutOfShortCut orig, global::Creature self, RWCustom.IntVector2 pos, global::Room newRoom, bool spitOutAllSticks);
        public static event hook_SpitOutOfShortCut SpitOutOfShortCut { add => HookChain<orig_SpitOutOfShortCut, hook_SpitOutOfShortCut>.Add(value); remove => HookChain<orig_SpitOutOfShortCut, hook_SpitOutOfShortCut>.Remove(value); }
    }
    public static class AbstractPhysicalObject
    {
        public delegate void orig_Realize(global::AbstractPhysicalObject self);
        public delegate void hook_Realize(orig_Realize orig, global::AbstractPhysicalObject self);
        public static event hook_Realize Realize { add => HookChain<orig_Realize, hook_Realize>.Add(value); remove => HookChain<orig_Realize, hook_Realize>.Remove(value); }
    }
    public static class AbstractCreature
    {
        public delegate void orig_Update(global::AbstractCreature self, int time);
        public delegate void hook_Update(orig_Update orig, global::AbstractCreature self, int time);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
        public delegate void orig_Abstractize(global::AbstractCreature self, global::WorldCoordinate coord);
        public delegate void hook_Abstractize(orig_Abstractize orig, global::AbstractCreature self, global::WorldCoordinate coord);
        public static event hook_Abstractize Abstractize { add => HookChain<orig_Abstractize, hook_Abstractize>.Add(value); remove => HookChain<orig_Abstractize, hook_Abstractize>.Remove(value); }
    }
    public static class AbstractCreatureAI
    {
        public delegate void orig_Update(global::AbstractCreatureAI self, int time);
        public delegate void hook_Update(orig_Update orig, global::AbstractCreatureAI self, int time);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
    }
    public static class ArtificialIntelligence
    {
        public delegate void orig_Update(global::ArtificialIntelligence self);
        public delegate void hook_Update(orig_Update orig, global::ArtificialIntelligence self);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
    }
    public static class Room
    {
        public delegate void orig_AddObject(global::Room self, global::UpdatableAndDeletable obj);
        public delegate void hook_AddObject(orig_AddObject orig, global::Room self, global::UpdatableAndDeletable obj);
        public static event hook_AddObject AddObject { add => HookChain<orig_AddObject, hook_AddObject>.Add(value); remove => HookChain<orig_AddObject, hook_AddObject>.Remove(value); }
        public delegate global::Room.Tile orig_GetTile_int_int(global::Room self, int x, int y);
        public delegate global::Room.Tile hook_GetTile_int_int(orig_GetTile_int_int orig, global::Room self, int x, int y);
        public static event hook_GetTile_int_int GetTile_int_int { add => HookChain<orig_GetTile_int_int, hook_GetTile_int_int>.Add(value); remove => HookChain<orig_GetTile_int_int, hook_GetTile_int_int>.Remove(value); }
        public delegate void orig_PausedUpdate(global::Room self);
        public delegate void hook_PausedUpdate(orig_PausedUpdate orig, global::Room self);
        public static event hook_PausedUpdate PausedUpdate { add => HookChain<orig_PausedUpdate, hook_PausedUpdate>.Add(value); remove => HookChain<orig_PausedUpdate, hook_PausedUpdate>.Remove(value); }
    }
    public static class RoomSettings
    {
        public delegate void orig_ctor(global::RoomSettings self, string name, global::Region region, bool template, bool firstTemplate, global::SlugcatStats.Name playerChar);
        public delegate void hook_ctor(orig_ctor orig, global::RoomSettings self, string name, global::Region region, bool template, bool firstTemplate, global::SlugcatStats.Name playerChar);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }
    }
    public static class RoomCamera
    {
        public delegate void orig_ApplyPalette(global::RoomCamera self);
        public delegate void hook_ApplyPalette(orig_ApplyPalette orig, global::RoomCamera self);
        public static event hook_ApplyPalette ApplyPalette { add => HookChain<orig_ApplyPalette, hook_ApplyPalette>.Add(value); remove => HookChain<orig_ApplyPalette, hook_ApplyPalette>.Remove(value); }
        public static class SpriteLeaser
        {
            public delegate void orig_Update(global::RoomCamera.SpriteLeaser self, float timeStacker, global::RoomCamera rCam, UnityEngine.Vector2 camPos);
            public delegate void hook_Update(orig_Update orig, global::RoomCamera.SpriteLeaser self, float timeStacker, global::RoomCamera rCam, UnityEngine.Vector2 camPos);
            public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
    
    }
    }
    public static class WorldLoader
    {
        public delegate void orig_GeneratePopulation(global::WorldLoader self, bool fresh);
        public delegate void hook_GeneratePopulation(orig_GeneratePopulation orig, global::WorldLoader self, bool fresh);
        public static event hook_GeneratePopulation GeneratePopulation { add => HookChain<orig_GeneratePopulation, hook_GeneratePopulation>.Add(value); remove => HookChain<orig_GeneratePopulation, hook_GeneratePopulation>.Remove(value); }
    }
    public static class Player
    {
        public delegate void orig_ctor(global::Player self, global::AbstractCreature abstractCreature, global::World world);
        public delegate void hook_ctor(orig_ctor orig, global::Player self, global::AbstractCreature abstractCreature, global::World world);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }
        public delegate void orig_Update(global::Player self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::Player self, bool eu);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
        public delegate void orig_checkInput(global::Player self);
        public delegate void hook_checkInput(orig_checkInput orig, global::Player self);
        public static event hook_checkInput checkInput { add => HookChain<orig_checkInput, hook_checkInput>.Add(value); remove => HookChain<orig_checkInput, hook_checkInput>.Remove(value); }
        public delegate void orig_MovementUpdate(global::Player self, bool eu);
        public delegate void hook_MovementUpdate(orig_MovementUpdate orig, global::Player self, bool eu);
        public static event hook_MovementUpdate MovementUpdate { add => HookChain<orig_MovementUpdate, hook_MovementUpdate>.Add(value); remove => HookChain<orig_MovementUpdate, hook_MovementUpdate>.Remove(value); }
        public delegate void orig_NewRoom(global::Player self, global::Room newRoom);
        public delegate void hook_NewRoom(orig_NewRoom orig, global::Player self, global::Room newRoom);
        public static event hook_NewRoom NewRoom { add => HookChain<orig_NewRoom, hook_NewRoom>.Add(value); remove => HookChain<orig_NewRoom, hook_NewRoom>.Remove(value); }
        public delegate void orig_SlugcatGrab(global::Player self, global::PhysicalObject obj, int graspUsed);
        public delegate void hook_SlugcatGrab(orig_SlugcatGrab orig, global::Player self, global::PhysicalObject obj, int graspUsed);
        public static event hook_SlugcatGrab SlugcatGrab { add => HookChain<orig_SlugcatGrab, hook_SlugcatGrab>.Add(value); remove => HookChain<orig_SlugcatGrab, hook_SlugcatGrab>.Remove(value); }
        public delegate void orig_SpitOutOfShortCut(global::Player self, RWCustom.IntVector2 pos, global::Room newRoom, bool spitOutAllSticks);
        public delegate void hook_SpitOutOfShortCut(orig_SpitOutOfShortCut orig, global::Player self, RWCustom.IntVector2 pos, global::Room newRoom, bool spitOutAllSticks);
        public static event hook_SpitOutOfShortCut SpitOutOfShortCut { add => HookChain<orig_SpitOutOfShortCut, hook_SpitOutOfShortCut>.Add(value); remove => HookChain<orig_SpitOutOfShortCut, hook_SpitOutOfShortCut>.Remove(value); }
        public delegate void orig_SpitUpCraftedObject(global::Player self);
        public delegate void hook_SpitUpCraftedObject(orig_SpitUpCraftedObject orig, global::Player self);
        public static event hook_SpitUpCraftedObject SpitUpCraftedObject { add => HookChain<orig_SpitUpCraftedObject, hook_SpitUpCraftedObject>.Add(value); remove => HookChain<orig_SpitUpCraftedObject, hook_SpitUpCraftedObject>.Remove(value); }
    }
    public static class PlayerGraphics
    {
        public delegate void orig_ctor(global::PlayerGraphics self, global::PhysicalObject ow);
        public delegate void hook_ctor(orig_ctor orig, global::PlayerGraphics self, global::PhysicalObject ow);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }
        public delegate void orig_InitiateSprites(global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam);
        public delegate void hook_InitiateSprites(orig_InitiateSprites orig, global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam);
        public static event hook_InitiateSprites InitiateSprites { add => HookChain<orig_InitiateSprites, hook_InitiateSprites>.Add(value); remove => HookChain<orig_InitiateSprites, hook_InitiateSprites>.Remove(value); }
        public delegate void orig_AddToContainer(global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, FContainer newContatiner);
        public delegate void hook_AddToContainer(orig_AddToContainer orig, global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, FContainer newContatiner);
        public static event hook_AddToContainer AddToContainer { add => HookChain<orig_AddToContainer, hook_AddToContainer>.Add(value); remove => HookChain<orig_AddToContainer, hook_AddToContainer>.Remove(value); }
        public delegate void orig_DrawSprites(global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, float timeStacker, UnityEngine.Vector2 camPos);
        public delegate void hook_DrawSprites(orig_DrawSprites orig, global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, float timeStacker, UnityEngine.Vector2 camPos);
        public static event hook_DrawSprites DrawSprites { add => HookChain<orig_DrawSprites, hook_DrawSprites>.Add(value); remove => HookChain<orig_DrawSprites, hook_DrawSprites>.Remove(value); }
        public delegate void orig_Update(global::PlayerGraphics self);
        public delegate void hook_Update(orig_Update orig, global::PlayerGraphics self);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }
    }
    public static class StaticWorld
    {
        public delegate void orig_InitStaticWorld();
        public delegate void hook_InitStaticWorld(orig_InitStaticWorld orig);
        public static event hook_InitStaticWorld InitStaticWorld { add => HookChain<orig_InitStaticWorld, hook_InitStaticWorld>.Add(value); remove => HookChain<orig_InitStaticWorld, hook_InitStaticWorld>.Remove(value); }
    }
}

namespace On.HUD
{
    public static class HUD
    {
        public delegate void orig_InitSinglePlayerHud(global::HUD.HUD self, global::RoomCamera cam);
        public delegate void hook_InitSinglePlayerHud(orig_InitSinglePlayerHud orig, global::HUD.HUD self, global::RoomCamera cam);
        public static event hook_InitSinglePlayerHud InitSinglePlayerHud { add => HookChain<orig_InitSinglePlayerHud, hook_InitSinglePlayerHud>.Add(value); remove => HookChain<orig_InitSinglePlayerHud, hook_InitSinglePlayerHud>.Remove(value); }
    }
    public static class RainMeter
    {
        public delegate void orig_Draw(global::HUD.RainMeter self, float timeStacker);
        public delegate void hook_Draw(orig_Draw orig, global::HUD.RainMeter self, float timeStacker);
        public static event hook_Draw Draw { add => HookChain<orig_Draw, hook_Draw>.Add(value); remove => HookChain<orig_Draw, hook_Draw>.Remove(value); }
    }
}
