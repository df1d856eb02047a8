// Plain stand-in for the game's oracle: the physical oracle object and the base of its behaviours.
using System;

/// <summary>
/// An oracle realized in its room: SL in SL_AI, SS anywhere else (SS_AI). Its behaviour runs each update.
/// </summary>
public class Oracle : PhysicalObject
{
    public OracleID ID;
    public OracleBehavior oracleBehavior;

    public Oracle(AbstractPhysicalObject abstractPhysicalObject, Room room) : base(abstractPhysicalObject)
    {
        this.room = room;
        ID = room.abstractRoom.name == "SL_AI" ? OracleID.SL : OracleID.SS;
        oracleBehavior = ID == OracleID.SL ? new SLOracleBehaviorHasMark(this) : new SSOracleBehavior(this);
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        oracleBehavior.Update(eu);
    }

    public class OracleID : ExtEnum<OracleID>
    {
        public static readonly OracleID SS = new("SS", true);
        public static readonly OracleID SL = new("SL", true);

        public OracleID(string value, bool register = false) : base(value, register)
        {
        }
    }
}

/// <summary>
/// What an oracle does: finds the player in its room and owns the dialog box its talks print through.
/// </summary>
public abstract class OracleBehavior
{
    public Oracle oracle;
    public Player player;
    public HUD.DialogBox dialogBox = new();

    protected OracleBehavior(Oracle oracle)
    {
        this.oracle = oracle;
    }

    public RainWorld rainWorld => oracle.room.game.rainWorld;

    public virtual void Update(bool eu)
    {
        player = null;
        foreach (var abstractPlayer in oracle.room.game.Players)
        {
            if (abstractPlayer.realizedCreature is Player found && found.room == oracle.room)
            {
                player = found;
                break;
            }
        }
    }
}

namespace HUD
{
    /// <summary>
    /// The oracle's dialog box: nothing is drawn, each message is printed as it is shown.
    /// </summary>
    public class DialogBox
    {
        public void NewMessage(string text)
        {
            Console.WriteLine("[Oracle] " + text);
        }
    }
}
