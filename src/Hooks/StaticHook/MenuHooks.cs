/*
 * Extends the slugcat select menu for Plugin.TheCosmospectre. The constructor hook creates one
 * static SlugcatSelectMenuEx when that slugcat has save data, and the Update, Singal and
 * UpdateSelectedSlugcatInMiscProg hooks run vanilla code first and then forward to it. On a page
 * with an alternate ending, a timeline button cycles CurrentName through the menu's slugcat order.
 * Each press relabels the region and the start button depending on whether the saved shelter's
 * region belongs to the chosen timeline. A vanilla region outside that timeline's story regions
 * switches the menu into an unstable-warp mode with a scrambling region name and a pulsing
 * warning. The slugcat's alternate-ending image is also replaced by a custom scene.
 */
using System.Linq;
using System.Text;
using Menu;
using MoreSlugcats;
using RWCustom;
using SlugBase;
using SlugBase.Features;
using UnityEngine;
using static TheCosmospectre.Hooks.PlayerHooks;

namespace TheCosmospectre.Hooks.StaticHook
{
    internal static class MenuHooks
    {
        /// <summary>
        /// Per-menu state for the extra timeline controls. The menu is held through a weak
        /// reference so this object does not keep a closed menu alive. PostCtor, Signal,
        /// UpdateSlugcat and most of Update return at once when the menu has been collected.
        /// </summary>
        public class SlugcatSelectMenuEx
        {
            /// <summary>
            /// Character pool for scrambled region names; BuildRandom and ReplaceSingle pick from
            /// it by a uniform random index.
            /// </summary>
            const string raw = "$%&^!@#*?~|\\`/><-+=QWERTYUIOPASDFGHJKLZXCBVNMqwertyuiopasdfghjklzxcvbnm1234567890()";

            SimpleButton timeLineButton;
            MenuLabel randomWarningText;
            readonly System.WeakReference<SlugcatSelectMenu> menuRef;
            /// <summary>
            /// isUnknownRegion is fixed in PostCtor from the timeline current at construction;
            /// isRandomRegion is set by each OPEN_TIMELINE signal and switches Update into the
            /// unstable-warp display.
            /// </summary>
            bool isUnknownRegion = false, isRandomRegion = false;

            /// <summary>
            /// randomCounter counts frames until one or two characters are swapped;
            /// allRandomCounter counts frames until the whole string is rebuilt.
            /// </summary>
            int randomCounter = 0, allRandomCounter = 0;
            string randomRegion = "";

            /// <summary>
            /// Fade level and pulse phase of the warning label; both reset to zero whenever random
            /// mode is off.
            /// </summary>
            float randomWarningTextAlpha = 0f;
            int randomWarningTextCounter = 0;

            public SlugcatSelectMenuEx(SlugcatSelectMenu self)
            {
                menuRef = new(self);
            }

            /// <summary>
            /// Must run right after construction. The region code is the first two characters of
            /// the saved shelter name. A region whose full name under CurrentName comes back as
            /// "Unknown Region" disables the unstable-warp check in Signal.
            /// </summary>
            public void PostCtor()
            {
                if (!menuRef.TryGetTarget(out var self))
                    return;

                // First throws if no page has this slugcat; a page that is not a continue page
                // leaves isUnknownRegion false.
                if (self.slugcatPages.First(i => i.slugcatNumber == Plugin.TheCosmospectre)
                        is SlugcatSelectMenu.SlugcatPageContinue page)
                    isUnknownRegion = Region.GetRegionFullName(page.saveGameData.shelterName[..2], CurrentName) == "Unknown Region";
            }

