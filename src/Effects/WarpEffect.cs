/*
 * Plays a charge-up before a player teleports and, separately, fades out the halo afterward.
 * WarpEffect lowers the owner's gravity, pins the first body chunk in place for 80 ticks while a
 * WarpHalo fades in, then lifts it 20 units up to tick 240. At tick 240 it invokes the warp
 * callback, restores gravity and destroys itself together with the halo. Losing consciousness
 * cancels it the same way, without warping. Rising Star particles and two shader sprites, a
 * distortion layer and a beam, are drawn on top. EndWarpEffect fades a given halo out over 80
 * ticks.
 */
namespace TheCosmospectre.Effects;

internal class WarpEffect : CosmeticSprite
{
    //載入完成標識
    private bool isDirty;

    private WarpHalo effect;

    private Vector2 originPos;

    private Player owner;

    private Action doWarpAction;

    private Star[] stars;

    private int counter;

    public WarpEffect(Action doWarp, Player owner, Room room)
    {
        doWarpAction = doWarp;
        this.owner = owner;
        this.room = room;
        // Low gravity during the effect; it is set back to 0.9 when the warp fires or is cancelled.
        owner.gravity = 0.05f;
        originPos = owner.firstChunk.pos;
        // pos tracks DangerPos, while originPos is the chunk position that the lift is measured
        // from.
        lastPos = pos = owner.DangerPos;

        // A Lerp factor of 0 makes the halo start pure white.
        room.AddObject(effect = new(Color.Lerp(Color.white, Color.blue, 0f), pos, owner));

        // 15 to 19 stars.
        stars = new Star[UnityEngine.Random.Range(15, 20)];
        // Stars start at slot 2 because slots 0 and 1 hold the noise layer and the beam; star k
        // owns slots 2k+2 and 2k+3.
        for (int i = 0; i < stars.Length * 2; i += 2)
        {
            float n = UnityEngine.Random.value;
            // Each star starts scattered around the player, drifts upward at 3–5 and waits 80–160
            // ticks. Later stars live shorter: with n = 0.5, the start delay is 120 and the
            // lifetime is drawn between 33.75 and 67.5.
            stars[i / 2] = new(i + 2, owner.DangerPos + new Vector2(UnityEngine.Random.Range(-100f - UnityEngine.Random.Range(0, 100), 100f + UnityEngine.Random.Range(0, 100)), UnityEngine.Random.Range(-200f, 150f)), Vector2.up * UnityEngine.Random.Range(3, 6), Vector2.Lerp(new Vector2(0.2f, 0.3f), new Vector2(0.4f, 0.6f), UnityEngine.Random.value), (int)UnityEngine.Random.Range(45 - n * 22.5f, 90 - n * 45f), 0.98f, 80 + (int)(n * 80));
        }
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        base.InitiateSprites(sLeaser, rCam);
        //噪聲圖層
        sLeaser.sprites = new FSprite[2 + stars.Length * 2];
        sLeaser.sprites[0] = new("Futile_White")
        {
            shader = RWCustom.Custom.rainWorld.Shaders["TheCosmospectreWarpNoise"],
            width = 400f,
            height = 1400f
        };

        //噪聲源
        sLeaser.sprites[1] = new("Futile_White")
        {
            isVisible = false,
            anchorY = 0.07f
        };
        //噪聲源->噪聲圖層渲染
        sLeaser.sprites[1].shader = RWCustom.Custom.rainWorld.Shaders["TheCosmospectreLeaser"];
        // The beam is 70 by 900, anchored near its bottom, so it rises from pos.
        sLeaser.sprites[1].width = 70f;
        sLeaser.sprites[1].height = 900f;
        foreach (var s in stars)
            s.InitiateSprites(sLeaser);
        // Marks the shader textures and parameters as not yet set.
        isDirty = true;
        AddToContainer(sLeaser, rCam, null);
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);

