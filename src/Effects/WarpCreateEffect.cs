/*
 * Plays a warp-in effect around a player. WarpCreateEffect gathers 15 to 19 star particles toward
 * the player, shows a noise distortion sprite and a beam sprite, adds a WarpLight flash at frame
 * 20 and a WarpHalo at frame 30, and destroys itself at frame 70. With needDestroy set, it holds
 * the player's main body chunk still on each update and adds an EndWarpEffect when destroyed.
 * WarpLight is a bloom light that shrinks and fades over lifeTime frames. EndWarpProtect makes the
 * tile under the player solid for a while, draws a widening and then narrowing marker there, and
 * puts the old terrain back on destroy.
 */
using RWCustom;
using UnityEngine;
using static RWCustom.Custom;
using static UnityEngine.Mathf;

namespace TheCosmospectre.Effects;


class WarpCreateEffect : CosmeticSprite
{
    Star[] stars;
    /// <summary>
    /// Set once sprites exist and cleared once the shader textures and parameters have been applied
    /// in DrawSprites.
    /// </summary>
    bool isDirty = false;
    Player owner;
    int counter = 0;
    int maxCount;
    Vector2 targetPos;
    /// <summary>
    /// When true, the player is pinned to this effect's position, and destroying the effect adds an
    /// EndWarpEffect.
    /// </summary>
    bool needDestroy;

    WarpHalo halo;

