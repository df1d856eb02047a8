/*
 * A HUD part that draws a gravity bar next to the food meter, a full-screen warp light, and a pool
 * of three cooldown circles. Each tick, Update reads the owning player's module to track gravity
 * and to decide how long the bar stays visible. Draw then turns that into fade, slide-in and bar
 * width. The warp light brightens while WarpPlayer is set and dims at its last position after it
 * is cleared. GetNewCircle and RemoveCircle move circles between the free queue and the in-use
 * list.
 */
using System.Collections.Generic;
using HUD;
using RWCustom;
using TheCosmospectre.Hooks;
using UnityEngine;

namespace TheCosmospectre.Huds;

internal class GravityHud : HUD.HudPart
{
    private FSprite leftSprite;
    private FSprite rightSprite;
    private FSprite[] mainSprite;

    private Player warpPlayer = null;
    private FSprite lightSprite;

    private Queue<CircleHud> circles = new Queue<CircleHud>();
    private List<CircleHud> useCircles = new List<CircleHud>();

    private int showCounter;
    private float gravity;
    private Vector2 lastPos;
    private float smoothCounter;

    public Player WarpPlayer 
    { 
        get { return warpPlayer; } 
        set
        {
            // Clearing the player stores its last DangerPos, so the light can keep fading at that
            // spot.
            if(value is not null) warpPlayer = value;
            else
            {
                if (warpPlayer is not null) lastPos = warpPlayer.DangerPos;
                warpPlayer = null;
            }
        }
    }

    public float LightTimer { get; set; }

    /// <summary>
    /// Assignments can only raise the counter; Update is what counts it back down.
    /// </summary>
    public int ShowCounter { get => showCounter; set { if (showCounter < value) showCounter = value; } }

    public Vector2 Pos
    {
        get
        {
            var meter = hud.foodMeter;
            // Falls back to a fixed corner when there is no food meter. With pup bars it follows
            // the last one, and otherwise it sits 10 px above the meter.
            if (hud.foodMeter is null) return new(50f, 50f);
            else if ((hud.foodMeter.pupBars?.Count ?? 0) != 0) return hud.foodMeter.pupBars[hud.foodMeter.pupBars.Count - 1].pos;
            else return meter.pos + new Vector2(0f, 10f);
        }
    }

    public FContainer Container => hud.fContainers[1];

    public RainWorldGame Game => hud.rainWorld.processManager.currentMainLoop as RainWorldGame;

    public GravityHud(HUD.HUD hud) : base(hud)
    {
        leftSprite = new("Futile_White")
        {
            width = 2f,
            height = 12f,
            anchorX = 0f
        };
        rightSprite = new("Futile_White")
        {
            width = 2f,
            height = 12f,
            anchorX = 0f
        };
        mainSprite = new[]
        {
            new FSprite("Futile_White")
            {
                width = 250f,
                height = 10f,
                anchorX = 0f,
                alpha = 0.7f,
            },
            new FSprite("Futile_White")
            {
                width = 250f,
                height = 10f,
                alpha = 0.3f,
                anchorX = 0f
            }
        };
        lightSprite = new("Futile_White")
        {
            width = 4000,
            height = 4000,
            shader = Custom.rainWorld.Shaders["TheCosmospectreWarpLight"],
            color = new(0, 0, 0, 0)
        };
        // Later children draw on top, so the 0.3-alpha background bar lies under the 0.7-alpha
        // fill bar.
        Container.AddChild(mainSprite[1]);
        Container.AddChild(mainSprite[0]);
        Container.AddChild(leftSprite);
        Container.AddChild(rightSprite);
        Container.AddChild(lightSprite);

        gravity = Game.cameras[0].room.gravity;
        // At most three circles exist: a fourth GetNewCircle without a RemoveCircle would dequeue
        // from an empty Queue, which throws.
        for (int i = 0; i < 3; i++) circles.Enqueue(new(this));
    }

