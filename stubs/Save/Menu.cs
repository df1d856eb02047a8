// Plain stand-in for the game's menus: menu objects, labels and buttons, scenes, slideshows and the character select menu.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;
using UnityEngine;

public partial class ProcessManager
{
    public class ProcessID : ExtEnum<ProcessID>
    {
        public static readonly ProcessID SlugcatSelect = new("SlugcatSelect", true);
        public static readonly ProcessID Game = new("Game", true);
        public static readonly ProcessID SlideShow = new("SlideShow", true);

        public ProcessID(string value, bool register = false) : base(value, register)
        {
        }
    }
}

namespace Menu
{
    /// <summary>
    /// A menu: its pages, each holding menu objects that update every frame.
    /// </summary>
    public class Menu : MainLoopProcess
    {
        public List<Page> pages = new();

        /// <summary>
        /// The process ID goes nowhere in this stub, unlike the game, where a menu passes it on to
        /// its main loop process as that process's ID.
        /// </summary>
        public Menu(ProcessManager manager, ProcessManager.ProcessID ID) : base(manager)
        {
        }

        public string Translate(string text) => manager.rainWorld.inGameTranslator.Translate(text);

        public virtual void Update()
        {
            foreach (var page in pages)
                page.Update();
        }

        public virtual void Singal(MenuObject sender, string message)
        {
        }
    }

    public class MenuObject
    {
        public Menu menu;
        public List<MenuObject> subObjects = new();

        /// <summary>
        /// The owner is not stored here, unlike the game, where every menu object keeps a reference
        /// to the object that owns it.
        /// </summary>
        public MenuObject(Menu menu, MenuObject owner)
        {
            this.menu = menu;
        }

        public virtual void Update()
        {
            foreach (var sub in subObjects.ToList())
                sub.Update();
        }

        public virtual void RemoveSprites()
        {
            foreach (var sub in subObjects)
                sub.RemoveSprites();
        }

        public void RemoveSubObject(MenuObject obj) => subObjects.Remove(obj);
    }

    public class PositionedMenuObject : MenuObject
    {
        /// <summary>
        /// The position is dropped in this stub, unlike the game, where a positioned menu object
        /// keeps it as its position.
        /// </summary>
        public PositionedMenuObject(Menu menu, MenuObject owner, Vector2 pos) : base(menu, owner)
        {
        }
    }

    public class Page : MenuObject
    {
        /// <summary>
        /// The name and index are dropped here, unlike the game, where a page keeps both.
        /// </summary>
        public Page(Menu menu, MenuObject owner, string name, int index) : base(menu, owner)
        {
        }
    }

    /// <summary>
    /// A text; printed to the console as "[Label] text" whenever its text changes.
    /// </summary>
    public class MenuLabel : PositionedMenuObject
    {
        public FLabel label;

        public MenuLabel(Menu menu, MenuObject owner, string text, Vector2 pos, Vector2 size, bool bigText) : base(menu, owner, pos)
        {
            label = new FLabel(bigText ? "DisplayFont" : "font", null);
            this.text = text;
        }

        public string text
        {
            get => label.text;
            set
            {
                if (label.text != value)
                    Console.WriteLine($"[Label] {value}");
                label.text = value;
            }
        }

        public override void RemoveSprites()
        {
            base.RemoveSprites();
            label.RemoveFromContainer();
        }
    }

    public class RoundedRect : PositionedMenuObject
    {
        public Color borderColor = Color.white;

        public RoundedRect(Menu menu, MenuObject owner, Vector2 pos, Vector2 size) : base(menu, owner, pos)
        {
        }
    }

    /// <summary>
    /// A button with a label and a frame; clicking it sends its signal to the menu.
    /// </summary>
    public class SimpleButton : PositionedMenuObject
    {
        public string signalText;
        public MenuLabel menuLabel;
        public RoundedRect roundedRect;

        public SimpleButton(Menu menu, MenuObject owner, string displayText, string singalText, Vector2 pos, Vector2 size) : base(menu, owner, pos)
        {
            signalText = singalText;
            subObjects.Add(roundedRect = new RoundedRect(menu, this, Vector2.zero, size));
            subObjects.Add(menuLabel = new MenuLabel(menu, this, displayText, Vector2.zero, size, false));
        }
    }

    /// <summary>
    /// A button a player holds for its fill time to send its signal; here the host sends the signal.

    /// </summary>
    public class HoldButton : PositionedMenuObject
    {
        public float fillTime;
        public bool warningMode;
        public MenuLabel menuLabel;

        public HoldButton(Menu menu, MenuObject owner, string displayText, string singalText, Vector2 pos, float fillTime) : base(menu, owner, pos)
        {
            this.fillTime = fillTime;
            subObjects.Add(menuLabel = new MenuLabel(menu, this, displayText, Vector2.zero, new Vector2(110f, 30f), true));
        }

