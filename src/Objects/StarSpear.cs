/*
 * A Spear subclass that draws with its own atlas element and, while it holds energy, kills any
 * creature it hits other than its thrower. It adds light and hit effects at the spot. Unless the
 * PermanentStarSpear option is set, the first kill drains the energy and clears the abstract star
 * flag, so later saves and realizations treat it as a plain spear.
 */
using RWCustom;
using TheCosmospectre.Effects;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TheCosmospectre.Objects;

internal class StarSpear : Spear
{
    private bool hasEnergy = true;

    public StarSpear(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
    {
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        base.InitiateSprites(sLeaser, rCam);
        sLeaser.sprites[0].element = Futile.atlasManager.GetElementWithName("atlas/StarSpear");
        // Setting scale changes both axes, so scaleY is reset afterwards: the result is 2/3 width
        // at full height.
        sLeaser.sprites[0].scale = 0.6666667f;
        sLeaser.sprites[0].scaleY = 1f;
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
        // Pink while energized and near black once drained. When blinking, half the frames show
        // blinkColor instead.
        this.color = hasEnergy ? Custom.hexToColor("FFAEC9") : new Color(0.01f, 0.01f, 0.01f);
        Color color = (blink > 0 && Random.value < 0.5f) ? blinkColor : this.color;
        sLeaser.sprites[0].color = color;
    }

    public override bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
    {
        Creature creature;
        if (hasEnergy)
        {
            // Applied on every hit check while energized: a bonus of 1 becomes 10000, far past the
            // 1000 damage that the Violence hooks test for.
            spearDamageBonus *= 10000f;
            if (result.hitSomething && (creature = result.obj as Creature) is not null and not null && creature != thrownBy)
            {
                creature.Die();
                // Effects go to the hit chunk when there is one, and otherwise to the creature's
                // DangerPos.
                if (result.chunk is not null)
                {
                    room.AddObject(new WarpLight(result.chunk.pos, 200, 1, 10, Color.Lerp(Color.white, Color.blue, 0.5f)));
                    room.AddObject(new SpearHitEffect(room, result.chunk.pos));
                }
                else
                {
                    room.AddObject(new WarpLight(creature.DangerPos, 200, 1, 10, Color.Lerp(Color.white, Color.blue, 0.5f)));
                    room.AddObject(new SpearHitEffect(room, creature.DangerPos));
                }
                
                if (!Plugin.options.PermanentStarSpear)
                {
                    hasEnergy = false;
                    abstractSpear.RemoveStarForSpear();
                }
            }
        }
        return base.HitSomething(result, eu);
    }
}