    public override void Draw(float timeStacker)
    {
        base.Draw(timeStacker);
        var pos = Pos;
        // A smoothed counter of 40 or more gives full opacity. Lower values fade the bar and shift
        // it left by up to 10 px: at value 0.25 the shift is about -8.7 px.
        var value = Mathf.InverseLerp(0f, 40f, smoothCounter - timeStacker);
        pos += new Vector2(Mathf.Pow(1 - value, 0.5f) * -10f, 0f);
        leftSprite.alpha = rightSprite.alpha = value;
        mainSprite[0].alpha = value * 0.7f;
        mainSprite[1].alpha = value * 0.3f;
        leftSprite.SetPosition(pos + new Vector2(0f, 25f));
        rightSprite.SetPosition(pos + new Vector2(270f, 25f));
        for (int i = 0; i < 2; i++) mainSprite[i].SetPosition(pos + new Vector2(10f, 25f));
        // Gravity 0.9 fills the full 250 px and 0.45 gives 125 px. The width eases 3% per frame.
        mainSprite[0].width = Mathf.Lerp(mainSprite[0].width, (gravity / 0.9f) * 250f, 0.03f);

        if(LightTimer > 0f)
        {
            var cam = Game.cameras[0];
            var to = WarpPlayer?.DangerPos ?? lastPos;
            lightSprite.SetPosition(to - cam.pos);
            // Only the top eighth of LightTimer shows: 0.875 maps to 0 and 1 maps to 1 in the red
            // channel the shader reads.
            lightSprite.color = new(Custom.LerpMap(LightTimer, 0.875f, 1f, 0f, 1f), 0f, 0f, 1f);
        }
        foreach (var circle in circles) circle.Draw(timeStacker);
        foreach (var usedCircle in useCircles) usedCircle.Draw(timeStacker);
    }

    public CircleHud GetNewCircle(CircleHud.CdType type)
    {
        var circle = circles.Dequeue();
        // The slot is the current in-use count, so a new circle always lands right of the others.
        circle.Show(useCircles.Count, type);
        useCircles.Add(circle);
        return circle;
    }

    public void RemoveCircle(CircleHud circle)
    {
        if (circle is null) return;
        useCircles.Remove(circle);
        // Closes the gap by moving every circle right of the removed one a slot to the left.
        foreach (var other in useCircles) if (other.ToOffset.x > circle.ToOffset.x) other.ToOffset -= 50f * Vector2.right;
        circle.Hide();
        circles.Enqueue(circle);
    }

    public override void Update()
    {
        base.Update();
        
        if(showCounter > 0) showCounter--;
        if(WarpPlayer is null && LightTimer > 0f)
        {
            // Dims from 1 to 0 over 240 ticks; below it, brightening takes 200 ticks.
            LightTimer -= (0.25f / 60f);
        }
        else if(WarpPlayer is not null && LightTimer < 1f)
        {
            LightTimer += 0.005f;
        }
        smoothCounter = Mathf.Lerp(smoothCounter, showCounter, 0.04f);
        if (hud.owner is Player player && PlayerHooks.modules.TryGetValue(player, out var module))
        {
            // Custom gravity keeps the bar up for 50 ticks, and a gravity change shows it for 30.
            // Because the setter only raises, the food meter's showCount can extend but never
            // shorten this.
            if (module.customGravityEnable) ShowCounter = 50;
            else if (gravity != module.customGravity) ShowCounter = 30;
            gravity = module.customGravity;
            ShowCounter = hud?.foodMeter?.showCount ?? 0;
        }
        foreach (var circle in circles) circle.Update();
        foreach (var circle in useCircles) circle.Update();
    }

    public override void ClearSprites()
    {
        base.ClearSprites();
        leftSprite.RemoveFromContainer();
        rightSprite.RemoveFromContainer();
        mainSprite[0].RemoveFromContainer();
        mainSprite[1].RemoveFromContainer();
    }
}
