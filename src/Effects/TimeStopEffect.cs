/*
 * Shows a time-stop shockwave centred on a player and pauses the game. It advances in PausedUpdate
 * rather than Update. After 20 ticks it sets game.paused, while the ring grows over 30 ticks. Stop
 * restarts the counter for a 30-tick fade, after which the effect destroys itself. It also ends at
 * once if the player leaves the room.
 */
namespace TheCosmospectre.Effects;

internal class TimeStopEffect : CosmeticSprite, Hooks.TimeStopHooks.IPausedUpdate
{
    private int counter;

    private Player player;

    private bool isEnd = false;

    public TimeStopEffect(Player player)
    {
        this.player = player;
    }

    public override void PausedUpdate()
    {
        base.PausedUpdate();

        counter++;
        if (player.room == null)
        {
            Destroy();
        }
        else
        {
            // Pausing waits 20 ticks and is skipped once Stop has been called.
            if (counter > 20 && !isEnd && !player.room.game.paused)
                player.room.game.paused = true;

            // Stop resets counter to 0, so this gives the 30-tick fade in DrawSprites before
            // removal.
            if (isEnd && counter == 31)
            {
                Destroy();
            }
        }
    }

    public void Stop()
    {
        isEnd = true;
        counter = 0;
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[1];
        sLeaser.sprites[0] = new("Futile_White")
        {
            shader = rCam.game.rainWorld.Shaders["TheCosmospectreTimeShockWave"],
            color = new(0.3f, 0f, 0.7f, 0.35f),
            alpha = 0.35f
        };
        AddToContainer(sLeaser, rCam, null);
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        // Sprites are removed here because the effect can be destroyed from PausedUpdate.
        if (slatedForDeletetion)
        {
            sLeaser.RemoveAllSpritesFromContainer();
        }
        var bodyPos = Vector2.Lerp(player.mainBodyChunk.lastPos, player.mainBodyChunk.pos, timeStacker);
        sLeaser.sprites[0].x = bodyPos.x - camPos.x;
        sLeaser.sprites[0].y = bodyPos.y - camPos.y;
        if (!isEnd)
        {
            // Over 30 ticks the ring grows from scale 1 to 120 with an ease-out, red goes from 0.3
            // to 0 and blue from 0.7 to 0.2 along a square-root curve; at tick 15, red is about
            // 0.09 and blue about 0.35.
            sLeaser.sprites[0].scale = RWCustom.Custom.LerpCircEaseOut(1f, 120f, Mathf.Clamp01((counter + timeStacker) / 30f));
            sLeaser.sprites[0].color = new(Mathf.Clamp01(1f - Mathf.Pow((counter + timeStacker) / 30f, 0.5f)) * 0.3f, 0f, Mathf.Lerp(0.7f, 0.2f, Mathf.Pow((counter + timeStacker) / 30f, 0.5f)), 0.35f);
            // The player's mushroom effect ramps from 0 to 2 over the first 20 ticks.
            player.mushroomEffect = Mathf.InverseLerp(0f, 20f, counter + timeStacker) * 2f;
        }
        else
        {
            // The fade follows a square curve: 0.75 at tick 15 and 0 at tick 30.
            sLeaser.sprites[0].alpha = 1f - Mathf.Pow((counter + timeStacker) / 30f, 2f);
        }
    }

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        // Sprites go to the Water container by default; each one is detached before being added,
        // so the method can also move sprites.
        if (newContatiner == null)
        {
            newContatiner = rCam.ReturnFContainer("Water");
        }
        foreach (var fsprite in sLeaser.sprites)
        {
            fsprite.RemoveFromContainer();
            newContatiner.AddChild(fsprite);
        }
    }
}
