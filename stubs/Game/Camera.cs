// Plain stand-in for the game's room camera: sprite leasers for the room's drawables, named containers, the palette and the HUD.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

public class RoomCamera
{
    public RainWorldGame game;
    public Room room;
    public AbstractCreature followAbstractCreature;
    public HUD.HUD hud;
    public List<RoomCamera.SpriteLeaser> spriteLeasers = new();
    public VirtualMicrophone virtualMicrophone = new VirtualMicrophone();
    public float mushroomMode;
    public Texture2D levelTexture = new Texture2D(1, 1);
    public bool applyPosChangeWhenTextureIsLoaded;
    public Texture2D paletteTexture = new Texture2D(32, 8);
    public Texture2D ghostFadeTex = new Texture2D(32, 16);
    public Vector2 pos;
    private readonly Dictionary<string, FContainer> containers = new();

    /// <summary>
    /// The palette is a colour ramp; the ghost fade's rows 8 to 15 are dark blue.
    /// </summary>
    public RoomCamera(RainWorldGame game, int cameraNumber)
    {
        this.game = game;
        foreach (var name in new[] { "Shadows", "BackgroundShortcuts", "Background", "Midground", "Items", "Foreground", "ForegroundLights", "Shortcuts", "Water", "GrabShaders", "Bloom", "HUD", "HUD2" })
            containers[name] = new FContainer();
        for (int x = 0; x < 32; x++)
            for (int y = 0; y < 16; y++)
                ghostFadeTex.SetPixel(x, y, y < 8 ? Color.white : new Color(0.05f, 0.05f, 0.2f));
    }

    public FContainer ReturnFContainer(string layerName) => containers[layerName];

    public RoomPalette currentPalette => new RoomPalette(paletteTexture);

    /// <summary>
    /// Shows the room: one sprite leaser for each of its drawables.
    /// </summary>
    public void MoveCamera(Room newRoom, int camPos)
    {
        foreach (var leaser in spriteLeasers)
            leaser.CleanSpritesAndRemove();
        spriteLeasers.Clear();
        room = newRoom;
        foreach (var drawable in newRoom.drawableObjects.ToList())
            NewObjectInRoom(drawable);
        ApplyFade();
    }

    public void NewObjectInRoom(IDrawable obj)
    {
        if (spriteLeasers.Any(l => l.drawableObject == obj))
            return;
        var leaser = new RoomCamera.SpriteLeaser(obj, this);
        spriteLeasers.Add(leaser);
        obj.ApplyPalette(leaser, this, currentPalette);
    }

    /// <summary>
    /// Always 0 in this stub, unlike the game's RoomCamera, which picks the camera position in the
    /// room that best shows what it follows.
    /// </summary>
    public int GetCameraBestIndex() => 0;

    /// <summary>
    /// This stub only clears the flag, unlike the game's RoomCamera, which also moves the camera to
    /// its new position and applies the loaded level texture.
    /// </summary>
    public void ApplyPositionChange()
    {
        applyPosChangeWhenTextureIsLoaded = false;
    }

    /// <summary>
    /// Follows its creature into the room it is in; updates the HUD.
    /// </summary>
    public void Update()
    {
        var followed = followAbstractCreature?.realizedCreature?.room;
        if (followed != null && followed != room)
            MoveCamera(followed, 0);
        hud?.Update();
    }

    public void DrawUpdate(float timeStacker, float timeSpeed)
    {
        foreach (var leaser in spriteLeasers.ToList())
        {
            leaser.Update(timeStacker, this, pos);
            if (leaser.deleteMeNextFrame)
                spriteLeasers.Remove(leaser);
        }
        hud?.Draw(timeStacker);
    }

    /// <summary>
    /// Writes the room's plain palette (a grey ramp) into the palette texture, then applies it.
    /// </summary>
    public void ApplyFade()
    {
        for (int x = 0; x < 32; x++)
            for (int y = 0; y < 8; y++)
                paletteTexture.SetPixel(x, y, new Color(x / 31f, 0.5f + y / 16f, 1f - x / 62f));
        ApplyPalette();
    }

    public void ApplyPalette() => HookChain<On.RoomCamera.orig_ApplyPalette, On.RoomCamera.hook_ApplyPalette>.Get(static self =>
    {
        foreach (var leaser in self.spriteLeasers)
            leaser.drawableObject.ApplyPalette(leaser, self, self.currentPalette);
    })(this);

    public void FireUpSinglePlayerHUD(Player player)
    {
        hud = new HUD.HUD(new[] { new FContainer(), new FContainer() }, game.rainWorld, player);
        hud.InitSinglePlayerHud(this);
    }

    public class SpriteLeaser
    {
        public IDrawable drawableObject;
        public FSprite[] sprites = new FSprite[0];
        public FContainer[] containers;
        public bool deleteMeNextFrame;

        public SpriteLeaser(IDrawable obj, RoomCamera rCam)
        {
            drawableObject = obj;
            obj.InitiateSprites(this, rCam);
            obj.AddToContainer(this, rCam, null);
        }

        public void Update(float timeStacker, RoomCamera rCam, Vector2 camPos) => HookChain<On.RoomCamera.SpriteLeaser.orig_Update, On.RoomCamera.SpriteLeaser.hook_Update>.Get(static (self, timeStacker, rCam, camPos) => self.drawableObject.DrawSprites(self, rCam, timeStacker, camPos))(this, timeStacker, rCam, camPos);

        public void AddSpritesToContainer(FContainer newContainer, RoomCamera rCam) => drawableObject.AddToContainer(this, rCam, newContainer);

        public void RemoveAllSpritesFromContainer()
        {
            foreach (var sprite in sprites)
                sprite?.RemoveFromContainer();
            foreach (var container in containers ?? new FContainer[0])
                container.RemoveFromContainer();
        }

        public void CleanSpritesAndRemove()
        {
            deleteMeNextFrame = true;
            RemoveAllSpritesFromContainer();
        }
    }
}

public class RoomPalette
{
    public Color blackColor = Color.black;

    /// <summary>
    /// The texture is ignored here and blackColor is always plain black, unlike the game's
    /// RoomPalette, whose colours come from the palette texture.
    /// </summary>
    public RoomPalette(Texture2D texture)
    {
    }

}

/// <summary>
/// Every method is empty in this stub, so no sound is played or tracked, unlike the game's
/// VirtualMicrophone, which plays and manages the sounds heard by the camera.
/// </summary>
public class VirtualMicrophone
{
    public void AllQuiet()
    {
    }

    public void Update()
    {
    }

    public void NewRoom(Room room)
    {
    }
}
