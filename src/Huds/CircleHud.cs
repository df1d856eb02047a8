/*
 * Draws one cooldown circle that trails the gravity HUD's anchor point, sliding into its slot and
 * fading in or out. GravityHud owns each instance, calls Show and Hide as slots are taken and
 * freed, and drives Update once per tick and Draw once per frame.
 */
using RWCustom;
using UnityEngine;

namespace TheCosmospectre.Huds;

internal class CircleHud
{
    private GravityHud owner;
    private FSprite circle;
    private FSprite icon;
    private Color color;
    private Vector2 pos;
    private Vector2 lastPos;
    private bool isActive;
    private Vector2 offset;
    /// <summary>
    /// Packs shader inputs into the sprite color: r and g hold CurrentVar, b holds ShowTimer, and a
    /// stays 1.
    /// </summary>
    private Color param = new(1f, 1f, 0f, 1f);

    public float CurrentVar { get => param.r; set => param.r = param.g = value; }
    private float ShowTimer { get => param.b; set => param.b = value; }
    public Vector2 ToOffset { get; set; }

    public CircleHud(GravityHud hud)
    {
        // Bottom-left anchored and drawn at double size through the custom circle shader.
        circle = new("Futile_White")
        {
            anchorX = 0f,
            anchorY = 0f,
            shader = Custom.rainWorld.Shaders["TheCosmospectreCircleHUD"],
            scale = 2f
        };
        icon = new("Futile_White")
        {
            isVisible = false,
            anchorX = 0f,
            anchorY = 0f
        };
        hud.Container.AddChild(icon);
        hud.Container.AddChild(circle);
        owner = hud;
    }

    public void Show(int slot, CdType type)
    {
        // Both fields are set, so a new circle appears in place instead of sliding. Slot 0 sits
        // 280 px right of the anchor, and slot 2 sits at 380.
        ToOffset = offset = (slot * 50 + 280) * Vector2.right;
        color = Plugin.options.visualCol.Get<Color>((int)type);
        isActive = true;
    }

    public void Hide()
    {
        isActive = false;
    }

    public void Update()
    {
        lastPos = pos;
        pos = owner.Pos;
        // Eases 10% of the remaining distance per tick, so circles glide left after RemoveCircle
        // lowers ToOffset.
        offset = Vector2.Lerp(offset, ToOffset, 0.1f);
        // Eases toward 1 when shown and toward 0 when hidden, 20% per tick, so the shader can fade
        // the circle.
        ShowTimer = Mathf.Lerp(ShowTimer, isActive ? 1 : 0, 0.2f);
    }

    public void Draw(float timeStacker)
    {
        circle.SetPosition(Vector2.Lerp(lastPos, pos, timeStacker) + offset);
        // The material is shared through the render layer and may not exist before the first
        // render, so it is only touched when present and when its color differs.
        if (circle._renderLayer?._material is not null && circle._renderLayer._material.GetColor("_Color") != color)
        {
            circle._renderLayer._material.SetColor("_Color", color);
            circle._renderLayer._material.SetColor("_Color_R", color);
        }
        circle.color = param;
    }

    public enum CdType
    {
        Gravity,
        Warp,
        Stop
    }
}
