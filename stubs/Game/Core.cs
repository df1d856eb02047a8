// Plain stand-in for the game's base object model: updatables, drawables, physical objects, body chunks and creatures.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

public abstract class UpdatableAndDeletable
{
    public Room room;
    public bool slatedForDeletetion;

    public virtual void Update(bool eu)
    {
    }

    public virtual void PausedUpdate()
    {
    }

    public virtual void Destroy()
    {
        slatedForDeletetion = true;
    }
}

public interface IDrawable
{
    void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
    void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
    void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
}

public abstract class CosmeticSprite : UpdatableAndDeletable, IDrawable
{
    public Vector2 pos;
    public Vector2 lastPos;
    public Vector2 vel;

    public override void Update(bool eu)
    {
        lastPos = pos;
        pos += vel;
        base.Update(eu);
    }

    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
    }

    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        if (slatedForDeletetion || room != rCam.room)
            sLeaser.CleanSpritesAndRemove();
    }

    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
    }

    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner ??= rCam.ReturnFContainer("Foreground");
        foreach (var sprite in sLeaser.sprites)
        {
            sprite.RemoveFromContainer();
            newContatiner.AddChild(sprite);
        }
    }
}

public class GraphicsModule : IDrawable
{
    public PhysicalObject owner;
    public BodyPart[] bodyParts;

    public GraphicsModule(PhysicalObject ow, bool internalContainers)
    {
        owner = ow;
    }

    public virtual void Update()
    {
    }

    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
    }

    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        if (owner.slatedForDeletetion || owner.room != rCam.room)
            sLeaser.CleanSpritesAndRemove();
    }

    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
    }

    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner ??= rCam.ReturnFContainer("Midground");
        foreach (var sprite in sLeaser.sprites)
        {
            sprite.RemoveFromContainer();
            newContatiner.AddChild(sprite);
        }
    }
}

public class BodyChunk
{
    public PhysicalObject owner;
    public int index;
    public Vector2 pos;
    public Vector2 lastPos;
    public Vector2 vel;
    public float rad;
    public float mass;
    public IntVector2 contactPoint;

    public BodyChunk(PhysicalObject owner, int index, Vector2 pos, float rad, float mass)
    {
        this.owner = owner;
        this.index = index;
        this.pos = lastPos = pos;
        this.rad = rad;
        this.mass = mass;
    }

    /// <summary>
    /// Moves by the velocity; while the owner collides with terrain the chunk stops at a solid tile.
    /// </summary>
    public void Update()
    {
        lastPos = pos;
        var room = owner.room;
        contactPoint = new IntVector2(0, 0);
        if (room == null || !owner.CollideWithTerrain)
        {
            pos += vel;
            return;
        }
        // Only the single tile at the chunk's centre after the move is tested, and rad is not
        // used, unlike the game's terrain collision, which takes the chunk's radius into account.
        var next = new Vector2(pos.x + vel.x, pos.y);
        if (room.GetTile(next).Solid)
        {
            contactPoint.x = Math.Sign(vel.x);
            vel.x = 0f;
        }
        else
            pos.x = next.x;
        next = new Vector2(pos.x, pos.y + vel.y);
        if (room.GetTile(next).Solid)
        {
            contactPoint.y = Math.Sign(vel.y);
            if (vel.y < 0f)
                pos.y = room.MiddleOfTile(next).y + 20f;
            vel.y = 0f;
        }
        else
            pos.y = next.y;
    }

    public void HardSetPosition(Vector2 newPos)
    {
        pos = lastPos = newPos;
        vel = Vector2.zero;
    }
}

public class PhysicalObject : UpdatableAndDeletable
{
    public AbstractPhysicalObject abstractPhysicalObject;
    public BodyChunk[] bodyChunks = new BodyChunk[0];
    public PhysicalObject.BodyChunkConnection[] bodyChunkConnections = new PhysicalObject.BodyChunkConnection[0];
    public GraphicsModule graphicsModule;
    public List<Creature.Grasp> grabbedBy = new();
    public bool CollideWithTerrain = true;
    public bool CollideWithObjects = true;
    public bool canBeHitByWeapons = true;
    public bool sticksRespawned;
    public float gravity = 0.9f;
    public float airFriction = 0.999f;

    public PhysicalObject(AbstractPhysicalObject abstractPhysicalObject)
    {
        HookChain<On.PhysicalObject.orig_ctor, On.PhysicalObject.hook_ctor>.Get(static (self, apo) => self.abstractPhysicalObject = apo)(this, abstractPhysicalObject);
    }

    public BodyChunk firstChunk => bodyChunks[0];

    public override void Update(bool eu) => HookChain<On.PhysicalObject.orig_Update, On.PhysicalObject.hook_Update>.Get(static (self, eu) => self.PhysicalUpdate(eu))(this, eu);

    private void PhysicalUpdate(bool eu)
    {
        foreach (var chunk in bodyChunks)
        {
            chunk.vel.y -= (room?.gravity ?? 1f) * gravity;
            chunk.vel *= airFriction;
            chunk.Update();
        }
        foreach (var connection in bodyChunkConnections)
            connection.Update();
        if (bodyChunks.Length > 0 && room != null)
        {
            var tile = room.GetTilePosition(firstChunk.pos);
            abstractPhysicalObject.pos.x = tile.x;
            abstractPhysicalObject.pos.y = tile.y;
        }
    }

    public virtual void PlaceInRoom(Room placeRoom)
    {
        NewRoom(placeRoom);
        placeRoom.AddObject(this);
        var pos = placeRoom.MiddleOfTile(abstractPhysicalObject.pos.Tile);
        foreach (var chunk in bodyChunks)
            chunk.HardSetPosition(pos);
    }

    public virtual void NewRoom(Room newRoom)
    {
        room = newRoom;
    }

    public virtual void InitiateGraphicsModule()
    {
    }

    public virtual void HitByExplosion(float hitFac, Explosion explosion, int hitChunk)
    {
    }

    public virtual void GraphicsModuleUpdated(bool actuallyViewed, bool eu)
    {
    }

    public override void Destroy()
    {
        base.Destroy();
        abstractPhysicalObject?.Destroy();
    }

    public class BodyChunkConnection
    {
        public BodyChunk chunk1;
        public BodyChunk chunk2;
        public float distance;

        public BodyChunkConnection(BodyChunk chunk1, BodyChunk chunk2, float distance)
        {
            this.chunk1 = chunk1;
            this.chunk2 = chunk2;
            this.distance = distance;
        }

        /// <summary>
        /// Pulls the two chunks to their distance, weighted by mass.
        /// </summary>
        public void Update()
        {
            var dir = (chunk1.pos - chunk2.pos).normalized;
            float dist = Vector2.Distance(chunk1.pos, chunk2.pos);
            float share = chunk1.mass / (chunk1.mass + chunk2.mass);
            chunk1.pos -= (dist - distance) * dir * (1f - share);
            chunk2.pos += (dist - distance) * dir * share;
        }
    }

    public class Appendage
    {
        public class Pos
        {
        }
    }
}
