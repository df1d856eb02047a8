// Plain stand-in for the game's player: input, walking and swimming, food and karma from the save, grasps, throwing, shortcuts and its graphics.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

public class Player : Creature
{
    /// <summary>
    /// The controller input the host gives for the frames that follow.
    /// </summary>
    public static Player.InputPackage hostInput;

    public SlugcatStats slugcatStats;
    public Player.InputPackage[] input = new Player.InputPackage[10];
    public int wantToJump;
    public float airInLungs = 1f;
    public bool craftingObject;
    public Player.PlayerController controller;
    public bool isSlugpup;
    public Player onBack;
    public Player.SlugOnBack slugOnBack;
    public Player.SpearOnBack spearOnBack;
    public AbstractPhysicalObject objectInStomach;
    public float mushroomEffect;
    public int cantBeGrabbedCounter;
    public int flipDirection = 1;

    public Player(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        HookChain<On.Player.orig_ctor, On.Player.hook_ctor>.Get(static (self, ac, world) => self.PlayerCtor(ac, world))(this, abstractCreature, world);
    }

    /// <summary>
    /// Two chunks, two hands; the character, food, room and the following camera's HUD are set before the hooks run after it.
    /// </summary>
    private void PlayerCtor(AbstractCreature abstractCreature, World world)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, Vector2.zero, 9f, 0.35f), new BodyChunk(this, 1, Vector2.zero, 8f, 0.3f) };
        bodyChunkConnections = new[] { new PhysicalObject.BodyChunkConnection(bodyChunks[0], bodyChunks[1], 17f) };
        grasps = new Creature.Grasp[2];
        room = world.GetAbstractRoom(abstractCreature.pos.room)?.realizedRoom;
        var character = playerState.slugcatCharacter ?? world.game.StoryCharacter ?? RainWorldGame.startCharacter;
        slugcatStats = new SlugcatStats(character, false);
        if (world.game.session is StoryGameSession story)
            playerState.foodInStomach = story.saveState.food;
        var camera = world.game.cameras?.FirstOrDefault(c => c.followAbstractCreature == abstractCreature);
        if (camera != null && camera.hud == null)
            camera.FireUpSinglePlayerHUD(this);
    }

    public SlugcatStats.Name SlugCatClass => slugcatStats.name;
    public PlayerState playerState => abstractCreature.state as PlayerState;
    public int FoodInStomach => playerState.foodInStomach;
    public int Karma => (room?.game.session ?? abstractCreature.world.game.session) is StoryGameSession story ? story.saveState.deathPersistentSaveData.karma : 0;
    public int KarmaCap => (room?.game.session ?? abstractCreature.world.game.session) is StoryGameSession story ? story.saveState.deathPersistentSaveData.karmaCap : 0;
    public bool isRivulet => slugcatStats.name == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Rivulet;

    public void SubtractFood(int sub)
    {
        playerState.foodInStomach = Math.Max(0, playerState.foodInStomach - sub);
    }

    public override void InitiateGraphicsModule()
    {
        graphicsModule ??= new PlayerGraphics(this);
    }

    public void checkInput() => HookChain<On.Player.orig_checkInput, On.Player.hook_checkInput>.Get(static self =>
    {
        for (int i = self.input.Length - 1; i > 0; i--)
            self.input[i] = self.input[i - 1];
        // Every Player in this stub takes its input from the shared static hostInput, while the
        // game reads each player's own controller or input device.
        self.input[0] = hostInput;
        if (self.input[0].jmp && !self.input[1].jmp)
            self.wantToJump = 5;
    })(this);

    public override void Update(bool eu) => HookChain<On.Player.orig_Update, On.Player.hook_Update>.Get(static (self, eu) => self.PlayerUpdate(eu))(this, eu);

    private void PlayerUpdate(bool eu)
    {
        if (wantToJump > 0)
            wantToJump--;
        checkInput();
        if (input[0].x != 0)
            flipDirection = input[0].x;
        MovementUpdate(eu);
        base.Update(eu);
        for (int i = 0; i < grasps.Length; i++)
            if (grasps[i]?.grabbed is PhysicalObject held && !(held is Creature))
                foreach (var chunk in held.bodyChunks)
                    chunk.HardSetPosition(mainBodyChunk.pos + new Vector2(i == 0 ? -10f : 10f, -5f));
        if (input[0].thrw && !input[1].thrw)
            ThrowObject(grasps[0] != null ? 0 : 1, eu);
    }

    /// <summary>
    /// Submerged, it swims by x and y; otherwise it walks by x and jumps off the ground.
    /// </summary>
    public void MovementUpdate(bool eu) => HookChain<On.Player.orig_MovementUpdate, On.Player.hook_MovementUpdate>.Get(static (self, eu) =>
    {
        if (!self.Consious || self.room == null)
            return;
        bool submerged = self.room.water && self.mainBodyChunk.pos.y < self.room.floatWaterLevel;
        foreach (var chunk in self.bodyChunks)
        {
            if (submerged)
                chunk.vel = new Vector2(self.input[0].x, self.input[0].y) * 4f;
            else
            {
                chunk.vel.x = self.input[0].x * 4f;
                if (self.wantToJump > 0 && self.bodyChunks.Any(c => c.contactPoint.y < 0))
                    chunk.vel.y = 8f;
            }
        }
    })(this, eu);

    /// <summary>
    /// The held object flies the way the player faces and falls.
    /// </summary>
    public void ThrowObject(int grasp, bool eu)
    {
        var thrown = grasps[grasp]?.grabbed;
        if (thrown == null)
            return;
        ReleaseGrasp(grasp);
        if (thrown is Weapon weapon)
            weapon.Thrown(this, mainBodyChunk.pos, new IntVector2(flipDirection, 0), 1f, eu);
        else
            foreach (var chunk in thrown.bodyChunks)
                chunk.vel = new Vector2(flipDirection * 12f, 3f);
    }

    public int FreeHand() => Array.FindIndex(grasps, g => g == null);

    public void SlugcatGrab(PhysicalObject obj, int graspUsed) => HookChain<On.Player.orig_SlugcatGrab, On.Player.hook_SlugcatGrab>.Get(static (self, obj, graspUsed) =>
        self.Grab(obj, graspUsed, 0, Creature.Grasp.Shareability.CanOnlyShareWithNonExclusive, 0.5f, false, true))(this, obj, graspUsed);

    /// <summary>
    /// The body is empty here, so nothing is crafted or spat up. In the game this turns the held
    /// items into a crafted object.
    /// </summary>
    public void SpitUpCraftedObject() => HookChain<On.Player.orig_SpitUpCraftedObject, On.Player.hook_SpitUpCraftedObject>.Get(static self => { })(this);

    public override void NewRoom(Room newRoom) => HookChain<On.Player.orig_NewRoom, On.Player.hook_NewRoom>.Get(static (self, newRoom) => self.NewRoomBody(newRoom))(this, newRoom);

    private void NewRoomBody(Room newRoom) => base.NewRoom(newRoom);

    public override void SpitOutOfShortCut(IntVector2 pos, Room newRoom, bool spitOutAllSticks) => HookChain<On.Player.orig_SpitOutOfShortCut, On.Player.hook_SpitOutOfShortCut>.Get(static (self, pos, newRoom, all) => self.SpitPlayer(pos, newRoom, all))(this, pos, newRoom, spitOutAllSticks);

    private void SpitPlayer(IntVector2 pos, Room newRoom, bool spitOutAllSticks) => base.SpitOutOfShortCut(pos, newRoom, spitOutAllSticks);

    public void SuperHardSetPosition(Vector2 pos)
    {
        foreach (var chunk in bodyChunks)
            chunk.HardSetPosition(pos);
        var tile = room?.GetTilePosition(pos) ?? new IntVector2((int)(pos.x / 20f), (int)(pos.y / 20f));
        abstractCreature.pos.x = tile.x;
        abstractCreature.pos.y = tile.y;
    }

    public struct InputPackage
    {
        public int x;
        public int y;
        public bool jmp;
        public bool pckp;
        public bool thrw;
    }

    public class PlayerController
    {
    }

    public class SlugOnBack
    {
        public Player slugcat;

        public void DropSlug()
        {
            slugcat = null;
        }

        public void SlugToBack(Player playerToBack)
        {
            slugcat = playerToBack;
        }
    }

    public class SpearOnBack
    {
        public Spear spear;
        public AbstractPhysicalObject.AbstractObjectStick abstractStick;

        public void SpearToBack(Spear spear)
        {
            this.spear = spear;
        }
    }
}

