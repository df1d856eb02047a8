/*
 * Registers the SS oracle's repeat-visit behavior for this slugcat and implements it as a
 * conversation sub-behavior. When the normal action begins, NewAction picks a conversation from
 * collection progress and the saved oracle flags, then loads its text. Update waits for that
 * conversation to end, unlocks shortcuts and switches to the after-talk action.
 */
using SlugBase.SaveData;
using System;
using System.Collections.Generic;
using System.Linq;
using TheCosmospectre.Hooks;
using static TheCosmospectre.Hooks.OracleEnums;

namespace TheCosmospectre.Oracles;
internal class SSOracleCosmosNormalBehaviorRegister : TheCosmospectre.Hooks.OracleSubBehaviorRegister
{
    public override SSOracleBehavior.SubBehavior.SubBehavID Id => CosmosNormalTalk;
    public override SlugcatStats.Name Slugcat => Plugin.TheCosmospectre;
    public override System.Collections.IEnumerator BindAction()
    {
        yield return MeetCosmos_Normal;
        yield return MeetCosmos_NormalAfterTalk;
    }

    public override SSOracleBehavior.SubBehavior CreateBehavior(SSOracleBehavior owner)
    {
        return new CosmosNormalBehavior(owner);
    }
}
internal class CosmosNormalBehavior : SSOracleBehavior.ConversationBehavior
{
    public CosmosNormalBehavior(SSOracleBehavior owner) : base(owner, CosmosNormalTalk, CosmosPlaceHolder)
    {
    }

    public override void Update()
    {
        base.Update();
        if ((owner.conversation == null || owner.conversation.slatedForDeletion) && action == MeetCosmos_Normal)
        {
            owner.conversation = null;
            owner.UnlockShortcuts();
            owner.NewAction(MeetCosmos_NormalAfterTalk);
        }
    }

    public override void NewAction(SSOracleBehavior.Action oldAction, SSOracleBehavior.Action newAction)
    {
        base.NewAction(oldAction, newAction);
        owner.movementBehavior = SSOracleBehavior.MovementBehavior.Idle;
        if (newAction == MeetCosmos_Normal)
        {
            var slugbaseData = oracle.room.game.GetStorySession.saveState.miscWorldSaveData.GetSlugBaseData();
            var data = slugbaseData.ForceGet<OracleData>(Plugin.OracleName);
            var collect = oracle.room.game.GetStorySession.saveState.deathPersistentSaveData.ForceGet<CollectData>(Plugin.CollectName);
            var con = CosmosNormalConv;
            // A full collection picks one of three talks. The max-karma talk plays once when karma
            // is 9; otherwise the all-collected talk plays once; otherwise a repeatable talk
            // plays. Any changed flags are then written back to the world save. For example, a
            // first full visit at karma 5 plays the all-collected talk, and a later visit at karma
            // 9 still plays the max-karma talk.
            if (collect.data.Count == Plugin.MaxCollectCount)
            {
                if (!data.fpAllCollectWithMaxKarma && oracle.room.game.GetStorySession.saveState.deathPersistentSaveData.karma == 9)
                {
                    data.fpAllCollect = true;
                    data.fpAllCollectWithMaxKarma = true;
                    con = Hooks.OracleEnums.CosmosAllCollectMax;
                }
                else if (!data.fpAllCollect)
                {
                    data.fpAllCollect = true;
                    con = Hooks.OracleEnums.CosmosAllCollect;
                }
                else
                {
                    con = Hooks.OracleEnums.CosmosAllCollectNormal;
                }
                slugbaseData.Set(Plugin.OracleName, data);
            }
            // Only conversations whose file name lacks "Normal" lock shortcuts. Update unlocks
            // them once the conversation ends in either case.
            if (!con.value.Contains("Normal"))
                owner.LockShortcuts();
            owner.InitateConversation(CosmosPlaceHolder, this);
            // "Normal" files hold several sections marked by '^'; index -1 picks one at random.
            OracleHooks.LoadTextFromCustomFile(owner.conversation, con.value, (con.value.Contains("Normal")) ? '^' : (char?)null, -1);
        }
    }
}
