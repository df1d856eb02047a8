/*
 * Tags AbstractSpear instances as star spears through a weak side table, keeps the tag in the save
 * string, and realizes tagged spears as StarSpear. Each constructor hook gives a new spear a false
 * entry. ToString appends a marker that the save parser reads back. The Violence hooks make hits
 * above 1000 damage lethal or forceful on lizards, daddy long legs and centipedes.
 */
using MonoMod.Cil;
using System;
using System.Globalization;
using Mono.Cecil.Cil;
using UnityEngine;
using System.Runtime.CompilerServices;
using TheCosmospectre.Effects;
using Random = UnityEngine.Random;

namespace TheCosmospectre.Objects;

internal static class SpearHooks
{
    /// <summary>
    /// ConditionalWeakTable drops an entry when its spear is collected, so no cleanup is needed.
    /// </summary>
    private static ConditionalWeakTable<AbstractSpear, Data> datas;

    private class Data
    {
        public bool isStar = false;
    }

    public static void OnModsInit()
    {
        datas = new();
        IL.AbstractSpear.ToString += AbstractSpear_ToStringIL;
        IL.SaveState.AbstractPhysicalObjectFromString += SaveState_AbstractPhysicalObjectFromStringIL;
        On.AbstractPhysicalObject.Realize += AbstractPhysicalObject_Realize;

        On.Lizard.Violence += Lizard_Violence;
        On.DaddyLongLegs.Violence += DaddyLongLegs_Violence;
        IL.Centipede.Violence += Centipede_Violence;

        On.AbstractSpear.ctor_World_Spear_WorldCoordinate_EntityID_bool += AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool;
        On.AbstractSpear.ctor_World_Spear_WorldCoordinate_EntityID_bool_float += AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool_float;
        On.AbstractSpear.ctor_World_Spear_WorldCoordinate_EntityID_bool_bool += AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool;

        Plugin.Log("Spear Hook loaded");
    }

    private static void DaddyLongLegs_Violence(On.DaddyLongLegs.orig_Violence orig, DaddyLongLegs self, BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, Creature.DamageType type, float damage, float stunBonus)
    {
        // Kills before the original runs, which then still handles the hit as usual.
        if (damage > 1000)
        {
            self.Die();
        }
        orig(self, source, directionAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);
    }

