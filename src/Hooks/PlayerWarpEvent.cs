/*
 * Runs the base realize-event step, then, if the realized creature is a player with a registered
 * module, warps it from the stored old room, passing false.
 */
namespace TheCosmospectre.Hooks
{
    public class PlayerWarpEvent : RealizeCreatureEvent
    {
        SaveData.WarpData oldRoom;

        public PlayerWarpEvent(Player creature, SaveData.WarpData oldRoom) : base(creature)
        {
            this.oldRoom = oldRoom;
        }

        public override void DoEventAtThisTick(AbstractCreature creature, CreatureEvent nextTick)
        {
            base.DoEventAtThisTick(creature, nextTick);

            if (creature.realizedCreature is Player player 
                && PlayerHooks.modules.TryGetValue(player, out var module))
                module.Warp(player, oldRoom, false);
        }
    }
}