            public void Update()
            {
                // Fades the timeline button in before the menu check. Each frame alpha moves 6% of
                // the way to 0.8, for example from 0 to 0.048 to about 0.093, and stops once it
                // reaches 0.75; the border's blue channel follows the alpha.
                if (timeLineButton != null && timeLineButton.menuLabel.label.alpha < 0.75f)
                {
                    timeLineButton.menuLabel.label.alpha = Mathf.Lerp(timeLineButton.menuLabel.label.alpha, 0.8f, 0.06f);
                    timeLineButton.roundedRect.borderColor = new(0, 0, timeLineButton.menuLabel.label.alpha);
                }

                if (!menuRef.TryGetTarget(out var self))
                    return;

                if (isRandomRegion)
                {
                    // Both timers count down to zero and stay there until reset.
                    if (randomCounter > 0) randomCounter--;
                    if (allRandomCounter > 0) allRandomCounter--;
                    // Range(1, 5) gives 1 to 4, so the full string is rebuilt every 40, 80, 120 or
                    // 160 frames; resetting randomCounter makes the label refresh on that same
                    // frame.
                    if (allRandomCounter == 0)
                    {
                        randomCounter = 0;
                        allRandomCounter = UnityEngine.Random.Range(1, 5) * 40;
                        randomRegion = BuildRandom();
                    }
                    if (randomCounter == 0)
                    {
                        // Between rebuilds the label changes every 2 to 6 frames, because the
                        // upper bound of the integer Range is exclusive.
                        randomCounter = UnityEngine.Random.Range(2, 7);

                        var page = 
                            self.slugcatPages.First(i => i.slugcatNumber == Plugin.TheCosmospectre)
                                as SlugcatSelectMenu.SlugcatPageContinue;

                        // ReplaceSingle rewrites randomRegion through ref, so swaps pile up until
                        // the next rebuild replaces the whole string.
                        string label = ReplaceSingle(ref randomRegion) + " - " + self.Translate("Cycle") + " " + page.saveGameData.cycle;
                        if (ModManager.MMF)
                        {
                            var t = System.TimeSpan.FromSeconds(page.saveGameData.gameTimeAlive + page.saveGameData.gameTimeDead);
                            label += " (" + SpeedRunTimer.TimeFormat(t) + ")";
                        }
                        page.regionLabel.text = label;
                    }

                    // Set on every frame in random mode, so the 80-frame warning fill overrides
                    // whatever the vanilla update chose.
                    self.startButton.warningMode = true;
                    self.startButton.fillTime = 80f; // custom fill time

                    if (self.startButton.FillingUp)
                    {
                        randomWarningTextCounter++;
                        // The alpha eases in while the start button fills and out when it stops;
                        // the counter drives the 40-frame pulse.
                        randomWarningTextAlpha = Custom.LerpAndTick(randomWarningTextAlpha, 1f, 0.08f, 0.025f);
                    }
                    else
                    {
                        randomWarningTextCounter--;
                        randomWarningTextAlpha = Custom.LerpAndTick(randomWarningTextAlpha, 0f, 0.08f, 0.025f);
                    }

                    if (randomWarningText != null)
                    {
                        // Both curves run one period per 40 counter steps. Alpha swings between
                        // 0.4 and 1.0 of the fade level, and the color weight is the squared
                        // 0-to-1 sine. At counter 10 the text is white at full alpha; at counter
                        // 30 it is red at 0.4.
                        randomWarningText.label.alpha = (0.7f + 0.3f * Mathf.Sin((randomWarningTextCounter / 40f) * Mathf.PI * 2f)) * randomWarningTextAlpha;
                        randomWarningText.label.color = Color.Lerp(Color.red, Color.white, Mathf.Pow(0.5f + 0.5f * Mathf.Sin((randomWarningTextCounter / 40f) * Mathf.PI * 2f), 2f));
                    }
                }
                else
                {
                    if (randomWarningText != null)
                    {
                        randomWarningText.label.alpha = 0f;
                        randomWarningText.label.color = Color.white;
                    }
                    // Outside random mode the start button mirrors the restart checkbox: warning
                    // mode with a 120-frame fill when checked, otherwise a 40-frame fill.
                    self.startButton.warningMode = self.restartChecked;
                    self.startButton.fillTime = self.startButton.warningMode ? 120 : 40;

                    randomWarningTextCounter = 0;
                    randomWarningTextAlpha = 0f;
                }
            }

            string BuildRandom()
            {
                // The integer Range excludes its upper bound, so every name is 8 characters long.
                int length = UnityEngine.Random.Range(8, 9);

                StringBuilder sb = new(length);

                for (int i = 0; i < length; i++)
                    sb.Append(raw[UnityEngine.Random.Range(0, raw.Length)]);

                return sb.ToString();
            }

            string ReplaceSingle(ref string str)
            {
                // Swaps one or two characters. The same index can be chosen twice and the new
                // character can equal the old one; the string length never changes.
                int randomCount = UnityEngine.Random.Range(1, 3);

                for (int i = 0; i < randomCount; i++)
                {
                    int index = UnityEngine.Random.Range(0, str.Length);

                    str = str.Remove(index, 1).Insert(index, $"{raw[UnityEngine.Random.Range(0, raw.Length)]}");
                }

                return str;
            }