        /// <summary>
        /// Whether it is being held; nothing here holds it.
        /// </summary>
        public bool FillingUp { get; }
    }

    public class MenuScene : PositionedMenuObject
    {
        /// <summary>
        /// Builds nothing in this stub, unlike the game, where a menu scene loads the illustrations
        /// for its scene ID when it is created.
        /// </summary>
        public MenuScene(Menu menu, MenuObject owner, MenuScene.SceneID sceneID) : base(menu, owner, Vector2.zero)
        {
        }

        public class SceneID : ExtEnum<SceneID>
        {
            public SceneID(string value, bool register = false) : base(value, register)
            {
            }
        }
    }

    public class InteractiveMenuScene : MenuScene
    {
        public InteractiveMenuScene(Menu menu, MenuObject owner, MenuScene.SceneID sceneID) : base(menu, owner, sceneID)
        {
        }
    }

    public class MenuDepthIllustration
    {
        public class MenuShader : ExtEnum<MenuShader>
        {
            public MenuShader(string value, bool register = false) : base(value, register)
            {
            }
        }
    }

    public class SlideShow
    {
        public class SlideShowID : ExtEnum<SlideShowID>
        {
            public SlideShowID(string value, bool register = false) : base(value, register)
            {
            }
        }
    }

    public static class SpeedRunTimer
    {
        public static string TimeFormat(TimeSpan time) => $"{(int)time.TotalHours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";
    }

    /// <summary>
    /// The character select menu: a page per character in <see cref="slugcatColorOrder"/>, a
    /// continue page for a character with a save, the start button.
    /// </summary>
    public class SlugcatSelectMenu : Menu
    {
        public List<SlugcatStats.Name> slugcatColorOrder = new();
        public Dictionary<SlugcatStats.Name, SaveGameData> saveGameData = new();
        public List<SlugcatPage> slugcatPages = new();
        public HoldButton startButton;
        public int slugcatPageIndex;
        public bool restartChecked;

        public SlugcatSelectMenu(ProcessManager manager) : base(manager, ProcessManager.ProcessID.SlugcatSelect)
        {
            HookChain<On.Menu.SlugcatSelectMenu.orig_ctor, On.Menu.SlugcatSelectMenu.hook_ctor>.Get(static (self, manager) => self.Ctor(manager))(this, manager);
        }

        /// <summary>
        /// The base characters, the expansion's when it is on, then the helper library's characters.
        /// </summary>
        private void Ctor(ProcessManager manager)
        {
            slugcatColorOrder.AddRange(new[] { SlugcatStats.Name.White, SlugcatStats.Name.Yellow, SlugcatStats.Name.Red });

            if (ModManager.MSC)
                slugcatColorOrder.AddRange(new[] { MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer,

                    MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Rivulet, MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Spear, MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Saint });
            slugcatColorOrder.AddRange(SlugBase.SlugBaseCharacter.All().Select(i => i.Name).Where(i => !slugcatColorOrder.Contains(i)));
            pages.Add(new Page(this, null, "main", 0));
            foreach (var name in slugcatColorOrder)
            {
                if (MineForSaveData(manager, name) is SaveGameData data)
                    saveGameData[name] = data;
            }
            for (int i = 0; i < slugcatColorOrder.Count; i++)
            {
                var name = slugcatColorOrder[i];
                SlugcatPage page = saveGameData.ContainsKey(name) ? new SlugcatPageContinue(this, null, i + 1, name) : new SlugcatPageNewGame(this, null, i + 1, name);
                slugcatPages.Add(page);
                pages.Add(page);
            }
            pages[0].subObjects.Add(startButton = new HoldButton(this, pages[0], StartButtonText(), "START", new Vector2(683f, 85f), 40f));
        }

        private string StartButtonText() => Translate(GetSaveGameData(slugcatPageIndex) != null ? "CONTINUE" : "NEW GAME");

        public SlugcatStats.Name colorFromIndex(int index) => slugcatColorOrder[index];

        public SaveGameData GetSaveGameData(int pageIndex) => saveGameData.TryGetValue(colorFromIndex(pageIndex), out var data) ? data : null;

        public override void Update() => HookChain<On.Menu.SlugcatSelectMenu.orig_Update, On.Menu.SlugcatSelectMenu.hook_Update>.Get(static self => self.UpdateBody())(this);

        private void UpdateBody() => base.Update();

        /// <summary>
        /// NEXT and PREV turn the page, START asks for the game.
        /// </summary>
        public override void Singal(MenuObject sender, string message) => HookChain<On.Menu.SlugcatSelectMenu.orig_Singal, On.Menu.SlugcatSelectMenu.hook_Singal>.Get(static (self, sender, message) => self.SingalBody(message))(this, sender, message);