        //首次载入设置噪声背景的噪声纹理
        if (isDirty && sLeaser.sprites[0]._renderLayer?._material is not null)
        {
            isDirty = false;
            //设置噪声纹理
            sLeaser.sprites[0]._renderLayer?._material.SetTexture("_DistortTex", Plugin.noiseTex);
            //噪声源->噪声纹理
            sLeaser.sprites[1]._renderLayer._material.SetTexture("_ScreenTex", Plugin.leaserTex);

            //噪声源参数设置
            sLeaser.sprites[1]._renderLayer._material.SetFloat("_SidePow", 2f);
            sLeaser.sprites[1]._renderLayer._material.SetFloat("_TopPow", 4f);
            sLeaser.sprites[1]._renderLayer._material.SetFloat("_DownPow", 0.73f);
            sLeaser.sprites[1]._renderLayer._material.SetFloat("_WorldUVScale", 400f);
            sLeaser.sprites[1]._renderLayer._material.SetVector("_Screen_SV", new(2f, 0.2f, 0f, -0.45f));

            sLeaser.sprites[1].isVisible = true;
        }

        sLeaser.sprites[0].SetPosition(pos - camPos);
        // The red ramps over ticks 0–120 and the alpha over ticks 160–280; since the warp fires at
        // 240, the alpha tops out near 0.13.
        sLeaser.sprites[0].color = new(
            Mathf.InverseLerp(0f, 120f, timeStacker + counter) * 0.03f,
            0.1f,
            0.13f,
            Mathf.InverseLerp(160f, 280f, timeStacker + counter) * 0.2f
        );

        sLeaser.sprites[1].SetPosition(pos - camPos);
        // The beam brightens from black to a pale blue over ticks 100–200.
        sLeaser.sprites[1].color = Color.Lerp(
            Color.black,
            Color.Lerp(Color.blue, Color.white, 0.6f),
            Mathf.InverseLerp(100f, 200f, timeStacker + counter)
        );
        foreach (var s in stars)
            s.DrawSprites(sLeaser, camPos, timeStacker);
    }

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        // The distortion layer goes to GrabShaders unless given a container, the beam always goes
        // to HUD2 and the stars go to Water.
        if (newContatiner == null) newContatiner = rCam.ReturnFContainer("GrabShaders");
        newContatiner.AddChild(sLeaser.sprites[0]);
        rCam.ReturnFContainer("HUD2").AddChild(sLeaser.sprites[1]);
        foreach (var s in stars)
            s.AddToContainer(sLeaser, rCam);
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        counter++;
        // The halo follows the player, offset 5 units to the left.
        pos = owner.DangerPos;
        effect.pos = pos - new Vector2(5f, 0f);
        // Cancelling restores gravity and destroys the effect without calling the warp action.
        if (!owner.Consious)
        {
            owner.gravity = 0.9f;
            Destroy();
            return;
        }

        // The halo fades in and reaches halfway from blue to white by tick 80.
        if (counter <= 80)
        {
            effect.alpha = counter / 80f;
            effect.speed = 0.5f;
            effect.color = Color.Lerp(Color.blue, Color.white, counter / 160f);
            owner.firstChunk.pos = originPos;
        }
        else if (counter < 240)
        {
            effect.alpha = 1f;
            // The chunk is raised in a straight line; tick 160 gives 10 units above the origin.
            var z = Mathf.InverseLerp(80f, 240f, counter);
            effect.activity = 1f;
            owner.firstChunk.pos = originPos + Vector2.up * z * 20;
        }
        else if (counter == 240)
        {
            //执行传送
            doWarpAction.Invoke();
            owner.gravity = 0.9f;
            Destroy();
        }
        // Stars still update on the tick the effect is destroyed.
        foreach (var s in stars)
            s.Update();
    }

    public override void Destroy()
    {
        // The halo is destroyed with this effect on both warp and cancel.
        base.Destroy();
        effect?.Destroy();
    }
}

internal class EndWarpEffect : UpdatableAndDeletable
{
    private WarpHalo effect;

    private Vector2 originPos;

    private Player owner;

    private int counter = 0;

    public EndWarpEffect(Player owner, Room room, WarpHalo effect)
    {
        this.owner = owner;
        this.room = room;
        this.effect = effect;
        Plugin.Log("Destroy Warp Effect");
    }

    public override void Update(bool eu)
    {
        base.Update(eu);

        counter++;
        // Alpha falls from 1 toward 0 and the color goes from half-white toward blue; tick 40
        // gives alpha 0.5.
        if (counter < 80)
        {
            var n = 1f - (counter / 80f);
            effect.alpha = n;
            effect.speed = 0.5f;
            effect.color = Color.Lerp(Color.blue, Color.white, n * 0.5f);
        }
        // The halo passed in is destroyed along with this effect at tick 80.
        if (counter == 80)
            Destroy();
    }

    public override void Destroy()
    {
        base.Destroy();
        effect?.Destroy();
    }
}
