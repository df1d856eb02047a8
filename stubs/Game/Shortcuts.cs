// Plain stand-in for the game's shortcut travel: a creature that enters an entrance rides a vessel for a few frames and comes out of the connected room's entrance.
using System;
using System.Collections.Generic;
using System.Linq;
using RWCustom;

public class ShortcutHandler
{
    public RainWorldGame game;
    public List<ShortcutHandler.ShortCutVessel> transportVessels = new();
    public List<ShortcutHandler.ShortCutVessel> betweenRoomsWaitingLobby = new();
    public List<ShortcutHandler.Vessel> borderTravelVessels = new();

    public ShortcutHandler(RainWorldGame game)
    {
        this.game = game;
    }

    /// <summary>
    /// Puts the creature in a vessel at the entrance, bound for the room its exit leads to.
    /// </summary>
    public void SuckInCreature(Creature creature, Room room, ShortcutData shortCut)
    {
        var vessel = new ShortcutHandler.ShortCutVessel(shortCut.StartTile, creature, room.abstractRoom, 6);
        vessel.destination = shortCut.destNode >= 0 && shortCut.destNode < room.abstractRoom.connections.Length ? room.abstractRoom.connections[shortCut.destNode] : -1;
        transportVessels.Add(vessel);
    }

    public void Update()
    {
        foreach (var vessel in transportVessels.ToList())
        {
            vessel.lastPositions = vessel.lastPositions.Skip(1).Append(vessel.pos).ToArray();
            if (--vessel.wait <= 0)
            {
                SpitOutCreature(vessel);
                transportVessels.Remove(vessel);
            }
        }
    }

    /// <summary>
    /// Lets the creature out of the connected room's entrance back to the room it came from, or where it went in.
    /// </summary>
    public void SpitOutCreature(ShortcutHandler.ShortCutVessel vessel)
    {
        var target = vessel.destination >= 0 ? game.world.GetAbstractRoom(vessel.destination) : vessel.room;
        target.RealizeRoom(game.world, game);
        int node = Math.Max(0, target.ExitIndex(vessel.room.index));
        var exit = target == vessel.room ? vessel.pos : target.realizedRoom.LocalCoordinateOfNode(node).Tile;
        vessel.creature.abstractCreature.ChangeRooms(new WorldCoordinate(target.index, exit.x, exit.y, node));
        vessel.creature.SpitOutOfShortCut(exit, target.realizedRoom, true);
    }

    public class Vessel
    {
        public Creature creature;
        public AbstractRoom room;
        public IntVector2 pos;
        public IntVector2[] lastPositions = new IntVector2[4];

        public Vessel(Creature creature, AbstractRoom room)
        {
            this.creature = creature;
            this.room = room;
        }
    }

    public class ShortCutVessel : Vessel
    {
        public int wait;
        public int destination;

        public ShortCutVessel(IntVector2 pos, Creature creature, AbstractRoom room, int wait) : base(creature, room)
        {
            this.pos = pos;
            this.wait = wait;
        }
    }
}
