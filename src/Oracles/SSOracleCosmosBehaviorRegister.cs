/*
 * Registers the first-meeting sub-behavior for the SS oracle, binds the intro and after-mark
 * actions to it, and creates SSOracleCosmosBehavior when asked. Register adds two text
 * placeholders and maps each action to its conversation. SeePlayer starts the intro when no
 * conversation with this oracle has been counted yet and starts the normal talk otherwise, adding
 * one to the count on every meeting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TheCosmospectre.Hooks;
using static TheCosmospectre.Hooks.OracleEnums;

namespace TheCosmospectre.Oracles;
public class SSOracleCosmosBehaviorRegister : TheCosmospectre.Hooks.OracleSubBehaviorRegister
{
    public override SSOracleBehavior.SubBehavior.SubBehavID Id => CosmosFirstTalk;
    public override SlugcatStats.Name Slugcat => Plugin.TheCosmospectre;
    public override System.Collections.IEnumerator BindAction()
    {
        yield return MeetCosmos_Init;
        yield return MeetCosmos_AfterGive;
    }

    public override SSOracleBehavior.SubBehavior CreateBehavior(SSOracleBehavior owner)
    {
        return new SSOracleCosmosBehavior(owner);
    }

    public override string RegionName => "SS";

    public override void Register()
    {
        OracleHooks.RegisterReplace("CollectRM", conversation =>
        {
            if (OracleHooks.TryGetGame(conversation.interfaceOwner.rainWorld, out var game) &&
                game.session is StoryGameSession session)
            {
                var data = SaveDataTool.ForceGet<CollectData>(session.saveState.deathPersistentSaveData, Plugin.CollectName);
                // Number of regions still uncollected; for example, 16 minus 5 stored entries
                // gives 11. Outside a story game, the placeholder reads NULL.
                var count = Plugin.MaxCollectCount - data.data.Count;
                return count.ToString();
            }
            return "NULL";
        });
        // Placeholder naming a random uncollected region; when all sixteen are collected there is
        // none to name, and it gives NULL as outside a story game.
        OracleHooks.RegisterReplace("CollectRG", conversation =>
        {
            if (OracleHooks.TryGetGame(conversation.interfaceOwner.rainWorld, out var game) &&
                game.session is StoryGameSession session)
            {
                var data = SaveDataTool.ForceGet<CollectData>(session.saveState.deathPersistentSaveData, Plugin.CollectName);
                var cr = data.data.Select(i => i.region);
                var str = Plugin.AllCollectRegion.Where(i => !cr.Contains(i)).ToArray();
                if (str.Length > 0)
                    return Region.GetRegionFullName(str[UnityEngine.Random.Range(0, str.Length)], Plugin.TheCosmospectre);
            }
            return "NULL";
        });

        OracleHooks.RegisterConversation(MeetCosmos_Init, CosmosFirstConv);
        OracleHooks.RegisterConversation(MeetCosmos_AfterGive, CosmosAfterGive);
    }

    public override bool SeePlayer(SSOracleBehavior self)
    {
        // For any other slugcat, returns false without changing the oracle's action.
        if (Hooks.StaticHook.MenuHooks.CurrentName != Plugin.TheCosmospectre)
            return false;
        // A count of zero means this is the first meeting. The intro action starts, shortcuts are
        // locked, and the counter is raised so that later visits take the else branch.
        if (self.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.SSaiConversationsHad == 0)
        {
            // A negative time since the player was last seen is clamped to zero before the
            // reaction.
            if (self.timeSinceSeenPlayer < 0) self.timeSinceSeenPlayer = 0;
            self.NewAction(MeetCosmos_Init);
            self.LockShortcuts();
            self.SlugcatEnterRoomReaction();
            self.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.SSaiConversationsHad += 1;
            return true;
        }
        else
        {
            // Later visits start the normal talk without locking shortcuts.
            self.NewAction(MeetCosmos_Normal);
            self.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.SSaiConversationsHad += 1;
            return true;
        }
    }
}
