// Plain stand-in for the hook library's generated IL events: adding a manipulator only records it.
using MonoMod.Cil;

namespace IL
{
    public static class AbstractSpear
    {
        /// <summary>
        /// In every event here, remove is empty, so a recorded manipulator stays after it is
        /// unsubscribed. The hook library's generated IL events work differently: removing a
        /// manipulator there undoes its edit of the method.
        /// </summary>
        public static new event ILContext.Manipulator ToString { add => ILContext.Record("AbstractSpear.ToString", value); remove { } }
    }

    public static class BubbleGrass
    {
        public static event ILContext.Manipulator Update { add => ILContext.Record("BubbleGrass.Update", value); remove { } }
    }

    public static class Centipede
    {
        public static event ILContext.Manipulator Violence { add => ILContext.Record("Centipede.Violence", value); remove { } }
    }

    public static class DaddyCorruption
    {
        public static class Bulb
        {
            public static event ILContext.Manipulator Update { add => ILContext.Record("DaddyCorruption.Bulb.Update", value); remove { } }
        }
    }

    public static class Player
    {
        public static event ILContext.Manipulator GrabUpdate { add => ILContext.Record("Player.GrabUpdate", value); remove { } }
        public static event ILContext.Manipulator TerrainImpact { add => ILContext.Record("Player.TerrainImpact", value); remove { } }
        public static event ILContext.Manipulator Update { add => ILContext.Record("Player.Update", value); remove { } }
        public static event ILContext.Manipulator UpdateBodyMode { add => ILContext.Record("Player.UpdateBodyMode", value); remove { } }
    }

    public static class SSOracleBehavior
    {
        public static event ILContext.Manipulator Update { add => ILContext.Record("SSOracleBehavior.Update", value); remove { } }
    }

    public static class SaveState
    {
        public static event ILContext.Manipulator AbstractPhysicalObjectFromString { add => ILContext.Record("SaveState.AbstractPhysicalObjectFromString", value); remove { } }
    }
}

namespace IL.MoreSlugcats
{
    public static class SingularityBomb
    {
        public static event ILContext.Manipulator Update { add => ILContext.Record("SingularityBomb.Update", value); remove { } }
    }
}
