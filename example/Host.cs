// The host's part: loads the plug-in into the stand-in as the loader and the game do, and plays script commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Menu.Remix.MixedUI;
using RWCustom;
using TheCosmospectre;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Keeps the session between script lines: Boot fills rainWorld, and the game, reload and menu
    /// commands swap game and menu, with game and menu each clearing the other. Commands read
    /// Player, game or menu without null checks, so a command given in the wrong state throws and
    /// Run prints it.
    /// </summary>
    public static class Host
    {
        public static RainWorld rainWorld;
        public static RainWorldGame game;
        public static Menu.SlugcatSelectMenu menu;
        /// <summary>
        /// Keys that stay pressed across frames until released; every frame passes them to
        /// Input.SetKeys, and being a set, holding a key twice needs only one release.
        /// </summary>
        private static readonly HashSet<KeyCode> held = new();

        /// <summary>
        /// Points the asset look-up at the plug-in's files and the stand-in's data, creates the plug-in, and starts the mods.
        /// </summary>
        public static void Boot()
        {
            var root = AppContext.BaseDirectory;
            // Walks up from the binary's folder to the first ancestor that has both mod and stubs.
            // TrimEnd is needed because BaseDirectory ends in a separator, and GetDirectoryName of
            // "a/b/" returns "a/b", so without it the loop would never move up.
            while (!Directory.Exists(Path.Combine(root, "mod")) || !Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            AssetManager.searchFolders = new List<string> { Path.Combine(root, "mod"), Path.Combine(root, "stubs", "data") };
            ModManager.ModFolders = new List<string> { Path.Combine(root, "mod") };
            rainWorld = new RainWorld();
            var plugin = new Plugin();
            // The plug-in is enabled before OnModsInit and PostModsInit run, so whatever OnEnable
            // sets up is in place when the mods start.
            plugin.OnEnable();
            rainWorld.OnModsInit();
            rainWorld.PostModsInit();
            RainWorldGame.startCharacter = Plugin.TheCosmospectre;
        }

        /// <summary>
        /// Runs one script line; an error is printed and the line skipped.
        /// </summary>
        public static void Run(string line)
        {
            // Text after # is dropped and repeated spaces give no empty words; for example "give
            // Spear  # test" becomes ["give", "Spear"], and a blank or comment-only line returns.
            var words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            // Any exception, from a bad argument, a failed parse or an unknown command, is only
            // printed, and changes made before the throw stay in place.
            try
            {
                Command(words[0], words.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                Console.WriteLine($"[Host] error in '{line.Trim()}': {e}");
            }
        }

        /// <summary>
        /// Null when player 0 is not realized as a Player; throws when no game is running.
        /// </summary>
        private static Player Player => game.Players[0].realizedCreature as Player;

        private static void Command(string name, string[] args)
        {
            switch (name)
            {
                case "save":
                    SaveCommand(args);
                    break;
                case "option":
                    Plugin.options.config.configurables[args[0]].ValueString = args[1];
                    Plugin.options.config.Save();
                    break;
                case "game":
                    // "arena" may stand anywhere; the other words are room, tile x and tile y. For
                    // example "game SU_C04 10 5 arena" gives arena, room SU_C04 and tile (10, 5).
                    // With fewer than three place words startTile is not set and keeps its last
                    // value.
                    RainWorldGame.startArena = args.Contains("arena");
                    var place = args.Where(a => a != "arena").ToArray();
                    RainWorldGame.startRoom = place.Length > 0 ? place[0] : null;
                    if (place.Length > 2)
                        RainWorldGame.startTile = new IntVector2(int.Parse(place[1]), int.Parse(place[2]));
                    // Cleared so frames updates the new game rather than a menu.
                    menu = null;
                    game = new RainWorldGame(rainWorld.processManager);
                    break;
                case "hold":
                    // Key names are parsed case-sensitively; an unknown name throws midway, and
                    // keys before it are already added.
                    held.UnionWith(args.Select(Enum.Parse<KeyCode>));
                    break;
                case "release":
                    held.ExceptWith(args.Select(Enum.Parse<KeyCode>));
                    break;
                case "input":
                    // Replaces the whole input package, so any flag not named turns off. For
                    // example "input x=-1 jmp" gives x -1, y 0 and jump only.
                    Player.hostInput = new Player.InputPackage
                    {
                        x = int.Parse(args.FirstOrDefault(a => a.StartsWith("x="))?.Substring(2) ?? "0"),
                        y = int.Parse(args.FirstOrDefault(a => a.StartsWith("y="))?.Substring(2) ?? "0"),
                        jmp = args.Contains("jmp"),
                        pckp = args.Contains("pckp"),
                        thrw = args.Contains("thrw")
                    };
                    break;
                case "frames":
                    // Each frame sets the held keys, then updates the menu if one is open,
                    // otherwise the game by 1/40 s; a count of zero or less does nothing.
                    for (int i = 0; i < int.Parse(args[0]); i++)
                    {
                        Input.SetKeys(held);
                        if (menu != null)
                            menu.Update();
                        else
                            game.RawUpdate(1f / 40f);
                    }
                    break;
                case "give":
                    Give(args[0]);
                    break;
                case "spawn":
                    var abstractRoom = Player.room.abstractRoom;
                    // The creature is placed at tile (args[1], args[2]) in the player's room with
                    // node -1 and a fresh ID from the game.
                    var critter = new AbstractCreature(game.world, StaticWorld.GetCreatureTemplate(new CreatureTemplate.Type(args[0])), null,
                        new WorldCoordinate(abstractRoom.index, int.Parse(args[1]), int.Parse(args[2]), -1), game.GetNewID());
                    abstractRoom.AddEntity(critter);
                    critter.RealizeInRoom();
                    Console.WriteLine($"[Host] spawned {args[0]}");
                    break;
                case "grab":
                    // The nearest creature other than the player grabs it, and Grab's result is
                    // printed.
                    var grabber = Nearest<Creature>();
                    Console.WriteLine($"[Host] {grabber.Template.type} grabs the player: {grabber.Grab(Player, 0, 0, Creature.Grasp.Shareability.CanNotShare, 1f, true, true)}");
                    break;
                case "hurt":
                    Player.Violence(null, null, Player.mainBodyChunk, null, Creature.DamageType.Blunt, float.Parse(args[0]), 0f);
                    break;
                case "craft":
                    Player.SpitUpCraftedObject();
                    break;
                case "throw":
                    // Uses the first hand holding a Weapon; with none, FindIndex gives -1 and the
                    // indexing throws. The hit is applied straight to the nearest creature's main
                    // chunk, with no flight, after the weapon is released and marked as the
                    // player's.
                    var hand = Array.FindIndex(Player.grasps, g => g?.grabbed is Weapon);
                    var weapon = (Weapon)Player.grasps[hand].grabbed;
                    var target = Nearest<Creature>();
                    Player.ReleaseGrasp(hand);
                    weapon.thrownBy = Player;
                    Console.WriteLine($"[Host] hit: {weapon.HitSomething(new SharedPhysics.CollisionResult(target, target.mainBodyChunk, null, true, target.mainBodyChunk.pos), false)}");
                    break;
                case "explode":
                    Player.room.updateList.OfType<MoreSlugcats.SingularityBomb>().First().Explode();
                    break;
                case "remix":
                    Remix();
                    break;
                case "holddone":
                    // Completes the first hold button across all tabs, then prints the tabs
                    // without rebuilding them, so the pressed state shows.
                    Plugin.options.Tabs.SelectMany(t => t.items).OfType<OpHoldButton>().First().PressDone();
                    Remix(false);
                    break;
                case "mods":
                    // Only installed mods whose id is listed become active, and the MSC flag
                    // follows the word "moreslugcats".
                    ModManager.ActiveMods = ModManager.InstalledMods.FindAll(m => args.Contains(m.id));
                    ModManager.MSC = args.Contains("moreslugcats");
                    new Menu.ModdingMenu().AfterModApplyingActions();
                    break;
                case "state":
                    State();
                    break;
                case "savegame":
                    // Region state, when there is one, is adapted before the story save state is
                    // written and printed.
                    game.world.regionState?.AdaptRegionStateToWorld(-1, -1);
                    Console.WriteLine($"[Save] {rainWorld.progression.SaveToMemory(game.GetStorySession.saveState)}");
                    break;
                case "reload":
                    // Clears the room of the last game command; the arena flag and start tile stay
                    // as they were.
                    RainWorldGame.startRoom = null;
                    game = new RainWorldGame(rainWorld.processManager);
                    break;
                case "menu":
                    game = null;
                    // The game is dropped and the held save state cleared before the menu is
                    // built, so frames updates only the menu.
                    rainWorld.progression.currentSaveState = null;
                    menu = new Menu.SlugcatSelectMenu(rainWorld.processManager);
                    break;
                case "page":
                    // An unknown character name gives index -1.
                    menu.slugcatPageIndex = menu.slugcatColorOrder.FindIndex(n => n.value == args[0]);
                    menu.UpdateSelectedSlugcatInMiscProg();
                    break;
                case "signal":
                    menu.Singal(null, args[0]);
                    break;
                default:
                    throw new ArgumentException("unknown command");
            }
        }

        /// <summary>
        /// Writes the character's save before a game or menu starts.
        /// </summary>
        private static void SaveCommand(string[] args)
        {
            var save = new SaveState(Plugin.TheCosmospectre, rainWorld.progression);
            // Each argument is key=value; a missing "=" throws on pair[1]. "altending" is true
            // only for "1", and "collect" takes a comma list of regions, skipping empty entries.
            foreach (var pair in args.Select(a => a.Split('=')))
            {
                switch (pair[0])
                {
                    case "karma": save.deathPersistentSaveData.karma = int.Parse(pair[1]); break;
                    case "cap": save.deathPersistentSaveData.karmaCap = int.Parse(pair[1]); break;
                    case "food": save.food = int.Parse(pair[1]); break;
                    case "ssconv": save.miscWorldSaveData.SSaiConversationsHad = int.Parse(pair[1]); break;
                    case "altending": save.deathPersistentSaveData.altEnding = pair[1] == "1"; break;
                    case "den": save.denPosition = pair[1]; break;
                    case "cycle": save.cycleNumber = int.Parse(pair[1]); break;
                    case "collect":
                        var collect = new CollectData();
                        foreach (var region in pair[1].Split(',', StringSplitOptions.RemoveEmptyEntries))
                            collect.Add(new CollectData.RegionData(region));
                        Nutils.hook.DeathSaveDataHook.TrySetCustomValue(save.deathPersistentSaveData, Plugin.CollectName, collect);
                        break;
                    default: throw new ArgumentException($"unknown save key {pair[0]}");
                }
            }
            rainWorld.progression.SaveToMemory(save);
            // After writing the save to memory, the held save state is cleared, as the menu
            // command also does.
            rainWorld.progression.currentSaveState = null;
        }

        /// <summary>
        /// Orders objects by the distance from their first chunk to the player's main chunk; First
        /// throws when the room holds nothing else of type T.
        /// </summary>
        private static T Nearest<T>() where T : PhysicalObject => Player.room.updateList.OfType<T>().Where(o => o != Player)
            .OrderBy(o => Vector2.Distance(o.firstChunk.pos, Player.mainBodyChunk.pos)).First();

        private static void Give(string type)
        {
            var pos = Player.abstractCreature.pos;
            // "Spear" builds a spear; any other name becomes a plain abstract object of a type
            // with that name.
            AbstractPhysicalObject obj = type == "Spear" ? new AbstractSpear(game.world, null, pos, game.GetNewID(), false)
                : new AbstractPhysicalObject(game.world, new AbstractPhysicalObject.AbstractObjectType(type), null, pos, game.GetNewID());
            Player.room.abstractRoom.AddEntity(obj);
            obj.RealizeInRoom();
            Player.SlugcatGrab(obj.realizedObject, Player.FreeHand());
            Console.WriteLine($"[Host] gave {obj.realizedObject.GetType().Name}");
        }

        private static void Remix(bool build = true)
        {
            // Only a build call initializes the tabs; each item is updated once before it is
            // printed, and scroll box contents are printed one level deeper.
            if (build)
                Plugin.options.Initialize();
            foreach (var tab in Plugin.options.Tabs)
            {
                Console.WriteLine($"[Remix] tab {tab.name}");
                foreach (var item in tab.items)
                {
                    item.Update();
                    Console.WriteLine($"[Remix]   {item}");
                    if (item is OpScrollBox box)
                        foreach (var inner in box.items)
                            Console.WriteLine($"[Remix]     {inner}");
                }
            }
        }

        private static void State()
        {
            var player = Player;
            // Falls back to the first camera's room when no player is realized, so room details
            // still print.
            var room = player?.room ?? game.cameras[0].room;
            Console.WriteLine($"[State] paused {game.paused}, room {room.abstractRoom.name}, gravity {room.gravity}");
            if (player != null)
            {
                var tile = room.GetTilePosition(player.mainBodyChunk.pos);
                Console.WriteLine($"[State] player in {player.room?.abstractRoom.name}, tile {tile.x} {tile.y}, food {player.FoodInStomach}, karma {player.Karma}/{player.KarmaCap}, dead {player.dead}");
                Console.WriteLine($"[State] hands: {string.Join(", ", player.grasps.Select(g => g?.grabbed.GetType().Name ?? "-"))}");
            }
            Console.WriteLine($"[State] objects: {string.Join(", ", room.updateList.GroupBy(o => o.GetType().Name).Select(g => $"{g.Key} x{g.Count()}"))}");
            var leaser = game.cameras[0].spriteLeasers.FirstOrDefault(l => l.drawableObject is PlayerGraphics);
            if (leaser != null)
                Console.WriteLine($"[State] sprites: {string.Join(" ", leaser.sprites.Where(s => s != null).Select(s => s.element.name))}");
            // Reads each glyph ring's private count field by reflection, matching the class by its
            // type name.
            var rings = room.updateList.Where(o => o.GetType().Name == "CircleSymbol").Select(o => o.GetType().GetField("count", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o));
            Console.WriteLine($"[State] glyph rings: {string.Join(" ", rings)}");
            // Lists HUD labels that are visibly drawn (alpha above 0.1), showing empty text as
            // "-".
            var boxes = game.cameras[0].ReturnFContainer("HUD").children.OfType<FLabel>().Where(l => l.alpha > 0.1f).Select(l => l.text);
            if (boxes.Any())
                Console.WriteLine($"[State] warp boxes: {string.Join(", ", boxes.Select(t => t == "" ? "-" : t))}");
            // Prints one fixed pixel of the camera's palette texture, rounded to two decimals.
            var palette = game.cameras[0].paletteTexture.GetPixel(4, 0);
            Console.WriteLine($"[State] palette sample {palette.r:0.00} {palette.g:0.00} {palette.b:0.00}");
        }
    }
}
