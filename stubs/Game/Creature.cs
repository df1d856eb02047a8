// Plain stand-in for the game's creatures: grasps, damage, death and shortcut trips.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

public class Creature : PhysicalObject
{
    public Creature.Grasp[] grasps = new Creature.Grasp[0];
    public bool dead;
    public int stun;
    public bool inShortcut;
    public IntVector2? enteringShortCut;
    public int shortcutDelay;
    public WorldCoordinate? NPCTransportationDestination;
    public AbstractCreature killTag;
    public int killTagCounter;

    public Creature(AbstractCreature abstractCreature, World world) : base(abstractCreature)
    {
        HookChain<On.Creature.orig_ctor, On.Creature.hook_ctor>.Get(static (self, ac, w) => { })(this, abstractCreature, world);
    }

    public AbstractCreature abstractCreature => abstractPhysicalObject as AbstractCreature;
    public CreatureState State => abstractCreature.state;
    public CreatureTemplate Template => abstractCreature.creatureTemplate;
    public bool Consious => !dead && stun == 0;
    public BodyChunk mainBodyChunk => bodyChunks[0];
    public Vector2 DangerPos => mainBodyChunk.pos;
    public virtual ArtificialIntelligence AI => abstractCreature.abstractAI?.RealAI;

    public override void Update(bool eu) => HookChain<On.Creature.orig_Update, On.Creature.hook_Update>.Get(static (self, eu) => self.CreatureUpdate(eu))(this, eu);

    private void CreatureUpdate(bool eu)
    {
        base.Update(eu);
        if (stun > 0)
            stun--;
        if (shortcutDelay > 0)
            shortcutDelay--;
        if (enteringShortCut.HasValue && room != null && !room.shortcutsLocked && room.GetTile(enteringShortCut.Value).Terrain == Room.Tile.TerrainType.ShortcutEntrance)
        {
            var entrance = enteringShortCut.Value;
            enteringShortCut = null;
            SuckedIntoShortCut(entrance, false);
        }
    }

    public virtual bool Grab(PhysicalObject obj, int graspUsed, int chunkGrabbed, Creature.Grasp.Shareability shareability, float dominance, bool overrideEquallyDominant, bool pacifying)
        => HookChain<On.Creature.orig_Grab, On.Creature.hook_Grab>.Get(static (self, obj, graspUsed, chunkGrabbed, shareability, dominance, overrideEquallyDominant, pacifying) => self.GrabBody(obj, graspUsed, chunkGrabbed, shareability, dominance, pacifying))(this, obj, graspUsed, chunkGrabbed, shareability, dominance, overrideEquallyDominant, pacifying);

    /// <summary>
    /// Always succeeds: shareability and dominance are stored but never checked, and other
    /// creatures holding obj keep their grasps, unlike the game's Creature.Grab, which checks
    /// existing grasps on obj against their shareability.
    /// </summary>
    private bool GrabBody(PhysicalObject obj, int graspUsed, int chunkGrabbed, Creature.Grasp.Shareability shareability, float dominance, bool pacifying)
    {
        if (grasps[graspUsed] != null)
            ReleaseGrasp(graspUsed);
        var grasp = new Creature.Grasp(this, obj, graspUsed, chunkGrabbed, shareability, dominance, pacifying);
        grasps[graspUsed] = grasp;
        obj.grabbedBy.Add(grasp);
        return true;
    }

    public virtual void ReleaseGrasp(int grasp) => HookChain<On.Creature.orig_ReleaseGrasp, On.Creature.hook_ReleaseGrasp>.Get(static (self, grasp) => self.ReleaseBody(grasp))(this, grasp);

    private void ReleaseBody(int grasp)
    {
        if (grasps[grasp] == null)
            return;
        grasps[grasp].grabbed.grabbedBy.Remove(grasps[grasp]);
        grasps[grasp].discontinued = true;
        grasps[grasp] = null;
    }