            public void Signal(MenuObject sender, string message)
            {
                if (!menuRef.TryGetTarget(out var self))
                    return;

                if (message == "OPEN_TIMELINE")
                {
                    // Advances CurrentName to the next entry of slugcatColorOrder, wrapping from
                    // the last entry to the first. If CurrentName is not in the list, IndexOf
                    // gives -1 and the first entry is chosen; the setter ignores a null or
                    // unchanged name.
                    CurrentName = self.slugcatColorOrder[self.slugcatColorOrder.IndexOf(CurrentName) == self.slugcatColorOrder.Count - 1 ? 0 : self.slugcatColorOrder.IndexOf(CurrentName) + 1];

                    timeLineButton.menuLabel.text = self.Translate(SlugcatStats.getSlugcatName(CurrentName));

                    var page = 
                        self.slugcatPages.First(i => i.slugcatNumber == Plugin.TheCosmospectre)
                            as SlugcatSelectMenu.SlugcatPageContinue;

                    // Shelter names of two characters or fewer skip relabeling entirely.
                    if (page.saveGameData.shelterName is string region 
                        && region.Length > 2)
                    {
                        string regionStr = Region.GetRegionFullName(page.saveGameData.shelterName[..2], CurrentName);

                        // For a SlugBase character with a WorldState feature, the story-region
                        // check uses the first world state whose index is not -1 instead of the
                        // character itself.
                        var testslug = CurrentName;
                        if (SlugBaseCharacter.TryGet(testslug, out var slugbase) && GameFeatures.WorldState.TryGet(slugbase, out var worldState))
                            testslug = worldState.First(i => i.index != -1);

                        Plugin.Log("Now world name : " + testslug);

                        // Unstable warp is chosen only when the region was known at menu
                        // construction, is a vanilla region, and is not among the story regions of
                        // that world state.
                        if (!isUnknownRegion 
                            && TimeLineHooks.GetVanillaRegions().Contains(page.saveGameData.shelterName[..2])
                            && !SlugcatStats.getSlugcatStoryRegions(testslug).Contains(page.saveGameData.shelterName[..2]))
                        {
                            isRandomRegion = true;
                            randomCounter = UnityEngine.Random.Range(2, 7);
                            allRandomCounter = UnityEngine.Random.Range(1, 5) * 40;
                            // The scrambled string doubles as the label text, so the cycle suffix
                            // below is still appended.
                            regionStr = randomRegion = BuildRandom();

                            self.startButton.menuLabel.text = self.Translate("UNSTABLE WARP");
                        }
                        else
                        {
                            isRandomRegion = false;

                            // TIME WARP marks a timeline other than LastCurrentName; picking the
                            // same one again shows CONTINUE.
                            if (LastCurrentName != CurrentName)
                                self.startButton.menuLabel.text = self.Translate("TIME WARP");
                            else
                                self.startButton.menuLabel.text = self.Translate("CONTINUE");
                        }

                        // An empty region name leaves the label empty, without the cycle and timer
                        // suffix.
                        if (regionStr.Length > 0)
                        {
                            regionStr = self.Translate(regionStr);
                            regionStr += " - " + self.Translate("Cycle") + " " + page.saveGameData.cycle;
                            if (ModManager.MMF)
                            {
                                var t = System.TimeSpan.FromSeconds(page.saveGameData.gameTimeAlive + page.saveGameData.gameTimeDead);
                                regionStr += " (" + SpeedRunTimer.TimeFormat(t) + ")";
                            }
                        }

                        page.regionLabel.text = regionStr;
                    }
                }
            }

            /// <summary>
            /// Runs after the vanilla selection update. On this slugcat's page with an
            /// alternate-ending save, it adds the timeline button and warning label and returns. On
            /// any other page it removes and nulls both, which the null checks in Update rely on.
            /// </summary>
            public void UpdateSlugcat()
            {
                if (!menuRef.TryGetTarget(out var self))
                    return;

                if (self.colorFromIndex(self.slugcatPageIndex) == Plugin.TheCosmospectre && self.GetSaveGameData(self.slugcatPageIndex) is SlugcatSelectMenu.SaveGameData s && s.altEnding)
                {
                    // The button sits at x 443, raised above the screen's safe offset with 30 as
                    // the minimum, and starts invisible so that Update can fade it in.
                    self.pages[0].subObjects.Add(timeLineButton = new SimpleButton(self, self.pages[0], self.Translate(SlugcatStats.getSlugcatName(CurrentName)),
                        "OPEN_TIMELINE", new Vector2(443f, Mathf.Max(30f, RWCustom.Custom.rainWorld.options.SafeScreenOffset.y)), new Vector2(120f, 40f)));

                    timeLineButton.roundedRect.borderColor = new(0, 0, 0);
                    timeLineButton.menuLabel.label.alpha = 0f;

                    // Update sets this label's alpha every frame, to zero outside random mode.
                    self.pages[0].subObjects.Add(randomWarningText = new MenuLabel(self, self.pages[0], self.Translate("WARNING: Unstable Warp will teleport to random areas!"),
                        new Vector2(533f, RWCustom.Custom.rainWorld.screenSize.y - Mathf.Max(80f, RWCustom.Custom.rainWorld.options.SafeScreenOffset.y)),
                        new Vector2(300f, 80f), true));
                    return;
                }

                if (timeLineButton != null)
                {
                    timeLineButton.RemoveSprites();
                    self.pages[0].RemoveSubObject(timeLineButton);
                }

                if (randomWarningText != null)
                {
                    randomWarningText.RemoveSprites();
                    self.pages[0].RemoveSubObject(randomWarningText);
                }

                timeLineButton = null;
                randomWarningText = null;
            }
        }