    public WarpCreateEffect(Player owner, Room room, bool needDestroy = false)
    {
        this.owner = owner;
        this.room = room;
        this.needDestroy = needDestroy;
        pos = owner.DangerPos;

        // The int overload of Random.Range excludes its upper bound, so the count is 15 to 19.
        maxCount = UnityEngine.Random.Range(15, 20);
        stars = new Star[maxCount];
        targetPos = owner.DangerPos;
        // i steps by 2, so each star gets a first argument of 2, 4, 6 and so on. With 15 stars
        // that runs from 2 to 30, which matches the two sprite slots per star after the two shared
        // sprites that InitiateSprites allocates.
        for (int i = 0; i < maxCount * 2; i += 2)
        {
            // Each star starts 50 to 150 units from the player in a random direction, and its
            // velocity points back toward the player.
            Vector2 unitPos = RWCustom.Custom.RNV();
            stars[i / 2] = new
                (
                i + 2,
                targetPos + unitPos * UnityEngine.Random.Range(50f, 150f),
                -unitPos * UnityEngine.Random.Range(1f, 2f),
                Vector2.one * UnityEngine.Random.Range(0.25f, 0.5f),
                100,
                1.1f,
                0
            );
        }
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        base.InitiateSprites(sLeaser, rCam);
        // Slot 0 holds the distortion sprite and slot 1 the beam. The stars fill the remaining
        // slots.
        sLeaser.sprites = new FSprite[stars.Length * 2 + 2];
        sLeaser.sprites[0] = new FSprite("Futile_White", true);
        sLeaser.sprites[0].shader = Custom.rainWorld.Shaders["TheCosmospectreWarpNoise"];
        sLeaser.sprites[0].width = 350;
        sLeaser.sprites[0].height = 350;
        sLeaser.sprites[1] = new FSprite("Futile_White", true)
        {
            isVisible = false,
            anchorY = 0.07f
        };
        sLeaser.sprites[1].shader = Custom.rainWorld.Shaders["TheCosmospectreLeaser"];
        sLeaser.sprites[1].width = 40;
        sLeaser.sprites[1].height = 400;
        foreach (Star star in stars) star.InitiateSprites(sLeaser);
        isDirty = true;
        AddToContainer(sLeaser, rCam, null);
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        // Ends the effect if the first camera is no longer showing this room.
        if (room != owner.abstractCreature.world.game.cameras[0].room) Destroy();
        counter++;
        foreach (Star star in stars)
        {
            star.Update();
            // A star is ended once its velocity stops pointing toward targetPos within 20 degrees,
            // which happens after it passes the target.
            if (Mathf.Abs(VecToDeg(DirVec(star.pos, targetPos)) - VecToDeg(star.vel)) > 20) star.lifeTime = 0;
        }
        if (counter == 20) room.AddObject(new WarpLight(pos, 250, 1, 10, Color.Lerp(Color.blue, Color.white, 0.5f)));
        if (counter == 30) room.AddObject(halo = new WarpHalo(Color.Lerp(Color.blue, Color.white, 0.5f), pos, owner)
        {
            slowRingsActive = 1,
            activity = 1
        });
        // The halo exists from frame 30, so these later frame checks can use it.
        if (counter == 40) halo.activity = 0;
        if (counter == 70) Destroy();
        // The halo's alpha rises from frame 31 to 59. At frame 45, InverseLerp(30, 60, 45) gives
        // 0.5.
        if (counter > 30 && counter < 60) halo.alpha = Mathf.InverseLerp(30, 60, counter);
        if (needDestroy)
        {
            owner.mainBodyChunk.pos = pos;
            owner.mainBodyChunk.lastPos = lastPos;
            owner.mainBodyChunk.vel = Vector2.zero;
        }
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        // After Destroy, the sprites are taken out of their containers rather than drawn.
        if (slatedForDeletetion)
        {
            sLeaser.RemoveAllSpritesFromContainer();
            return;
        }

        // Materials are only available after the sprites have been rendered once, so this block
        // waits for them and runs a single time.
        if (isDirty && sLeaser.sprites[0]._renderLayer?._material != null)
        {
            isDirty = false;
            sLeaser.sprites[0]._renderLayer?._material.SetTexture("_DistortTex", Plugin.noiseTex);
            sLeaser.sprites[1]._renderLayer._material.SetTexture("_ScreenTex", Plugin.leaserTex);
            sLeaser.sprites[1]._renderLayer._material.SetFloat("_SidePow", 2f);
            sLeaser.sprites[1]._renderLayer._material.SetFloat("_TopPow", 4f);
            sLeaser.sprites[1]._renderLayer._material.SetFloat("_DownPow", 0.73f);
            sLeaser.sprites[1]._renderLayer._material.SetFloat("_WorldUVScale", 400);
            sLeaser.sprites[1]._renderLayer._material.SetVector("_Screen_SV", new(2, 0.2f, 0, -0.45f));
            sLeaser.sprites[1].isVisible = true;
        }

        sLeaser.sprites[0].SetPosition(pos - camPos - new Vector2(5, 5));
        // Rises from 0 at frame 0 to 1 at frame 30, then falls back to 0 at frame 50. The 0.33
        // power brightens mid values: at frame 15, 0.5 becomes about 0.8.
        float darkness = Pow(Min(InverseLerp(0, 30, timeStacker + counter), InverseLerp(50, 30, timeStacker + counter)), 0.33f);
        // The alpha uses the same rise but ends on a LerpMap from 50 to 30 frames. At frame 40
        // that is 0.45, which becomes about 0.04 after the fourth power and about 0.0008 after the
        // 0.02 factor.
        sLeaser.sprites[0].color = new(darkness * 0.03f, 0.1f, 0.13f, Pow(Min(InverseLerp(0, 30, timeStacker + counter), LerpMap(timeStacker + counter, 50, 30, -0.1f, 1)), 4) * 0.02f);
        sLeaser.sprites[1].SetPosition(pos - camPos - new Vector2(5, 5));
        sLeaser.sprites[1].color = Color.Lerp(Color.black, Color.Lerp(Color.blue, Color.white, 0.6f), darkness);

        foreach (Star star in stars) star.DrawSprites(sLeaser, camPos, timeStacker);
    }

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        // The distortion sprite goes to GrabShaders unless a container is given. The beam always
        // goes to Foreground.
        newContatiner ??= rCam.ReturnFContainer("GrabShaders");
        newContatiner.AddChild(sLeaser.sprites[0]);
        rCam.ReturnFContainer("Foreground").AddChild(sLeaser.sprites[1]);
        foreach (Star star in stars) star.AddToContainer(sLeaser, rCam);
    }

    public override void Destroy()
    {
        base.Destroy();
        if (needDestroy) room.AddObject(new EndWarpEffect(owner, room, halo));
    }
}

public class WarpLight : CosmeticSprite
{
    public float rad;
    public float life;
    public float lastLife;
    public int lifeTime;
    public float alpha;
    public Color lightColor;