public class PlayerGraphics : GraphicsModule
{
    public Player player;
    public Vector2[,] drawPositions = new Vector2[2, 2];
    public TailSegment[] tail;
    public float malnourished;

    public PlayerGraphics(PhysicalObject ow) : base(ow, false)
    {
        HookChain<On.PlayerGraphics.orig_ctor, On.PlayerGraphics.hook_ctor>.Get(static (self, ow) =>
        {
            self.player = ow as Player;
            self.tail = Enumerable.Range(0, 4).Select(i => new TailSegment(self, 6f - i, 4f, null, 0.85f, 1f, 1f, true)).ToArray();
        })(this, ow);
    }

    /// <summary>
    /// Body, hips, tail mesh (index 2), head, legs, two arms, two terrain hands, face.
    /// </summary>
    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => HookChain<On.PlayerGraphics.orig_InitiateSprites, On.PlayerGraphics.hook_InitiateSprites>.Get(static (self, sLeaser, rCam) =>
    {
        sLeaser.sprites = new FSprite[10];
        sLeaser.sprites[2] = TriangleMesh.MakeLongMesh(self.tail.Length, false, false);
        foreach (var (index, element) in SpriteElements)
            sLeaser.sprites[index] = new FSprite(element);
    })(this, sLeaser, rCam);

