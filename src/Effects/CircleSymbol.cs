namespace TheCosmospectre.Effects;

/// <summary>
/// A ring of glyphs from the cosmosin atlas turning around the player. The ring lies in the plane
/// across axis, stretched to rad along its first direction and rad2 along its second; each glyph
/// is drawn into the front container while it is nearer the viewer than the player and into the
/// back container while it is behind.
/// </summary>
internal class CircleSymbol : CosmeticSprite
{
    /// <summary>
    /// Glyph elements CosmoGlyph0 to CosmoGlyph7 in the cosmosin atlas.
    /// </summary>
    private const int GlyphCount = 8;

    /// <summary>
    /// Turn per tick in radians; a full round takes about 16 seconds.
    /// </summary>
    private const float TurnSpeed = 0.01f;

    private Player player;
    private Vector2 offset;
    private float rad;
    private float rad2;
    private int count;
    private int[] glyphs;
    private bool[] inFront;

    // The ring's two directions in its plane; the z part says how far a point is in front.
    private Vector3 side;
    private Vector3 up;

    private FContainer frontContainer;
    private FContainer backContainer;

    private float turn;
    private float lastTurn;

    public CircleSymbol(Room room, Player player, Vector3 axis, Vector2 offset, float rad, float rad2, int count, FContainer frontContainer, FContainer backContainer)
    {
        this.room = room;
        this.player = player;
        this.offset = offset;
        this.rad = rad;
        this.rad2 = rad2;
        this.count = count;
        this.frontContainer = frontContainer;
        this.backContainer = backContainer;
        // side is axis × (0, 0, 1), so it lies flat on the screen; an axis pointing at the viewer
        // falls back to the screen's x axis. up is axis × side.
        side = new Vector3(axis.y, -axis.x, 0f);
        side = side.magnitude < 0.001f ? new Vector3(1f, 0f, 0f) : side.normalized;
        up = new Vector3(-axis.z * side.y, axis.z * side.x, axis.x * side.y - axis.y * side.x).normalized;
        glyphs = new int[count];
        inFront = new bool[count];
        for (int i = 0; i < count; i++)
            glyphs[i] = UnityEngine.Random.Range(0, GlyphCount);
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        lastTurn = turn;
        turn += TurnSpeed;
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[count];
        for (int i = 0; i < count; i++)
            sLeaser.sprites[i] = new FSprite("CosmoGlyph" + glyphs[i]) { color = new Color(0.75f, 0.8f, 1f) };
        AddToContainer(sLeaser, rCam, null);
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        if (slatedForDeletetion)
        {
            sLeaser.RemoveAllSpritesFromContainer();
            return;
        }

        // The ring follows the drawn player, not its own last tick, so it stays on the body even
        // while the room is frozen.
        var center = Vector2.Lerp(player.mainBodyChunk.lastPos, player.mainBodyChunk.pos, timeStacker) + offset - camPos;
        var angle = Mathf.Lerp(lastTurn, turn, timeStacker);
        for (int i = 0; i < count; i++)
        {
            var a = angle + i * Mathf.PI * 2f / count;
            var cos = Mathf.Cos(a) * rad;
            var sin = Mathf.Sin(a) * rad2;
            var point = new Vector3(side.x * cos + up.x * sin, side.y * cos + up.y * sin, side.z * cos + up.z * sin);
            var sprite = sLeaser.sprites[i];
            sprite.SetPosition(center + new Vector2(point.x, point.y));
            // Glyphs behind the player are smaller and dimmer, so the ring reads as a circle in
            // depth.
            var depth = Mathf.InverseLerp(-rad2, rad2, point.z);
            sprite.scale = Mathf.Lerp(0.7f, 1f, depth);
            sprite.alpha = Mathf.Lerp(0.3f, 0.9f, depth);
            sprite.isVisible = player.room == room;
            if (point.z > 0f != inFront[i])
            {
                inFront[i] = point.z > 0f;
                sprite.RemoveFromContainer();
                ContainerFor(inFront[i]).AddChild(sprite);
            }
        }
    }

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        // Without the player's containers (its sprites not made yet) both halves go to the given
        // container or the midground.
        newContatiner ??= rCam.ReturnFContainer("Midground");
        frontContainer ??= newContatiner;
        backContainer ??= newContatiner;
        for (int i = 0; i < sLeaser.sprites.Length; i++)
        {
            sLeaser.sprites[i].RemoveFromContainer();
            ContainerFor(inFront[i]).AddChild(sLeaser.sprites[i]);
        }
    }

    private FContainer ContainerFor(bool front) => front ? frontContainer : backContainer;
}
