/*
 * Runs the first meeting between this slugcat and the SS oracle, with each new action loading its
 * own conversation. When the intro conversation ends, Update switches the oracle to giving the
 * mark. When the post-mark conversation ends, it moves on to the normal after-talk action with
 * getToWorking set to 1.
 */
using System;
using TheCosmospectre.Hooks;
using UnityEngine;
using static TheCosmospectre.Hooks.OracleEnums;

namespace TheCosmospectre.Oracles;
public class SSOracleCosmosBehavior : SSOracleBehavior.ConversationBehavior
{
    public SSOracleCosmosBehavior(SSOracleBehavior owner) : base(owner, CosmosFirstTalk, CosmosFirstConv)
    {
        // With MMF enabled in a story game where memoryArraysFrolicked is set, a cycle timer past
        // a quarter of the cycle is pulled back to that quarter and the day-night counter is reset
        // to 0.
        if (ModManager.MMF && owner.oracle.room.game.IsStorySession && owner.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.memoryArraysFrolicked && 
            oracle.room.world.rainCycle.timer > oracle.room.world.rainCycle.cycleLength / 4)
        {
            oracle.room.world.rainCycle.timer = oracle.room.world.rainCycle.cycleLength / 4;
            oracle.room.world.rainCycle.dayNightCounter = 0;
            
        }
    }

    public override void Update()
    {
        base.Update();
        if (owner.conversation == null || owner.conversation.slatedForDeletion)
        {
            owner.conversation = null;
            if (action == MeetCosmos_Init)
            {
                owner.NewAction(SSOracleBehavior.Action.General_GiveMark);
                owner.afterGiveMarkAction = MeetCosmos_AfterGive;
            }else if (action == MeetCosmos_AfterGive)
            {
                owner.NewAction(MeetCosmos_NormalAfterTalk);
                owner.getToWorking = 1f;
            }
        }
    }

    public override void NewAction(SSOracleBehavior.Action oldAction, SSOracleBehavior.Action newAction)
    {
        owner.movementBehavior = SSOracleBehavior.MovementBehavior.Talk;
        base.NewAction(oldAction, newAction);
        OracleHooks.TryLoadConversation(this, action);
    }
}