    public WarpLight(Vector2 pos, float rad, float alpha, int lifeTime, Color lightColor)
    {
        this.pos = pos;
        lastPos = pos;
        this.rad = rad;
        this.alpha = alpha;
        this.lifeTime = lifeTime;
        this.lightColor = lightColor;
        life = 1;
        lastLife = 0;
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        lastLife = life;
        // life falls by 1/lifeTime on each update. With lifeTime 10 it reaches about 0 after ten
        // updates, and Destroy runs on the update after life has gone negative.
        life -= 1.0f / lifeTime;
        if (lastLife < 0) Destroy();
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[3];
        sLeaser.sprites[0] = new FSprite("Futile_White", true);
        sLeaser.sprites[0].shader = rCam.room.game.rainWorld.Shaders["FlatLight"];
        sLeaser.sprites[0].color = new Color(0, 0, 0);
        // This FlatLight sprite is hidden, so only the two custom-shader sprites show.
        sLeaser.sprites[0].isVisible = false;
        for (int i = 1; i < 3; i++)
        {
            sLeaser.sprites[i] = new FSprite("Futile_White", true);
            sLeaser.sprites[i].shader = rCam.room.game.rainWorld.Shaders["TheCosmospectreFlatLight"];
            sLeaser.sprites[i].color = lightColor;
        }
        AddToContainer(sLeaser, rCam, null);
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        for (int i = 0; i < 3; i++)
        {
            sLeaser.sprites[i].x = Mathf.Lerp(lastPos.x, pos.x, timeStacker) - camPos.x;
            sLeaser.sprites[i].y = Mathf.Lerp(lastPos.y, pos.y, timeStacker) - camPos.y;
        }

        // The value is interpolated between frames so that fading and shrinking stay smooth. The
        // square root keeps the light large and bright for most of its life.
        float newLife = Mathf.Lerp(lastLife, life, timeStacker);

        sLeaser.sprites[0].alpha = newLife * alpha * 0.5f;
        sLeaser.sprites[0].scale = Pow(newLife, 0.5f) * rad / 8f;

        for (int i = 1; i < 3; i++)
        {
            sLeaser.sprites[i].alpha = Pow(newLife, 0.5f) * alpha;
            sLeaser.sprites[i].scale = Pow(newLife, 0.5f) * rad / 8f;
        }
        sLeaser.sprites[1].color = lightColor;
        // The second light sprite flickers toward white by a random amount that shrinks as life
        // runs out.
        sLeaser.sprites[2].color = Color.Lerp(lightColor, new(1, 1, 1), UnityEngine.Random.value * Pow(newLife, 0.5f));

        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
    }

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        if (newContatiner == null)
        {
            newContatiner = rCam.ReturnFContainer("Bloom");
        }
        base.AddToContainer(sLeaser, rCam, newContatiner);
    }
}

public class EndWarpProtect : CosmeticSprite
{
    /// <summary>
    /// The tile directly below the player's danger position.
    /// </summary>
    IntVector2 tilePos;
    Player player;
    Room.Tile.TerrainType origType;
    float timer;
    bool isClose;
    int counter = 0;

    public EndWarpProtect(Room room, Player player)
    {
        this.room = room;
        tilePos = room.GetTilePosition(player.DangerPos) - new IntVector2(0, 1);
        this.player = player;
        if (room.GetTile(tilePos).Solid) Destroy();
        origType = room.GetTile(tilePos).Terrain;
        // Turning this tile solid gives the player ground to stand on until Destroy restores it.
        room.GetTile(tilePos).Terrain = Room.Tile.TerrainType.Solid;
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        base.InitiateSprites(sLeaser, rCam);
        sLeaser.sprites = new FSprite[2];
        sLeaser.sprites[0] = new FSprite("Futile_White", true);
        sLeaser.sprites[1] = new FSprite("Futile_White", true);
        sLeaser.sprites[1].scaleX = 5;
        sLeaser.sprites[1].scaleY = 2.5f;
        AddToContainer(sLeaser, rCam, rCam.ReturnFContainer("HUD"));
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);

        foreach (FSprite sprite in sLeaser.sprites)
        {
            // Tiles are 20 units wide, so tile (3, 4) is drawn at (70, 95) before the camera
            // offset. The offset of 10 centres the sprite horizontally.
            sprite.SetPosition(tilePos.ToVector2() * 20 + new Vector2(10, 15) - camPos);
            sprite.alpha = timer;
        }

        sLeaser.sprites[0].scaleX = timer;
        sLeaser.sprites[0].scaleY = timer * 0.5f;
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        counter++;
        if (counter == 80)
        {
            isClose = true;
        }
        // Eases timer 10% of the way toward 1 on each update until frame 80, then toward 0. From
        // about 1, it drops below 0.005 in roughly 51 more updates.
        timer = Mathf.Lerp(timer, isClose ? 0 : 1, 0.1f);
        if (timer < 0.005f && isClose) Destroy();
    }

    public override void Destroy()
    {
        base.Destroy();
        // Brings back the terrain type that was saved in the constructor, so the tile stops being
        // solid.
        room.GetTile(tilePos).Terrain = origType;
    }
}