    /// <summary>
    /// hitChunk and hitAppendage are dropped before the damage code runs, so the push always goes
    /// to the main body chunk, unlike the game, which applies the hit to the chunk that was struck.
    /// </summary>
    public virtual void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, Creature.DamageType type, float damage, float stunBonus)
        => HookChain<On.Creature.orig_Violence, On.Creature.hook_Violence>.Get(static (self, source, dir, hitChunk, hitAppendage, type, damage, stunBonus) => self.ViolenceBody(source, dir, type, damage, stunBonus))(this, source, directionAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);

    /// <summary>
    /// Damage is divided by the template's base resistance; a health state at or below 0 dies.
    /// </summary>
    private void ViolenceBody(BodyChunk source, Vector2? directionAndMomentum, Creature.DamageType type, float damage, float stunBonus)
    {
        if (source?.owner is Creature killer)
            SetKillTag(killer.abstractCreature);
        if (directionAndMomentum.HasValue && mainBodyChunk != null)
            mainBodyChunk.vel += directionAndMomentum.Value / Mathf.Max(1f, mainBodyChunk.mass * 10f);
        damage /= Template.baseDamageResistance;
        Stun((int)(damage * 30f + stunBonus));
        if (State is HealthState health)
        {
            health.health -= damage;
            if (health.health <= 0f)
                Die();
        }
        else if (damage >= 1f)
            Die();
    }

    public void Deafen(int df)
    {
    }

    public void SetKillTag(AbstractCreature killer)
    {
        killTag = killer;
        killTagCounter = 200;
    }

    public virtual void Stun(int st)
    {
        stun = Math.Max(stun, st);
    }

    public virtual void Die()
    {
        if (dead)
            return;
        dead = true;
        State.alive = false;
        Debug.Log($"[Game] {Template.type} died");
    }

    public virtual void SuckedIntoShortCut(IntVector2 entrancePos, bool carriedByOther)
        => HookChain<On.Creature.orig_SuckedIntoShortCut, On.Creature.hook_SuckedIntoShortCut>.Get(static (self, pos, carried) => self.SuckedBody(pos, carried))(this, entrancePos, carriedByOther);

    private void SuckedBody(IntVector2 entrancePos, bool carriedByOther)
    {
        inShortcut = true;
        room.game.shortcuts.SuckInCreature(this, room, room.shortcutData(entrancePos));
        room.RemoveObject(this);
        foreach (var grasp in grasps.Where(g => g?.grabbed != null))
            grasp.grabbed.room?.RemoveObject(grasp.grabbed);
    }

    public virtual void SpitOutOfShortCut(IntVector2 pos, Room newRoom, bool spitOutAllSticks)
        => HookChain<On.Creature.orig_SpitOutOfShortCut, On.Creature.hook_SpitOutOfShortCut>.Get(static (self, pos, newRoom, all) => self.SpitBody(pos, newRoom))(this, pos, newRoom, spitOutAllSticks);

    private void SpitBody(IntVector2 pos, Room newRoom)
    {
        inShortcut = false;
        shortcutDelay = 20;
        PlaceInRoom(newRoom);
        foreach (var grasp in grasps.Where(g => g?.grabbed != null))
            grasp.grabbed.PlaceInRoom(newRoom);
    }

    public class Grasp
    {
        public Creature grabber;
        public PhysicalObject grabbed;
        public int chunkGrabbed;
        public Creature.Grasp.Shareability shareability;
        public float dominance;
        public bool pacifying;
        public bool discontinued;

        public Grasp(Creature grabber, PhysicalObject grabbed, int graspUsed, int chunkGrabbed, Creature.Grasp.Shareability shareability, float dominance, bool pacifying)
        {
            this.grabber = grabber;
            this.grabbed = grabbed;
            this.chunkGrabbed = chunkGrabbed;
            this.shareability = shareability;
            this.dominance = dominance;
            this.pacifying = pacifying;
        }


        public class Shareability : ExtEnum<Shareability>
        {
            public static readonly Shareability CanOnlyShareWithNonExclusive = new("CanOnlyShareWithNonExclusive", true);
            public static readonly Shareability CanNotShare = new("CanNotShare", true);

            public Shareability(string value, bool register = false) : base(value, register)
            {
            }
        }
    }

    public class DamageType : ExtEnum<DamageType>
    {
        public static readonly DamageType Blunt = new("Blunt", true);
        public static readonly DamageType Stab = new("Stab", true);
        public static readonly DamageType Explosion = new("Explosion", true);

        public DamageType(string value, bool register = false) : base(value, register)
        {
        }
    }
}
