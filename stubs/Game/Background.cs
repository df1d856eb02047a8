// Plain stand-in for the game's room backgrounds: a scene of drawable elements, the above-the-clouds view and flat illustrations.
using System.Collections.Generic;
using System.IO;
using MonoMod.RuntimeDetour;
using UnityEngine;

/// <summary>
/// A room's background: its elements are added to the room, so the camera draws them every frame.
/// </summary>
public class BackgroundScene : UpdatableAndDeletable
{
    public List<BackgroundScene.BackgroundSceneElement> elements = new();

    public BackgroundScene(Room room)
    {
        this.room = room;
    }

    public void AddElement(BackgroundScene.BackgroundSceneElement element)
    {
        elements.Add(element);
        room.AddObject(element);
    }

    /// <summary>
    /// An element at a depth: the deeper it is, the less it moves with the camera.
    /// </summary>
    public class BackgroundSceneElement : UpdatableAndDeletable, IDrawable
    {
        public Vector2 pos;
        public float depth;

        public BackgroundSceneElement(BackgroundScene scene, Vector2 pos, float depth)
        {
            this.pos = pos;
            this.depth = depth;
        }

        protected virtual string ElementName => "Futile_White";

        public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            sLeaser.sprites = new[] { new FSprite(ElementName) };
        }

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
            => HookChain<On.BackgroundScene.BackgroundSceneElement.orig_DrawSprites, On.BackgroundScene.BackgroundSceneElement.hook_DrawSprites>.Get(static (self, sLeaser, rCam, timeStacker, camPos) => self.DrawElement(sLeaser, rCam, timeStacker, camPos))(this, sLeaser, rCam, timeStacker, camPos);

        protected virtual void DrawElement(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            foreach (var sprite in sLeaser.sprites)
                sprite.SetPosition(pos - camPos / Mathf.Max(1f, depth));
            if (slatedForDeletetion || room != rCam.room)
                sLeaser.CleanSpritesAndRemove();
        }

        public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
        }

        public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            newContatiner ??= rCam.ReturnFContainer("Background");
            foreach (var sprite in sLeaser.sprites)
            {
                sprite.RemoveFromContainer();
                newContatiner.AddChild(sprite);
            }
        }
    }

    /// <summary>
    /// A flat picture fixed on the screen at its position, with its alpha. Its image is
    /// illustrations/NAME.png when the asset look-up finds one, else a plain white element.
    /// </summary>
    public class Simple2DBackgroundIllustration : BackgroundSceneElement
    {
        public string illustrationName;
        public float alpha = 1f;

        public Simple2DBackgroundIllustration(BackgroundScene scene, string illustrationName, Vector2 pos) : base(scene, pos, 1f)
        {
            this.illustrationName = illustrationName;
        }

        protected override string ElementName
        {
            get
            {
                var image = "illustrations/" + illustrationName;
                if (!File.Exists(AssetManager.ResolveFilePath(image + ".png")))
                    return base.ElementName;
                Futile.atlasManager.LoadImage(image);
                return image;
            }
        }

        protected override void DrawElement(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            foreach (var sprite in sLeaser.sprites)
            {
                sprite.SetPosition(pos);
                sprite.alpha = alpha;
            }
            if (slatedForDeletetion || room != rCam.room)
                sLeaser.CleanSpritesAndRemove();
        }
    }
}

/// <summary>
/// The sky above the clouds: a night sky, distant buildings, lightning and clouds.
/// </summary>
public class AboveCloudsView : BackgroundScene
{
    public BackgroundScene.Simple2DBackgroundIllustration nightSky;

    public AboveCloudsView(Room room, RoomSettings.RoomEffect effect) : base(room)
    {
        HookChain<On.AboveCloudsView.orig_ctor, On.AboveCloudsView.hook_ctor>.Get(static (self, room, effect) => self.Build(effect))(this, room, effect);
    }

    /// <summary>
    /// The room effect passed in is ignored here and the view is always the same fixed layout of
    /// sky, buildings, lightning and clouds, unlike the game's AboveCloudsView, which builds its
    /// view from the room effect it is given.
    /// </summary>
    private void Build(RoomSettings.RoomEffect effect)
    {
        nightSky
 = new BackgroundScene.Simple2DBackgroundIllustration(this, "AboveCloudsNightSky", new Vector2(683f, 384f));
        AddElement(nightSky);
        for (int i = 0; i < 3; i++)
            AddElement(new AboveCloudsView.DistantBuilding(this, new Vector2(300f + 400f * i, 300f), 10f + 5f * i));
        AddElement(new AboveCloudsView.DistantLightning(this, new Vector2(900f, 500f), 40f));
        for (int i = 0; i < 4; i++)
            AddElement(new AboveCloudsView.Cloud(this, new Vector2(683f, 100f + 60f * i), 2f + i));
    }

    public class DistantBuilding : BackgroundScene.BackgroundSceneElement
    {
        public bool useNonMultiplyShader;

        public DistantBuilding(AboveCloudsView scene, Vector2 pos, float depth) : base(scene, pos, depth)
        {
        }
    }

    /// <summary>
    /// Flickers: its alpha is random each frame, now and then a flash.
    /// </summary>
    public class DistantLightning : BackgroundScene.BackgroundSceneElement
    {
        public DistantLightning(AboveCloudsView scene, Vector2 pos, float depth) : base(scene, pos, depth)
        {
        }

        protected override void DrawElement(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            base.DrawElement(sLeaser, rCam, timeStacker, camPos);
            foreach (var sprite in sLeaser.sprites)
                sprite.alpha = Random.value < 0.05f ? 1f : 0f;
        }
    }

    public class Cloud : BackgroundScene.BackgroundSceneElement
    {
        public Cloud(AboveCloudsView scene, Vector2 pos, float depth) : base(scene, pos, depth)
        {
        }
    }
}

namespace On
{
    public static class BackgroundScene
    {
        public static class BackgroundSceneElement
        {
            public delegate void orig_DrawSprites(global::BackgroundScene.BackgroundSceneElement self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, float timeStacker, UnityEngine.Vector2 camPos);
            public delegate void hook_DrawSprites(orig_DrawSprites orig, global::BackgroundScene.BackgroundSceneElement self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, float timeStacker, UnityEngine.Vector2 camPos);
            public static event hook_DrawSprites DrawSprites { add => HookChain<orig_DrawSprites, hook_DrawSprites>.Add(value); remove => HookChain<orig_DrawSprites, hook_DrawSprites>.Remove(value); }
        }
    }

    public static class AboveCloudsView
    {
        public delegate void orig_ctor(global::AboveCloudsView self, global::Room room, global::RoomSettings.RoomEffect effect);
        public delegate void hook_ctor(orig_ctor orig, global::AboveCloudsView self, global::Room room, global::RoomSettings.RoomEffect effect);
        public static event hook_ctor ctor { add => HookChain<orig_ctor, hook_ctor>.Add(value); remove => HookChain<orig_ctor, hook_ctor>.Remove(value); }
    }
}
