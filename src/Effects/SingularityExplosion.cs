/*
 * Drives a slime-like blast that re-runs its effects on every tick of its life rather than once.
 * On the first tick only, it notifies every IReactToExplosions object in the room's update list
 * and the room's water, and raises an in-game noise when there is a source object. Then, each
 * tick, it pushes, deafens, drips, damages, stuns and reports a hit to each physical object within
 * a radius that swells and shrinks over the lifetime. The source object and players of the
 * Plugin.TheCosmospectre slugcat are left untouched. Update never calls the base Explosion.Update.
 */
namespace TheCosmospectre.Effects;

/// <summary>
/// The primary constructor passes every parameter unchanged to Explosion, so fields such as rad,
/// force, damage, lifeTime and frame are the base class's.
/// </summary>
public class SingularityExplosion(Room room, PhysicalObject sourceObject, Vector2 pos, int lifeTime, float rad, float force, float damage, float stun, float deafen, Creature killTagHolder, float killTagHolderDmgFactor, float minStun, float backgroundNoise)
    : Explosion(room, sourceObject, pos, lifeTime, rad, force, damage, stun, deafen, killTagHolder, killTagHolderDmgFactor, minStun, backgroundNoise)
{
    public override void Update(bool eu)
    {
        if (!explosionReactorsNotified)
        {
            // The flag is set before the loop, so the notifications and the noise happen on the
            // first Update only.
            explosionReactorsNotified = true;
            for (int i = 0; i < room.updateList.Count; i++)
                if (room.updateList[i] is IReactToExplosions reactToExplosions)
                {
                    reactToExplosions.Explosion(this);
                }
            if (room.waterObject != null)
            {
                room.waterObject.Explosion(this);
            }
            if (sourceObject != null)
            {
                // Noise loudness and interest scale with backgroundNoise; for example, 0.5 gives
                // 1350 and 3.
                room.InGameNoise(new Noise.InGameNoise(pos, backgroundNoise * 2700f, sourceObject, backgroundNoise * 6f));
            }
        }
        // Unlike the block above, the background noise is repeated on every tick.
        room.MakeBackgroundNoise(backgroundNoise);
        // The radius follows half a sine wave over the lifetime: 0.25 of rad at frame 0, the full
        // rad at lifeTime/2 and 0.25 again at lifeTime; with rad 200 and lifeTime 10, frame 5
        // gives 200 and frame 0 gives 50.
        float explosionRad = rad * (0.25f + 0.75f * Mathf.Sin(Mathf.InverseLerp(0f, lifeTime, frame) * Mathf.PI));
        for (var i = 0; i < room.physicalObjects.Length; i++)
        {
            for (int j = 0; j < room.physicalObjects[i].Count; j++)
            {
                if (sourceObject == room.physicalObjects[i][j]) continue;
                if (room.physicalObjects[i][j].slatedForDeletetion) continue;
                if (room.physicalObjects[i][j] is Player player && player.slugcatStats.name == Plugin.TheCosmospectre)
                    continue;
                // maxFalloff keeps the strongest falloff over all chunks, nearestDist the nearest
                // chunk distance, and hitChunkIndex that strongest chunk's index, or -1 when no
                // chunk was reached.
                float maxFalloff = 0f;
                float nearestDist = float.MaxValue;
                int hitChunkIndex = -1;
                for (int k = 0; k < room.physicalObjects[i][j].bodyChunks.Length; k++)
                {
                    // nearestDist is taken over all chunks, even ones outside the radius, so
                    // deafening below can reach objects the blast does not touch.
                    float dist = Vector2.Distance(pos, room.physicalObjects[i][j].bodyChunks[k].pos);
                    nearestDist = Mathf.Min(nearestDist, dist);
                    if (dist < explosionRad)
                    {
                        // Falloff is 0 at the edge and 1 at a quarter of the radius or closer;
                        // with explosionRad 200, a chunk 125 away gets InverseLerp(200, 50, 125) =
                        // 0.5.
                        float falloff = Mathf.InverseLerp(explosionRad, explosionRad * 0.25f, dist);
                        if (!room.VisualContact(pos, room.physicalObjects[i][j].bodyChunks[k].pos))
                        {
                            // Without line of sight, only chunks whose falloff was above 0.5 still
                            // count after this cut.
                            falloff -= 0.5f;
                        }
                        if (falloff > 0f)
                        {
                            float pushForce = force;
                            // Under MSC, an Artificer player's chunks are pushed with a quarter of
                            // the force.
                            if (ModManager.MSC && room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer)
                            {
                                pushForce *= 0.25f;
                            }
                            // The push is split between velocity and a direct position nudge of a
                            // tenth as much, both scaled by force over chunk mass, so light chunks
                            // move further.
                            room.physicalObjects[i][j].bodyChunks[k].vel += PushAngle(pos, room.physicalObjects[i][j].bodyChunks[k].pos) * (pushForce / room.physicalObjects[i][j].bodyChunks[k].mass) * falloff;
                            room.physicalObjects[i][j].bodyChunks[k].pos += PushAngle(pos, room.physicalObjects[i][j].bodyChunks[k].pos) * (pushForce / room.physicalObjects[i][j].bodyChunks[k].mass) * falloff * 0.1f;
                            // Only the chunk with the strongest falloff is kept as the hit chunk,
                            // and it is used for damage, drips and HitByExplosion.
                            if (falloff > maxFalloff)
                            {
                                maxFalloff = falloff;
                                hitChunkIndex = k;
                            }
                        }
                    }
                }
                if (room.physicalObjects[i][j] == killTagHolder)
                {
                    // The kill-tag holder itself is not skipped; its falloff, and so its damage
                    // and stun, are scaled by killTagHolderDmgFactor.
                    maxFalloff *= killTagHolderDmgFactor;
                }
                // Deafening goes from 650*deafen frames near the centre to 0 further out; with
                // deafen 1 and explosionRad 200, it falls from 650 at 300 units to 0 at 800 units,
                // and it is applied again on every tick.
                if (deafen > 0f && room.physicalObjects[i][j] is Creature)
                {
                    (room.physicalObjects[i][j] as Creature).Deafen((int)RWCustom.Custom.LerpMap(nearestDist, explosionRad * 1.5f * deafen, explosionRad * Mathf.Lerp(1f, 4f, deafen), 650f * deafen, 0f));
                }
                if (hitChunkIndex > -1)
                {
                    if (room.physicalObjects[i][j] is Creature)
                    {
                        // Drips number round(maxFalloff * damage * 2), up to 8; maxFalloff 0.5 and
                        // damage 3 give 3 drips.
                        for (int drip = 0; drip < (int)Math.Min(Mathf.Round(maxFalloff * damage * 2f), 8f); drip++)
                        {
                            Vector2 dripPos = room.physicalObjects[i][j].bodyChunks[hitChunkIndex].pos + RWCustom.Custom.RNV() * room.physicalObjects[i][j].bodyChunks[hitChunkIndex].rad * UnityEngine.Random.value;
                            room.AddObject(new WaterDrip(dripPos, RWCustom.Custom.DirVec(pos, dripPos) * force * UnityEngine.Random.value * maxFalloff, false));
                        }
                        // A creature is tagged as killed by killTagHolder, except the holder
                        // itself.
                        if (killTagHolder != null && room.physicalObjects[i][j] != killTagHolder)
                        {
                            (room.physicalObjects[i][j] as Creature).SetKillTag(killTagHolder.abstractCreature);
                        }
                        float dmg = damage;
                        // Because && binds tighter than ||, this applies to any Artificer player,
                        // without checking MSC, or to any creature when the Expedition
                        // explosion-immunity unlock is active.
                        if (room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer || ModManager.Expedition && room.game.rainWorld.ExpeditionMode && Expedition.ExpeditionGame.activeUnlocks.Contains("unl-explosionimmunity"))
                        {
                            dmg *= 0.2f;
                        }
                        // A Saint takes four times the damage, unless the immunity unlock is
                        // active; then the division cancels it and only the 0.2 factor above
                        // remains.
                        if (room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Saint)
                        {
                            dmg *= 4f;
                            if (ModManager.Expedition && room.game.rainWorld.ExpeditionMode && Expedition.ExpeditionGame.activeUnlocks.Contains("unl-explosionimmunity"))
                            {
                                dmg /= 4f;
                            }
                        }
                        (room.physicalObjects[i][j] as Creature).Violence(null, null, room.physicalObjects[i][j].bodyChunks[hitChunkIndex], null, Creature.DamageType.Explosion, (float)(maxFalloff * dmg) / ((room.physicalObjects[i][j] as Creature).State is HealthState ? (float)lifeTime : 1f), maxFalloff * stun);
                        // True for every creature that is not an MSC Artificer player, and also
                        // for an Artificer when the immunity unlock is active; the stun reaches
                        // the full minStun once maxFalloff is 0.5 or more.
                        if (minStun > 0f && ((!(ModManager.MSC && room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer)) || (ModManager.Expedition && room.game.rainWorld.ExpeditionMode && Expedition.ExpeditionGame.activeUnlocks.Contains("unl-explosionimmunity"))))
                        {
                            (room.physicalObjects[i][j] as Creature).Stun((int)(minStun * Mathf.InverseLerp(0f, 0.5f, maxFalloff)));
                        }
                        if ((room.physicalObjects[i][j] as Creature).graphicsModule != null && (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts != null)
                        {
                            for (int part = 0; part < (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts.Length; part++)
                            {
                                // Graphics parts are pushed with five times the chunk push per
                                // unit of falloff, cut to a quarter for Artificer players or when
                                // the immunity unlock is active.
                                float partForce = force;
                                if (ModManager.MSC && room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer || ModManager.Expedition && room.game.rainWorld.ExpeditionMode && Expedition.ExpeditionGame.activeUnlocks.Contains("unl-explosionimmunity"))
                                {
                                    partForce *= 0.25f;
                                }
                                (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[part].pos += PushAngle(pos, (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[part].pos) * maxFalloff * partForce * 5f;
                                (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[part].vel += PushAngle(pos, (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[part].pos) * maxFalloff * partForce * 5f;
                                // Limbs are set to dangle so the push is not undone by their own
                                // movement.
                                if ((room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[part] is Limb)
                                {
                                    ((room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[part] as Limb).mode = Limb.Mode.Dangle;
                                }
                            }
                        }
                    }
                    // Every object with a hit chunk is reported, creature or not, on each tick it
                    // stays in range.
                    room.physicalObjects[i][j].HitByExplosion(maxFalloff, this, hitChunkIndex);
                }
            }
        }
        // The blast lasts lifeTime + 1 updates, since it is destroyed only once frame exceeds
        // lifeTime.
        frame++;
        if (frame > lifeTime)
        {
            Destroy();
        }
    }
}