        /// <summary>
        /// Single shared extension object. It is replaced whenever a menu with this slugcat's save
        /// data is constructed, and the hooks forward to it only when it is not null.
        /// </summary>
        public static SlugcatSelectMenuEx Instance;
        /// <summary>
        /// Both names start as an unregistered name built from Plugin.ModID.
        /// </summary>
        static SlugcatStats.Name currentName = new(Plugin.ModID, false), lastCurrentName = new(Plugin.ModID, false);

        public static SlugcatStats.Name CurrentName
        {
            get => currentName;
            // Ignores null names, names with a null value, and names equal to the current one.
            set
            {
                if (currentName != value && value != null && value.value != null)
                    currentName = value;
            }
        }

        public static SlugcatStats.Name LastCurrentName
        {
            get => lastCurrentName;
            set
            {
                if (lastCurrentName != value && value != null && value.value != null)
                    lastCurrentName = value;
            }
        }

        public static void OnModsInit()
        {
            On.Menu.SlugcatSelectMenu.ctor += SlugcatSelectMenu_ctor;
            On.Menu.SlugcatSelectMenu.Singal += SlugcatSelectMenu_Singal;
            On.Menu.SlugcatSelectMenu.UpdateSelectedSlugcatInMiscProg += SlugcatSelectMenu_UpdateSelectedSlugcatInMiscProg;
            On.Menu.SlugcatSelectMenu.Update += SlugcatSelectMenu_Update;

            On.Menu.SlugcatSelectMenu.SlugcatPage.AddAltEndingImage += SlugcatPage_AddAltEndingImage;

            Plugin.Log("Menu Hook Loaded");
        }

        /// <summary>
        /// For this slugcat the vanilla image is skipped and an interactive custom scene is placed
        /// instead. The scene offset re-centres a 1366-wide layout; at a screen width of 1920, x
        /// shifts by +277.
        /// </summary>
        static void SlugcatPage_AddAltEndingImage(On.Menu.SlugcatSelectMenu.SlugcatPage.orig_AddAltEndingImage orig, SlugcatSelectMenu.SlugcatPage self)
        {
            if (self.slugcatNumber == Plugin.TheCosmospectre)
            {
                self.imagePos = new Vector2(683f, 484f);
                self.slugcatDepth = 3f;
                self.slugcatImage = new InteractiveMenuScene(self.menu, self, new MenuScene.SceneID("slugcat_cosmo", false));
                self.sceneOffset.x -= (1366f - RWCustom.Custom.rainWorld.options.ScreenSize.x) / 2f;
                self.subObjects.Add(self.slugcatImage);

                return;
            }
            orig.Invoke(self);
        }

        /// <summary>
        /// Vanilla selection logic runs first, then the timeline controls are added or removed for
        /// the newly selected page.
        /// </summary>
        static void SlugcatSelectMenu_UpdateSelectedSlugcatInMiscProg(On.Menu.SlugcatSelectMenu.orig_UpdateSelectedSlugcatInMiscProg orig, SlugcatSelectMenu self)
        {
            orig.Invoke(self);

            Instance?.UpdateSlugcat();
        }

        static void SlugcatSelectMenu_Singal(On.Menu.SlugcatSelectMenu.orig_Singal orig, SlugcatSelectMenu self, MenuObject sender, string message)
        {
            orig.Invoke(self, sender, message);

            if (Instance != null)
                Instance.Signal(sender, message);
            else
                return;
        }

        /// <summary>
        /// Only menus that hold save data for this slugcat get an extension object. PostCtor runs
        /// after the vanilla constructor so the slugcat pages it reads are already built.
        /// </summary>
        static void SlugcatSelectMenu_ctor(On.Menu.SlugcatSelectMenu.orig_ctor orig, SlugcatSelectMenu self, ProcessManager manager)
        {
            orig.Invoke(self, manager);

            if (self.saveGameData.ContainsKey(Plugin.TheCosmospectre))
            {
                Instance = new(self);
                Instance.PostCtor();
            }
        }

        static void SlugcatSelectMenu_Update(On.Menu.SlugcatSelectMenu.orig_Update orig, SlugcatSelectMenu self)
        {
            orig.Invoke(self);

            if (Instance != null)
                Instance.Update();
            else
                return;
        }
    }
}