    private static readonly (int, string)[] SpriteElements = { (0, "BodyA"), (1, "HipsA"), (3, "HeadA0"), (4, "LegsA0"), (5, "PlayerArm0"), (6, "PlayerArm0"), (7, "OnTopOfTerrainHand"), (8, "OnTopOfTerrainHand"), (9, "FaceA0") };

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) => HookChain<On.PlayerGraphics.orig_AddToContainer, On.PlayerGraphics.hook_AddToContainer>.Get(static (self, sLeaser, rCam, newContatiner) =>
    {
        newContatiner ??= rCam.ReturnFContainer("Midground");
        foreach (var sprite in sLeaser.sprites.Take(10))
        {
            sprite.RemoveFromContainer();
            newContatiner.AddChild(sprite);
        }
    })(this, sLeaser, rCam, newContatiner);

    /// <summary>
    /// Sets each sprite's element and place from the body chunks, like the game does every frame.
    /// </summary>
    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) => HookChain<On.PlayerGraphics.orig_DrawSprites, On.PlayerGraphics.hook_DrawSprites>.Get(static (self, sLeaser, rCam, timeStacker, camPos) =>
    {
        foreach (var (index, element) in SpriteElements)
        {
            sLeaser.sprites[index].element = Futile.atlasManager.GetElementWithName(element);
            sLeaser.sprites[index].SetPosition(Vector2.Lerp(self.drawPositions[index < 3 ? 0 : 1, 1], self.drawPositions[index < 3 ? 0 : 1, 0], timeStacker) - camPos);
        }
    })(this, sLeaser, rCam, timeStacker, camPos);

    public override void Update() => HookChain<On.PlayerGraphics.orig_Update, On.PlayerGraphics.hook_Update>.Get(static self =>
    {
        for (int i = 0; i < 2; i++)
        {
            self.drawPositions[i, 1] = self.drawPositions[i, 0];
            self.drawPositions[i, 0] = self.player.bodyChunks[i].pos;
        }
        var prev = self.player.bodyChunks[1].pos;
        foreach (var segment in self.tail)
        {
            segment.lastPos = segment.pos;
            segment.pos = prev + new Vector2(-self.player.flipDirection * 6f, -2f);
            prev = segment.pos;
        }
    })(this);
}

public class BodyPart
{
    public Vector2 pos;
    public Vector2 lastPos;
    public Vector2 vel;
    public float rad;
}

public class TailSegment : BodyPart
{
    public float stretched = 1f;

    public TailSegment(GraphicsModule ow, float rd, float cnRd, TailSegment cnSeg, float sfFric, float aFric, float affectPrevious, bool pullInPreviousPosition)
    {
        // Only the radius is kept. The owner, connected segment, frictions and the pull flag are
        // ignored, while the game uses them to link and move the tail segments.
        rad = rd;
    }
}

public class Limb : BodyPart
{
    public Limb.Mode mode;

    public enum Mode
    {
        Dangle
    }

}
