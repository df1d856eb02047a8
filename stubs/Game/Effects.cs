// Plain stand-in for the game's visual effects: explosions and their lights and smoke, shock waves, sparks, drips and bomb fragments.
using System.Linq;
using RWCustom;
using UnityEngine;

/// <summary>
/// Something in a room that is told once about each explosion there.
/// </summary>
public interface IReactToExplosions
{
    void Explosion(Explosion explosion);
}

/// <summary>
/// Holds its values and lasts its life time; what a blast does is up to the explosion the plug-in derives from it.
/// </summary>
public class Explosion : UpdatableAndDeletable
{
    public PhysicalObject sourceObject;
    public Vector2 pos;
    public int lifeTime;
    public float rad;
    public float force;
    public float damage;
    public float stun;
    public float deafen;
    public Creature killTagHolder;
    public float killTagHolderDmgFactor;
    public float minStun;
    public float backgroundNoise;
    public int frame;
    public bool explosionReactorsNotified;

    public Explosion(Room room, PhysicalObject sourceObject, Vector2 pos, int lifeTime, float rad, float force, float damage, float stun, float deafen, Creature killTagHolder, float killTagHolderDmgFactor, float minStun, float backgroundNoise)
    {
        this.room = room;
        this.sourceObject = sourceObject;
        this.pos = pos;
        this.lifeTime = lifeTime;
        this.rad = rad;
        this.force = force;
        this.damage = damage;
        this.stun = stun;
        this.deafen = deafen;
        this.killTagHolder = killTagHolder;
        this.killTagHolderDmgFactor = killTagHolderDmgFactor;
        this.minStun = minStun;
        this.backgroundNoise = backgroundNoise;
    }

    public Vector2 PushAngle(Vector2 source, Vector2 target) => Custom.DirVec(source, target);

    /// <summary>
    /// Here an explosion only counts frames until its life time runs out. Nothing tells the
    /// IReactToExplosions objects in the room, and explosionReactorsNotified stays false. The
    /// game's explosion tells them once and then sets that flag.
    /// </summary>
    public override void Update(bool eu)
    {
        base.Update(eu);
        if (++frame > lifeTime)
            Destroy();
    }


    /// <summary>
    /// A light that flashes up and fades out over its life time.
    /// </summary>
    public class ExplosionLight : LightSource
    {
        public int lifeTime;
        private int life;

        public ExplosionLight(Vector2 pos, float rad, float alpha, int lifeTime, Color lightColor) : base(pos, rad, alpha, lightColor, null)
        {
            this.lifeTime = lifeTime;
        }

        public override void Update(bool eu)
        {
            base.Update(eu);
            alpha *= 1f - 1f / Mathf.Max(1, lifeTime);
            if (++life > lifeTime)
                Destroy();
        }
    }

    /// <summary>
    /// A puff that drifts, slows, turns from its flash colour to its smoke colour and goes.
    /// </summary>
    public class FlashingSmoke : CosmeticSprite
    {
        public float size;
        public Color flashColor;
        public Color smokeColor;
        public int lifeTime;
        private int life;

        public FlashingSmoke(Vector2 pos, Vector2 vel, float size, Color flashColor, Color smokeColor, int lifeTime)
        {
            this.pos = lastPos = pos;
            this.vel = vel;
            this.size = size;
            this.flashColor = flashColor;
            this.smokeColor = smokeColor;
            this.lifeTime = lifeTime;
        }

        public override void Update(bool eu)
        {
            vel *= 0.8f;
            base.Update(eu);
            if (++life > lifeTime)
                Destroy();
        }

        public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => EffectSprite.Init(sLeaser, "Futile_White");

        public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            float t = life / (float)Mathf.Max(1, lifeTime);
            EffectSprite.Draw(sLeaser, Vector2.Lerp(lastPos, pos, timeStacker) - camPos, size * 2f, 1f - t, Color.Lerp(flashColor, smokeColor, t));
            base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
        }
    }
}

/// <summary>
/// A ring that grows to its size and fades over its life time.
/// </summary>
public class ShockWave : CosmeticSprite
{
    public float size;
    public float intensity;
    public int lifeTime;
    public bool highLayer;
    private int life;

