namespace TheCosmospectre.Effects;

/// <summary>
/// A halo of rings at pos: two dashed rings turning at speed that widen, pulse and brighten with
/// activity, and an outer ring of marks turning slowly the other way, shown by slowRingsActive.
/// Everything is faded by alpha; the halo stays in the room until something destroys it.
/// </summary>
internal class WarpHalo : CosmeticSprite
{
    /// <summary>
    /// Dashes per fast ring; the first ring uses sprites 0 to 23, the second 24 to 47.
    /// </summary>
    private const int Dashes = 24;

    /// <summary>
    /// Marks on the slow ring, drawn after both fast rings.
    /// </summary>
    private const int Marks = 12;

    private static readonly float[] RingRads = { 30f, 45f };

    private const float SlowRingRad = 62f;

    public Color color;

    public float alpha;

    /// <summary>
    /// Degrees per tick of the fast rings; the slow ring turns at a quarter of it.
    /// </summary>
    public float speed = 0.5f;

    public float activity;

    public float slowRingsActive;

    private float turn;
    private float lastTurn;
    private float slowTurn;
    private float lastSlowTurn;
    private int counter;

    /// <summary>
    /// The owner is the player who opened the halo; the halo is drawn the same for anyone.
    /// </summary>
    public WarpHalo(Color color, Vector2 pos, Player owner)
    {
        this.color = color;
        this.pos = pos;
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        counter++;
        lastTurn = turn;
        lastSlowTurn = slowTurn;
        // Activity doubles the turning of the fast rings.
        turn += speed * (1f + activity);
        slowTurn -= speed * 0.25f;
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[RingRads.Length * Dashes + Marks];
        for (int i = 0; i < sLeaser.sprites.Length; i++)
            sLeaser.sprites[i] = new FSprite("Futile_White");
        AddToContainer(sLeaser, rCam, null);
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        if (slatedForDeletetion)
        {
            sLeaser.RemoveAllSpritesFromContainer();
            return;
        }

        // Drawn at pos as it is: the halo stands still or is moved slowly by its owner effect.
        var center = pos - camPos;
        var time = counter + timeStacker;
        var fastTurn = Mathf.Lerp(lastTurn, turn, timeStacker);
        // Activity lights the rings towards white.
        var ringColor = Color.Lerp(color, Color.white, activity * 0.5f);
        for (int ring = 0; ring < RingRads.Length; ring++)
        {
            // Rings turn opposite ways; with activity they widen and breathe.
            var rad = RingRads[ring] * (1f + activity * (0.15f + 0.05f * Mathf.Sin(time * 0.3f + ring)));
            var dashLength = rad * Mathf.PI * 2f / Dashes * Mathf.Lerp(0.5f, 0.8f, activity);
            for (int i = 0; i < Dashes; i++)
            {
                var deg = (ring == 0 ? fastTurn : -fastTurn) + i * 360f / Dashes;
                var sprite = sLeaser.sprites[ring * Dashes + i];
                sprite.SetPosition(center + RWCustom.Custom.DegToVec(deg) * rad);
                // A dash lies along the ring.
                sprite.rotation = deg + 90f;
                sprite.width = dashLength;
                sprite.height = 2f;
                sprite.color = ringColor;
                sprite.alpha = alpha * Mathf.Lerp(0.5f, 1f, activity);
            }
        }

        var markTurn = Mathf.Lerp(lastSlowTurn, slowTurn, timeStacker);
        for (int i = 0; i < Marks; i++)
        {
            var deg = markTurn + i * 360f / Marks;
            var sprite = sLeaser.sprites[RingRads.Length * Dashes + i];
            sprite.SetPosition(center + RWCustom.Custom.DegToVec(deg) * SlowRingRad);
            sprite.rotation = deg + 45f;
            sprite.width = sprite.height = 4f;
            sprite.color = color;
            sprite.alpha = alpha * Mathf.Clamp01(slowRingsActive) * 0.7f;
        }
    }

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner ??= rCam.ReturnFContainer("Water");
        foreach (var sprite in sLeaser.sprites)
        {
            sprite.RemoveFromContainer();
            newContatiner.AddChild(sprite);
        }
    }
}
