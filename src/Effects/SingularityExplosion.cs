namespace TheCosmospectre.Effects;

/// <summary>
/// An Explosion whose per-frame pass skips every Player of the Cosmospectre slugcat, so that
/// character takes no push, deafening, damage or stun from it.
/// </summary>
public class SingularityExplosion(Room room, PhysicalObject sourceObject, Vector2 pos, int lifeTime, float rad, float force, float damage, float stun, float deafen, Creature killTagHolder, float killTagHolderDmgFactor, float minStun, float backgroundNoise)
    : Explosion(room, sourceObject, pos, lifeTime, rad, force, damage, stun, deafen, killTagHolder, killTagHolderDmgFactor, minStun, backgroundNoise)
{
    public override void Update(bool eu)
    {
        // Reactors, water and the in-game noise are notified only on the first update; the flag
        // keeps them from firing again each frame.
        if (!explosionReactorsNotified)
        {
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
                room.InGameNoise(new Noise.InGameNoise(pos, backgroundNoise * 2700f, sourceObject, backgroundNoise * 6f));
            }
        }
        room.MakeBackgroundNoise(backgroundNoise);
        // The reach swells and shrinks over the lifetime: a quarter of rad at frame 0 and at
        // lifeTime, full rad at the midpoint. With rad 200 and lifeTime 10, frame 5 gives 200.
        float explosionRad = rad * (0.25f + 0.75f * Mathf.Sin(Mathf.InverseLerp(0f, lifeTime, frame) * Mathf.PI));
        for (var i = 0; i < room.physicalObjects.Length; i++)
        {
            for (int j = 0; j < room.physicalObjects[i].Count; j++)
            {
                // The object that caused the blast is never affected by it.
                if (sourceObject == room.physicalObjects[i][j]) continue;
                if (room.physicalObjects[i][j].slatedForDeletetion) continue;
                // The character this mod adds is spared entirely, including deafening and the kill
                // tag.
                if (room.physicalObjects[i][j] is Player player0 && player0.slugcatStats.name == Plugin.TheCosmospectre)
                    continue;
                // num keeps the strongest falloff over all chunks, num2 the nearest chunk
                // distance, and num3 that strongest chunk's index, or -1 when no chunk was
                // reached.
                float num = 0f;
                float num2 = float.MaxValue;
                int num3 = -1;
                for (int k = 0; k < room.physicalObjects[i][j].bodyChunks.Length; k++)
                {
                    float num4 = Vector2.Distance(pos, room.physicalObjects[i][j].bodyChunks[k].pos);
                    num2 = Mathf.Min(num2, num4);
                    if (num4 < explosionRad)
                    {
                        // Falloff is 1 within a quarter of the current radius and drops to 0 at
                        // its edge.
                        float num5 = Mathf.InverseLerp(explosionRad, explosionRad * 0.25f, num4);
                        if (!room.VisualContact(pos, room.physicalObjects[i][j].bodyChunks[k].pos))
                        {
                            // Without line of sight a chunk loses half the falloff, so anything
                            // below 0.5 then has no effect.
                            num5 -= 0.5f;
                        }
                        if (num5 > 0f)
                        {
                            float num6 = force;
                            if (ModManager.MSC && room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer)
                            {
                                num6 *= 0.25f;
                            }
                            // The push is divided by chunk mass, so light chunks are thrown
                            // further; a tenth of it is also applied straight to position.
                            room.physicalObjects[i][j].bodyChunks[k].vel += PushAngle(pos, room.physicalObjects[i][j].bodyChunks[k].pos) * (num6 / room.physicalObjects[i][j].bodyChunks[k].mass) * num5;
                            room.physicalObjects[i][j].bodyChunks[k].pos += PushAngle(pos, room.physicalObjects[i][j].bodyChunks[k].pos) * (num6 / room.physicalObjects[i][j].bodyChunks[k].mass) * num5 * 0.1f;
                            if (num5 > num)
                            {
                                num = num5;
                                num3 = k;
                            }
                        }
                    }
                }
                if (room.physicalObjects[i][j] == killTagHolder)
                {
                    num *= killTagHolderDmgFactor;
                }
                if (deafen > 0f && room.physicalObjects[i][j] is Creature)
                {
                    (room.physicalObjects[i][j] as Creature).Deafen((int)RWCustom.Custom.LerpMap(num2, explosionRad * 1.5f * deafen, explosionRad * Mathf.Lerp(1f, 4f, deafen), 650f * deafen, 0f));
                }
                // Damage, stun and the hit callback happen only when at least one chunk got a
                // positive falloff.
                if (num3 > -1)
                {
                    if (room.physicalObjects[i][j] is Creature)
                    {
                        // Spray drops scale with falloff times damage, capped at 8 per creature.
                        for (int num7 = 0; num7 < (int)Math.Min(Mathf.Round(num * damage * 2f), 8f); num7++)
                        {
                            Vector2 vector = room.physicalObjects[i][j].bodyChunks[num3].pos + RWCustom.Custom.RNV() * room.physicalObjects[i][j].bodyChunks[num3].rad * UnityEngine.Random.value;
                            room.AddObject(new WaterDrip(vector, RWCustom.Custom.DirVec(pos, vector) * force * UnityEngine.Random.value * num, false));
                        }
                        if (killTagHolder != null && room.physicalObjects[i][j] != killTagHolder)
                        {
                            (room.physicalObjects[i][j] as Creature).SetKillTag(killTagHolder.abstractCreature);
                        }
                        float num9 = damage;
                        if (room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer || ModManager.Expedition && room.game.rainWorld.ExpeditionMode && Expedition.ExpeditionGame.activeUnlocks.Contains("unl-explosionimmunity"))
                        {
                            num9 *= 0.2f;
                        }
                        if (room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Saint)
                        {
                            num9 *= 4f;
                            if (ModManager.Expedition && room.game.rainWorld.ExpeditionMode && Expedition.ExpeditionGame.activeUnlocks.Contains("unl-explosionimmunity"))
                            {
                                num9 /= 4f;
                            }
                        }
                        (room.physicalObjects[i][j] as Creature).Violence(null, null, room.physicalObjects[i][j].bodyChunks[num3], null, Creature.DamageType.Explosion, (float)(num * num9) / ((room.physicalObjects[i][j] as Creature).State is HealthState ? (float)lifeTime : 1f), num * stun);
                        // Artificer skips the minimum stun unless the Expedition
                        // explosion-immunity unlock is active.
                        if (minStun > 0f && ((!(ModManager.MSC && room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer)) || (ModManager.Expedition && room.game.rainWorld.ExpeditionMode && Expedition.ExpeditionGame.activeUnlocks.Contains("unl-explosionimmunity"))))
                        {
                            (room.physicalObjects[i][j] as Creature).Stun((int)(minStun * Mathf.InverseLerp(0f, 0.5f, num)));
                        }
                        if ((room.physicalObjects[i][j] as Creature).graphicsModule != null && (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts != null)
                        {
                            for (int num10 = 0; num10 < (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts.Length; num10++)
                            {
                                float num11 = force;
                                if (ModManager.MSC && room.physicalObjects[i][j] is Player && (room.physicalObjects[i][j] as Player).SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer || ModManager.Expedition && room.game.rainWorld.ExpeditionMode && Expedition.ExpeditionGame.activeUnlocks.Contains("unl-explosionimmunity"))
                                {
                                    num11 *= 0.25f;
                                }
                                (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[num10].pos += PushAngle(pos, (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[num10].pos) * num * num11 * 5f;
                                (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[num10].vel += PushAngle(pos, (room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[num10].pos) * num * num11 * 5f;
                                if ((room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[num10] is Limb)
                                {
                                    ((room.physicalObjects[i][j] as Creature).graphicsModule.bodyParts[num10] as Limb).mode = Limb.Mode.Dangle;
                                }
                            }
                        }
                    }
                    room.physicalObjects[i][j].HitByExplosion(num, this, num3);
                }
            }
        }
        // The blast lasts lifeTime + 1 updates before it removes itself.
        frame++;
        if (frame > lifeTime)
        {
            Destroy();
        }
    }
}