    public ShockWave(Vector2 pos, float size, float intensity, int lifeTime, bool highLayer)
    {
        this.pos = lastPos = pos;
        this.size = size;
        this.intensity = intensity;
        this.lifeTime = lifeTime;
        this.highLayer = highLayer;
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        if (++life > lifeTime)
            Destroy();
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => EffectSprite.Init(sLeaser, "Circle20");

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        float t = life / (float)Mathf.Max(1, lifeTime);
        EffectSprite.Draw(sLeaser, pos - camPos, size * t / 10f, intensity * (1f - t), Color.white);
        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
    }

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        => base.AddToContainer(sLeaser, rCam, newContatiner ?? rCam.ReturnFContainer(highLayer ? "HUD" : "Foreground"));
}

/// <summary>
/// A spark that flies, slows and falls, for its standard life time or now and then its exceptional one.
/// </summary>
public class Spark : CosmeticSprite
{
    public Color color;
    public int lifeTime;

    public Spark(Vector2 pos, Vector2 vel, Color color, GraphicsModule lizard, int standardLifeTime, int exceptionalLifeTime)
    {
        this.pos = lastPos = pos;
        this.vel = vel;
        this.color = color;
        lifeTime = Random.value < 0.2f ? exceptionalLifeTime : standardLifeTime;
    }

    public override void Update(bool eu)
    {
        vel *= 0.9f;
        vel.y -= room?.gravity ?? 0f;
        base.Update(eu);
        if (--lifeTime <= 0)
            Destroy();
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => EffectSprite.Init(sLeaser, "pixel");

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        EffectSprite.Draw(sLeaser, Vector2.Lerp(lastPos, pos, timeStacker) - camPos, 2f, 1f, color);
        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
    }
}

/// <summary>
/// A drop that falls until it meets a solid tile.
/// </summary>
public class WaterDrip : CosmeticSprite
{
    public bool waterColor;
    private int life;

    public WaterDrip(Vector2 pos, Vector2 vel, bool waterColor)
    {
        this.pos = lastPos = pos;
        this.vel = vel;
        this.waterColor = waterColor;
    }

    public override void Update(bool eu)
    {
        vel.y -= room?.gravity ?? 0f;
        base.Update(eu);
        if (++life > 200 || room == null || room.GetTile(pos).Solid)
            Destroy();
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => EffectSprite.Init(sLeaser, "pixel");

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        EffectSprite.Draw(sLeaser, Vector2.Lerp(lastPos, pos, timeStacker) - camPos, 2f, 1f, waterColor ? new Color(0.3f, 0.5f, 1f) : Color.white);
        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
    }
}

namespace MoreSlugcats
{
    public partial class SingularityBomb
    {
        /// <summary>
        /// A big flash of its size that is gone after a few frames.
        /// </summary>
        public class SparkFlash : CosmeticSprite
        {
            public float size;
            public Color color;
            private int life = 6;

            public SparkFlash(Vector2 pos, float size, Color color)
            {
                this.pos = lastPos = pos;
                this.size = size;
                this.color = color;
            }

            public override void Update(bool eu)
            {
                base.Update(eu);
                if (--life <= 0)
                    Destroy();
            }

            public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => EffectSprite.Init(sLeaser, "Futile_White");

            public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
            {
                EffectSprite.Draw(sLeaser, pos - camPos, size / 8f, life / 6f, color);
                base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
            }
        }

        /// <summary>
        /// A shard thrown out by the blast; it falls and goes when it meets a solid tile.
        /// </summary>
        public class BombFragment : CosmeticSprite
        {
            private int life;

            public BombFragment(Vector2 pos, Vector2 vel)
            {
                this.pos = lastPos = pos;
                this.vel = vel;
            }

            public override void Update(bool eu)
            {
                vel *= 0.95f;
                vel.y -= room?.gravity ?? 0f;
                base.Update(eu);
                if (++life > 120 || room == null || room.GetTile(pos).Solid)
                    Destroy();
            }

            public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => EffectSprite.Init(sLeaser, "SpearFragment1");

            public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
            {
                EffectSprite.Draw(sLeaser, Vector2.Lerp(lastPos, pos, timeStacker) - camPos, 1f, 1f, Color.white);
                sLeaser.sprites[0].rotation = Custom.VecToDeg(vel);
                base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
            }
        }
    }
}

/// <summary>
/// The one-sprite set-up the effects here share.
/// </summary>
internal static class EffectSprite
{
    public static void Init(RoomCamera.SpriteLeaser sLeaser, string element) => sLeaser.sprites = new[] { new FSprite(element) };

    public static void Draw(RoomCamera.SpriteLeaser sLeaser, Vector2 drawPos, float scale, float alpha, Color color)
    {
        var sprite = sLeaser.sprites[0];
        sprite.SetPosition(drawPos);
        sprite.scale = scale;
        sprite.alpha = alpha;
        sprite.color = color;
    }
}