        private void SingalBody(string message)
        {
            if (message == "NEXT" || message == "PREV")
            {
                slugcatPageIndex = (slugcatPageIndex + (message == "NEXT" ? 1 : slugcatColorOrder.Count - 1)) % slugcatColorOrder.Count;
                UpdateSelectedSlugcatInMiscProg();
            }
            else if (message == "START")
                manager.RequestMainProcessSwitch(ProcessManager.ProcessID.Game, 1f);
        }

        /// <summary>
        /// Called when the selected page changes: the start button follows the page's save.
        /// </summary>
        public void UpdateSelectedSlugcatInMiscProg() => HookChain<On.Menu.SlugcatSelectMenu.orig_UpdateSelectedSlugcatInMiscProg, On.Menu.SlugcatSelectMenu.hook_UpdateSelectedSlugcatInMiscProg>
            .Get(static self => self.startButton.menuLabel.text = self.StartButtonText())(this);

        /// <summary>
        /// The menu's summary of a character's save: from the current save state, or mined from the stored save string.
        /// </summary>
        public static SaveGameData MineForSaveData(ProcessManager manager, SlugcatStats.Name slugcat) => HookChain<On.Menu.SlugcatSelectMenu.orig_MineForSaveData, On.Menu.SlugcatSelectMenu.hook_MineForSaveData>
            .Get(static (manager, slugcat) => MineBody(manager, slugcat))(manager, slugcat);

        private static SaveGameData MineBody(ProcessManager manager, SlugcatStats.Name slugcat)
        {
            var progression = manager.rainWorld.progression;
            if (progression.currentSaveState is SaveState state && state.saveStateNumber == slugcat)
                return new SaveGameData
                {
                    shelterName = state.denPosition, cycle = state.cycleNumber, gameTimeAlive = state.totTime, gameTimeDead = state.deathTime,
                    altEnding = state.deathPersistentSaveData.altEnding
                };
            foreach (var line in progression.GetProgLinesFromMemory())
            {
                var parts = line.Split("<progDivB>");
                if (parts.Length != 2 || parts[0] != "SAVE STATE" || BackwardsCompatibilityRemix.ParseSaveNumber(parts[1]) != slugcat)
                    continue;
                var found = SaveStateMiner.Mine(manager.rainWorld, parts[1], new List<SaveStateMiner.Target>
                {
                    new("DENPOS", "<svB>", "<svA>", 20), new("CYCLENUM", "<svB>", "<svA>", 50),
                    new("TOTTIME", "<svB>", "<svA>", 50), new("DEATHTIME", "<svB>", "<svA>", 50)
                }).ToDictionary(i => i.name, i => i.data);
                int Number(string name) => found.TryGetValue(name, out var text) && int.TryParse(text, out int n) ? n : 0;
                return new SaveGameData
                {
                    shelterName = found.TryGetValue("DENPOS", out var den) ? den : "", cycle = Number("CYCLENUM"),
                    gameTimeAlive = Number("TOTTIME"), gameTimeDead = Number("DEATHTIME"),
                    altEnding = parts[1].Contains("<dpA>ALTENDING<dpA>")
                };
            }
            return null;
        }

        public class SaveGameData
        {
            public string shelterName;
            public int cycle;
            public int gameTimeAlive;

            public int gameTimeDead;
            public bool altEnding;
        }

        public class SlugcatPage : Page
        {
            public SlugcatStats.Name slugcatNumber;
            public MenuScene slugcatImage;
            public Vector2 imagePos;
            public float slugcatDepth;
            public Vector2 sceneOffset;

            public SlugcatPage(Menu menu, MenuObject owner, int pageIndex, SlugcatStats.Name slugcatNumber) : base(menu, owner, "Slugcat_Page_" + slugcatNumber, pageIndex)
            {
                this.slugcatNumber = slugcatNumber;
            }

            /// <summary>
            /// The character's picture: its alternate ending scene after that ending, its own scene otherwise.
            /// </summary>
            protected void AddImage(bool altEnding)
            {
                if (altEnding)
                {
                    AddAltEndingImage();
                    return;
                }
                imagePos = new Vector2(683f, 484f);
                subObjects.Add(slugcatImage = new InteractiveMenuScene(menu, this, new MenuScene.SceneID("Slugcat_" + slugcatNumber)));
            }

            public void AddAltEndingImage() => HookChain<On.Menu.SlugcatSelectMenu.SlugcatPage.orig_AddAltEndingImage, On.Menu.SlugcatSelectMenu.SlugcatPage.hook_AddAltEndingImage>.Get(static self =>
            {
                self.imagePos = new Vector2(683f, 484f);
                self.subObjects

.Add(self.slugcatImage = new InteractiveMenuScene(self.menu, self, new MenuScene.SceneID("AltEnd_" + self.slugcatNumber)));
            })(this);
        }

