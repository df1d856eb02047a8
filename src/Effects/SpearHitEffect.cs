/*
 * Draws a brief burst of glowing star particles from one point, plus the Star particle type that
 * it and the warp effect share. SpearHitEffect makes the particles, sizes the sprite array to two
 * slots per particle and passes each update and draw call on to them. Each Star fills and moves
 * its own pair of slots: a glyph sprite and a flat light behind it. StarEffect only sizes a sprite
 * array.
 */
namespace TheCosmospectre.Effects;

internal class SpearHitEffect : CosmeticSprite
{
    private Star[] stars;

    private int counter;

    public SpearHitEffect(Room room, Vector2 pos)
    {
        this.room = room;
        // Random.Range with ints excludes the upper bound, so there are 20 to 29 stars.
        stars = new Star[UnityEngine.Random.Range(20, 30)];
        // i steps by 2, so star k owns slots 2k and 2k+1, matching the array of stars.Length * 2
        // in InitiateSprites.
        for (int i = 0; i < stars.Length * 2; i += 2)
        {
            float size = UnityEngine.Random.Range(0.3f, 0.6f);
            // Each star flies outward at speed 5–15 in a random direction, lives 15 ticks, uses
            // the star image and slows by 0.95 per tick.
            stars[i / 2] = new(i, pos, RWCustom.Custom.RNV() * UnityEngine.Random.Range(5f, 15f), new Vector2(size, size), 15, true, 0.95f, 0);
        }
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        base.InitiateSprites(sLeaser, rCam);
        sLeaser.sprites = new FSprite[stars.Length * 2];
        foreach (Star star in stars)
        {
            star.InitiateSprites(sLeaser);
            star.AddToContainer(sLeaser, rCam);
        }
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
        foreach (Star star in stars)
            star.DrawSprites(sLeaser, camPos, timeStacker);
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        counter++;
        // Destroyed at 30 ticks; the stars have already faded out by tick 15.
        if (counter == 30)
            Destroy();
        foreach (Star star in stars)
            star.Update();
    }
}

/// <summary>
/// Sizes the sprite array to maxCount (50 by default) and creates no sprites.
/// </summary>
internal class StarEffect(int maxCount = 50) : CosmeticSprite()
{
    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        base.InitiateSprites(sLeaser, rCam);

        sLeaser.sprites = new FSprite[maxCount];
    }
}

/// <summary>
/// A single particle that writes to sLeaser.sprites[index] and [index + 1], so its owner must size
/// the array and hand out distinct even indices.
/// </summary>
internal class Star
{
    public Vector2 pos;

    public Vector2 lastPos;

    public Vector2 vel;

    public float fac;

    public Vector2 scale;

    public int startTime;

    public int lifeTime;

    /// <summary>
    /// The initial lifetime, kept so DrawSprites can fade by the fraction of life left.
    /// </summary>
    private int fullTime;

    private int index;

    /// <summary>
    /// When true, the glyph texture is replaced by the star atlas element, and the glow is drawn at
    /// half strength.
    /// </summary>
    private bool star;

    public Star(int index, Vector2 pos, Vector2 vel, Vector2 scale, int lifeTime, float fac = 0.9f, int startTime = 0)
    {
        this.pos = pos;
        lastPos = pos;
        this.vel = vel;
        this.fac = fac;
        this.scale = scale;
        this.index = index;
        this.startTime = startTime;
        this.lifeTime = lifeTime;
        fullTime = lifeTime;
    }

    public Star(int index, Vector2 pos, Vector2 vel, Vector2 scale, int lifeTime, bool star, float fac = 0.9f, int startTime = 0) : this(index, pos, vel, scale, lifeTime, fac, startTime)
    {
        this.star = star;
    }

    public void Update()
    {
        // While startTime counts down, the star neither moves nor ages, and DrawSprites keeps it
        // invisible.
        if (startTime > 0)
        {
            startTime--;
            return;
        }
        lastPos = pos;
        pos += vel;
        // Speed decays by fac each tick; with 0.95, about 0.46 of the start speed is left after 15
        // ticks.
        vel *= fac;
        lifeTime--;
    }

    public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser)
    {
        // Picks one of 12 glyph images at random and doubles its scale.
        sLeaser.sprites[index] = new("BigGlyph" + UnityEngine.Random.Range(0, 12)) { scaleX = scale.x * 2f, scaleY = scale.y * 2f };
        // The glyph's size is read before the element swap and written back after it, so the star
        // image keeps the glyph's size.
        var width = sLeaser.sprites[index].width;
        var height = sLeaser.sprites[index].height;
        if (star)
        {
            sLeaser.sprites[index].element = Futile.atlasManager.GetElementWithName("atlas/Star");
            sLeaser.sprites[index].width = width;
            sLeaser.sprites[index].height = height;
        }
        sLeaser.sprites[index].shader = RWCustom.Custom.rainWorld.Shaders["Hologram"];
        // The light sprite is 1.5 times the glyph's scale.
        sLeaser.sprites[index + 1] = new("Futile_White") { scaleX = scale.x * 3f, scaleY = scale.y * 3f };
        sLeaser.sprites[index + 1].shader = RWCustom.Custom.rainWorld.Shaders["TheCosmospectreFlatLight"];
        sLeaser.sprites[index].color = sLeaser.sprites[index + 1].color =
            Color.Lerp(Color.blue, Color.white, 0.5f);
    }

    public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        rCam.ReturnFContainer("Water").AddChild(sLeaser.sprites[index]);
        rCam.ReturnFContainer("Water").AddChild(sLeaser.sprites[index + 1]);
    }

    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, Vector2 camPos, float timeStacker)
    {
        sLeaser.sprites[index].SetPosition(Vector2.Lerp(lastPos, pos, timeStacker) - camPos);
        sLeaser.sprites[index].rotation = RWCustom.Custom.VecToDeg(vel);
        // The alpha is full while the share of life left is within 0.2 of the middle and fades to
        // 0 at birth and death; with fullTime 15, lifeTime 12 gives full alpha (times 0.5) and
        // lifeTime 15 gives 0.
        sLeaser.sprites[index].alpha = startTime != 0 ? 0f : RWCustom.Custom.LerpMap(Mathf.Abs(lifeTime / (float)fullTime - 0.5f), 0.3f, 0.5f, 1f, 0f) * 0.5f;
        sLeaser.sprites[index + 1].SetPosition(Vector2.Lerp(lastPos, pos, timeStacker) - camPos);
        sLeaser.sprites[index + 1].rotation = RWCustom.Custom.VecToDeg(vel);
        sLeaser.sprites[index + 1].alpha = startTime != 0 ? 0f : RWCustom.Custom.LerpMap(Mathf.Abs(lifeTime / (float)fullTime - 0.5f), 0.3f, 0.5f, 1f, 0f) * (star ? 0.5f : 1f);
    }
}
