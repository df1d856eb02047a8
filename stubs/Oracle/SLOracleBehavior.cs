// Plain stand-in for the game's SL oracle behaviour: it starts its conversation when the player is there.
using MonoMod.RuntimeDetour;

public abstract class SLOracleBehavior : OracleBehavior
{
    protected SLOracleBehavior(Oracle oracle) : base(oracle)
    {
    }
}

/// <summary>
/// The first time the player is in the room it starts a conversation, then counts the encounter
/// (with the mark) in its saved <see cref="State"/>; it plays the conversation until it ends.
/// </summary>
public class SLOracleBehaviorHasMark : SLOracleBehavior
{
    public MoonConversation currentConversation;
    private bool metPlayer;

    public SLOracleBehaviorHasMark(Oracle oracle) : base(oracle)
    {
    }

    public SLOrcacleState State => oracle.room.game.GetStorySession.saveState.miscWorldSaveData.SLOracleState;

    public override void Update(bool eu)
    {
        base.Update(eu);
        if (player != null && !metPlayer)
        {
            metPlayer = true;
            InitateConversation();
            State.playerEncounters++;
            State.playerEncountersWithMark++;
        }
        currentConversation?.Update();
        if (currentConversation != null && currentConversation.slatedForDeletion)
            currentConversation = null;
    }

    /// <summary>
    /// Starts no talk of its own: the hooks choose the conversation.
    /// </summary>
    public void InitateConversation() => HookChain<On.SLOracleBehaviorHasMark.orig_InitateConversation, On.SLOracleBehaviorHasMark.hook_InitateConversation>.Get(static self => { })(this);

    public enum MiscItemType
    {
        NA
    }

    public class MoonConversation : Conversation
    {
        public MoonConversation(ID id, SLOracleBehaviorHasMark owner, MiscItemType describeItem) : base(owner, id, owner.dialogBox)
        {
            AddEvents();
        }

        /// <summary>
        /// Adds no lines of its own: the hooks add the conversation's events.
        /// </summary>
        protected void AddEvents() => HookChain<On.SLOracleBehaviorHasMark.MoonConversation.orig_AddEvents, On.SLOracleBehaviorHasMark.MoonConversation.hook_AddEvents>.Get(static self => { })(this);
    }
}

namespace On
{
    public static class SLOracleBehaviorHasMark
    {
        public delegate void orig_InitateConversation(global::SLOracleBehaviorHasMark self);
        public delegate void hook_InitateConversation(orig_InitateConversation orig, global::SLOracleBehaviorHasMark self);
        public static event hook_InitateConversation InitateConversation { add => HookChain<orig_InitateConversation, hook_InitateConversation>.Add(value); remove => HookChain<orig_InitateConversation, hook_InitateConversation>.Remove(value); }

        public static class MoonConversation
        {
            public delegate void orig_AddEvents(global::SLOracleBehaviorHasMark.MoonConversation self);
            public delegate void hook_AddEvents(orig_AddEvents orig, global::SLOracleBehaviorHasMark.MoonConversation self);
            public static event hook_AddEvents AddEvents { add => HookChain<orig_AddEvents, hook_AddEvents>.Add(value); remove => HookChain<orig_AddEvents, hook_AddEvents>.Remove(value); }
        }
    }
}
