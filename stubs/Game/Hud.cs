// Plain stand-in for the game's HUD: its parts, the food meter, the rain meter, the map and the text prompt that prints its messages.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;
using UnityEngine;

namespace HUD
{
    public class HUD
    {
        public FContainer[] fContainers;
        public RainWorld rainWorld;
        public object owner;
        public List<HudPart> parts = new();
        public FoodMeter foodMeter;
        public TextPrompt textPrompt;
        public RainMeter rainMeter;
        public Map map;

        public HUD(FContainer[] fContainers, RainWorld rainWorld, object owner)
        {
            this.fContainers = fContainers;
            this.rainWorld = rainWorld;
            this.owner = owner;
        }

        public void AddPart(HudPart part) => parts.Add(part);

        /// <summary>
        /// The game's single-player HUD builds more parts, such as the karma meter and the map;
        /// this stub adds only the text prompt, food meter and rain meter.
        /// </summary>
        public void InitSinglePlayerHud(RoomCamera cam) => HookChain<On.HUD.HUD.orig_InitSinglePlayerHud, On.HUD.HUD.hook_InitSinglePlayerHud>.Get(static (self, cam) =>
        {
            self.AddPart(self.textPrompt = new TextPrompt(self));
            self.AddPart(self.foodMeter = new FoodMeter(self));
            self.AddPart(self.rainMeter = new RainMeter(self));
        })(this, cam);

        public void ResetMap(Map.MapData mapData)
        {
            parts.Remove(map);
            // The map data is passed in, but the stub's Map constructor ignores it, unlike the
            // game's map, which is built from that data.
            AddPart(map = new Map(this, mapData));
        }

        public void Update()
        {
            foreach (var part in parts.ToList())
                part.Update();
            parts.RemoveAll(p => p.slatedForDeletion);
        }

        public void Draw(float timeStacker)
        {
            foreach (var part in parts.ToList())
                part.Draw(timeStacker);
        }
    }

    public class HudPart
    {
        public HUD hud;
        public bool slatedForDeletion;

        public HudPart(HUD hud)
        {
            this.hud = hud;
        }

        public virtual void Update()
        {
        }

        public virtual void Draw(float timeStacker)
        {
        }

        public virtual void ClearSprites()
        {
        }
    }

    public class FoodMeter : HudPart
    {
        public Vector2 pos = new Vector2(50f, 40f);
        public List<FoodMeter.MeterCircle> pupBars = new();
        public int showCount;

        public FoodMeter(HUD hud) : base(hud)
        {
        }

        public class MeterCircle
        {
            public Vector2 pos;
        }
    }

    public class RainMeter : HudPart
    {
        public bool halfTimeShown;

        public RainMeter(HUD hud) : base(hud)
        {
        }

        /// <summary>
        /// Nothing is drawn after the hook chain here, while the game's rain meter draws its cycle
        /// display.
        /// </summary>
        public override void Draw(float timeStacker) => HookChain<On.HUD.RainMeter.orig_Draw, On.HUD.RainMeter.hook_Draw>.Get(static (self, timeStacker) => { })(this, timeStacker);
    }

    public class Map : HudPart
    {
        public Map(HUD hud, Map.MapData mapData) : base(hud)
        {
        }

        public class MapData
        {
            public MapData(World world, RainWorld rainWorld)
            {
            }
        }
    }

    /// <summary>
    /// Shows its messages one after another, each for its time after its wait; each is printed as it appears.
    /// </summary>
    public class TextPrompt : HudPart
    {
        public List<TextPrompt.Message> messages = new();
        public bool gameOverMode;
        public SubregionTracker subregionTracker = new SubregionTracker();
        private int counter;
        private bool shown;

        public TextPrompt(HUD hud) : base(hud)
        {
        }

        public void AddMessage(string text, int wait, int time, bool darken, bool hideHud) => messages.Add(new TextPrompt.Message(text, wait, time, darken, hideHud));

        public override void Update()
        {
            if (messages.Count == 0)
                return;
            var message = messages[0];
            counter++;
            if (!shown && counter > message.wait)
            {
                shown = true;
                // The message goes to the console instead of being drawn on screen as in the game.
                Console.WriteLine($"[Prompt] {message.text}");
            }
            if (counter > message.wait + message.time)
            {
                messages.RemoveAt(0);
                counter = 0;
                shown = false;
            }
        }

        public class Message
        {
            public string text;
            public int wait;
            public int time;

            /// <summary>
            /// The darken and hideHud arguments are dropped here, while the game's message keeps
            /// them.
            /// </summary>
            public Message(string text, int wait, int time, bool darken, bool hideHud)
            {
                this.text = text;
                this.wait = wait;
                this.time = time;

            }
        }
    }

    public class SubregionTracker
    {
        public int lastShownRegion;
    }
}