    private static void Centipede_Violence(ILContext il)
    {
        try
        {
            ILCursor c = new(il);
            // Finds the branch guarding the shield falloff sound and inserts a step before it. The
            // step ANDs the branch condition with damage below 1000, so a larger hit takes the
            // false path.
            c.GotoNext(MoveType.Before,
                i => i.Match(OpCodes.Brfalse_S),
                i => i.MatchLdarg(0),
                i => i.MatchLdfld<UpdatableAndDeletable>("room"),
                i => i.MatchLdsfld<SoundID>("Red_Centipede_Shield_Falloff")
            );
            // Argument 6 is damage under the shared Violence signature, with argument 0 being
            // this.
            c.Emit(OpCodes.Ldarg_S, (byte)6);
            c.EmitDelegate<Func<bool, float, bool>>((b, f) => b && f < 1000);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static void Lizard_Violence(On.Lizard.orig_Violence orig, Lizard self, BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos onAppendagePos, Creature.DamageType type, float damage, float stunBonus)
    {
        // Above 1000 damage, applies a lizard hit by hand before the original: damage is divided
        // by base and type resistances. For example, 10000 damage against a base resistance of 2
        // gives 5000.
        if(damage > 1000f)
        {
            float hitDamage = damage / self.Template.baseDamageResistance;
            float hitStun = (damage * 30f + stunBonus) / self.Template.baseStunResistance;
            if (type.Index != -1)
            {
                if (self.Template.damageRestistances[type.Index, 0] > 0f)
                {
                    hitDamage /= self.Template.damageRestistances[type.Index, 0];
                }
                if (self.Template.damageRestistances[type.Index, 1] > 0f)
                {
                    hitStun /= self.Template.damageRestistances[type.Index, 1];
                }
            }
            self.voice.MakeSound(LizardVoice.Emotion.PainImpact, Mathf.Max(hitDamage * 2f, hitStun / 40f));
            if (hitChunk != null && hitChunk.index == 0 && directionAndMomentum != null)
            {
                if (self.HitInMouth(directionAndMomentum.Value))
                {
                    hitDamage *= 1.5f;
                    // A mouth hit gets 1.5× damage and double stun capped at 120 ticks, and also
                    // drains throat health.
                    hitStun = Mathf.Min(hitStun * 2f, 120f);
                    self.LizardState.throatHealth -= hitDamage;
                }
            }
            if (directionAndMomentum != null)
            {
                hitChunk.vel += directionAndMomentum.Value / hitChunk.mass;
            }
            if (source != null && source.owner is Rock && self.Template.type != CreatureTemplate.Type.RedLizard)
            {
                self.turnedByRockDirection = (int)Mathf.Sign(source.pos.x - source.lastPos.x);
                self.turnedByRockCounter = 20;
            }
            // At health 0.75 or above there is no extra stun. At health 0 the stun grows by a
            // random factor up to 2×.
            hitStun *= 1f + Mathf.InverseLerp(0.75f, 0f, self.LizardState.health) * Random.value;
            self.Stun((int)hitStun);
            self.LizardState.health -= hitDamage;
        }
        orig(self, source, directionAndMomentum, hitChunk, onAppendagePos, type, damage, stunBonus);
    }

    private static void AbstractPhysicalObject_Realize(On.AbstractPhysicalObject.orig_Realize orig, AbstractPhysicalObject self)
    {
        // Skips already realized objects, so an existing instance is never replaced.
        if (self.realizedObject != null) return;
        if (self.type == AbstractPhysicalObject.AbstractObjectType.Spear)
        {
            if(datas.TryGetValue(self as AbstractSpear, out var data))
            {
                if (data.isStar)
                {
                    // Returns without calling the original, so the plain Spear is never built for
                    // a star spear.
                    self.realizedObject = new StarSpear(self, self.world);
                    return;
                }
            }
        }
        orig(self);
    }

    private static void SaveState_AbstractPhysicalObjectFromStringIL(ILContext il)
    {
        try
        {
            ILCursor c = new ILCursor(il);
            // Inserts after the parser stores the needle flag and sets local 6 to 9, the index
            // where optional fields start.
            c.GotoNext(MoveType.After,
                i => i.MatchStfld<AbstractSpear>("needle"),
                i => i.MatchLdcI4(9),
                i => i.MatchStloc(6)
            );
            c.Emit(OpCodes.Ldloc_0);
            c.Emit(OpCodes.Ldloc_S, (byte)5);
            c.Emit(OpCodes.Ldloc_S, (byte)6);
            c.EmitDelegate(static (string[] text, AbstractPhysicalObject apo, int index) =>
            {
                if(apo is AbstractSpear spear)
                {
                    // Each later field containing "S" overwrites the flag, so the last such field
                    // decides: "1S" gives true and "0S" gives false. The flag is only set when a
                    // constructor hook already added an entry.
                    for (int i = index; i < text.Length; i++)
                    {
                        if (text[i].Contains("S") && datas.TryGetValue(spear, out var data))
                        {
                            data.isStar = text[i] == "1S";
                        }
                    }
                }
                return apo;
            });
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static void AbstractSpear_ToStringIL(ILContext il)
    {
        try
        {
            ILCursor c = new(il);
            // Inserts before SetCustomData so the marker is appended ahead of any custom data.
            c.GotoNext(MoveType.Before,
                i => i.MatchLdarg(0),
                i => i.MatchLdloc(0),
                i => i.MatchCall<SaveState>("SetCustomData")
            );
            c.Emit(OpCodes.Ldarg_0);
            c.Emit(OpCodes.Ldloc_0);
            c.EmitDelegate<Func<AbstractSpear, string, string>>(static (spear, text) =>
            {
                if (datas.TryGetValue(spear, out var data))
                {
                    // A star spear gains "<oA>1S" and any other spear gains "<oA>0S", which the
                    // parse hook reads back.
                    text += string.Format(CultureInfo.InvariantCulture, "<oA>{0}S", data.isStar ? "1" : "0");
                }
                return text;
            });
            // Writes the extended text back into the local that SetCustomData and the rest of
            // ToString use.
            c.Emit(OpCodes.Stloc_0);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static void AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool(On.AbstractSpear.orig_ctor_World_Spear_WorldCoordinate_EntityID_bool orig, AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive)
    {
        orig(self, world, realizedObject, pos, ID, explosive);
        TryAdd(self);
    }

    private static void AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool(On.AbstractSpear.orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool orig, AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, bool electric)
    {
        orig(self, world, realizedObject, pos, ID, explosive, electric);
        TryAdd(self);
    }

    private static void AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool_float(On.AbstractSpear.orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_float orig, AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, float hue)
    {
        orig(self, world, realizedObject, pos, ID, explosive, hue);
        TryAdd(self);
    }

    private static void TryAdd(AbstractSpear spear)
    {
        // Keeps any existing entry, so a flag set earlier is not reset.
        if(!datas.TryGetValue(spear, out _)) datas.Add(spear, new()
        {
            isStar = false
        });
    }

    public static void SetStarForSpear(this AbstractSpear spear)
    {
        // GetOrCreateValue makes an entry for spears that skipped the constructor hooks, so these
        // helpers work on any spear.
        datas.GetOrCreateValue(spear).isStar = true;
    }

    public static void RemoveStarForSpear(this AbstractSpear spear)
    {
        datas.GetOrCreateValue(spear).isStar = false;
    }

    public static bool IsStar(this AbstractSpear spear)
    {
        return datas.GetOrCreateValue(spear).isStar;
    }
}