        public class SlugcatPageNewGame : SlugcatPage
        {
            public SlugcatPageNewGame(Menu menu, MenuObject owner, int pageIndex, SlugcatStats.Name slugcatNumber) : base(menu, owner, pageIndex, slugcatNumber)
            {
                AddImage(false);
            }
        }

        /// <summary>
        /// The page of a character with a save: the region and cycle of the save under the picture.
        /// </summary>
        public class SlugcatPageContinue : SlugcatPage
        {
            public SaveGameData saveGameData;
            public MenuLabel regionLabel;

            public SlugcatPageContinue(Menu menu, MenuObject owner, int pageIndex, SlugcatStats.Name slugcatNumber) : base(menu, owner, pageIndex, slugcatNumber)
            {
                saveGameData = (menu as SlugcatSelectMenu).saveGameData[slugcatNumber];
                AddImage(saveGameData.altEnding);
                string text = saveGameData.shelterName is { Length: > 2 } den ? menu.Translate(Region.GetRegionFullName(den[..2], slugcatNumber)) : "";
                if (text.Length > 0)
                {
                    text += " - " + menu.Translate("Cycle") + " " + saveGameData.cycle;
                    if (ModManager.MMF)
                        text += " (" + SpeedRunTimer.TimeFormat(TimeSpan.FromSeconds(saveGameData.gameTimeAlive + saveGameData.gameTimeDead)) + ")";
                }
                subObjects.Add(regionLabel = new MenuLabel(menu, this, text, new Vector2(683f, 200f), new Vector2(200f, 30f), true));
            }
        }
    }
}

namespace On.Menu
{
    public static class SlugcatSelectMenu
    {
        public delegate void orig_ctor(global::Menu.SlugcatSelectMenu self, global::ProcessManager manager);
        public delegate void hook_ctor(orig_ctor orig, global::Menu.SlugcatSelectMenu self, global::ProcessManager manager);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }

        public delegate void orig_Singal(global::Menu.SlugcatSelectMenu self, global::Menu.MenuObject sender, string message);
        public delegate void hook_Singal(orig_Singal orig, global::Menu.SlugcatSelectMenu self, global::Menu.MenuObject sender, string message);
        public static event hook_Singal Singal { add => HookChain<orig_Singal, hook_Singal>.Add(value); remove => HookChain<orig_Singal, hook_Singal>.Remove(value); }

        public delegate void orig_Update(global::Menu.SlugcatSelectMenu self);
        public delegate void hook_Update(orig_Update orig, global::Menu.SlugcatSelectMenu self);
        public static event hook_Update Update { add => HookChain<orig_Update, hook_Update>.Add(value); remove => HookChain<orig_Update, hook_Update>.Remove(value); }

        public delegate void orig_UpdateSelectedSlugcatInMiscProg(global::Menu.SlugcatSelectMenu self);
        public delegate void hook_UpdateSelectedSlugcatInMiscProg(orig_UpdateSelectedSlugcatInMiscProg orig, global::Menu.SlugcatSelectMenu self);
        public static event hook_UpdateSelectedSlugcatInMiscProg UpdateSelectedSlugcatInMiscProg { add => HookChain<orig_UpdateSelectedSlugcatInMiscProg, hook_UpdateSelectedSlugcatInMiscProg>.Add(value); remove => HookChain<orig_UpdateSelectedSlugcatInMiscProg, hook_UpdateSelectedSlugcatInMiscProg>.Remove(value); }

        public delegate global::Menu.SlugcatSelectMenu.SaveGameData orig_MineForSaveData(global::ProcessManager manager, global::SlugcatStats.Name slugcat);
        public delegate global::Menu.SlugcatSelectMenu.SaveGameData hook_MineForSaveData(orig_MineForSaveData orig, global::ProcessManager manager, global::SlugcatStats.Name slugcat);
        public static event hook_MineForSaveData MineForSaveData { add => HookChain<orig_MineForSaveData, hook_MineForSaveData>.Add(value); remove => HookChain<orig_MineForSaveData, hook_MineForSaveData>.Remove(value); }

        public static class SlugcatPage
        {
            public delegate void orig_AddAltEndingImage(global::Menu.SlugcatSelectMenu.SlugcatPage self);
            public delegate void hook_AddAltEndingImage(orig_AddAltEndingImage orig, global::Menu.SlugcatSelectMenu.SlugcatPage self);
            public static event hook_AddAltEndingImage AddAltEndingImage { add => HookChain<orig_AddAltEndingImage, hook_AddAltEndingImage>.Add(value); remove => HookChain<orig_AddAltEndingImage, hook_AddAltEndingImage>.Remove(value); }
        }
    }
}
