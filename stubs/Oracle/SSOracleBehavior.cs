// Plain stand-in for the game's SS oracle behaviour: actions, sub-behaviours, giving the mark and its conversations.
using System;
using System.Collections.Generic;
using MonoMod.RuntimeDetour;

/// <summary>
/// Sees the player once it is in the room, switches sub-behaviours on each new action, gives the
/// mark and then goes on with <see cref="afterGiveMarkAction"/>, and plays its conversation.
/// </summary>
public class SSOracleBehavior : OracleBehavior
{
    public Action action = Action.Idle;
    public Action afterGiveMarkAction = Action.Idle;
    public int inActionCounter;
    public int timeSinceSeenPlayer = -1;
    public float getToWorking;
    public MovementBehavior movementBehavior = MovementBehavior.Idle;
    public SubBehavior currSubBehavior;
    public List<SubBehavior> allSubBehaviors = new();
    public PebblesConversation conversation;
    private bool shortcutsLocked;

    public SSOracleBehavior(Oracle oracle) : base(oracle)
    {
        currSubBehavior = new SubBehavior(this, SubBehavior.SubBehavID.General);
        allSubBehaviors.Add(currSubBehavior);
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        inActionCounter++;
        if (player != null)
        {
            if (timeSinceSeenPlayer < 0)
                SeePlayer();
            timeSinceSeenPlayer++;
        }
        if (action == Action.General_GiveMark && inActionCounter == 40)
        {
            oracle.room.game.GetStorySession.saveState.deathPersistentSaveData.theMark = true;
            Console.WriteLine("[Oracle] * gives the mark *");
            NewAction(afterGiveMarkAction);
        }
        currSubBehavior.Update();
        conversation?.Update();
        if (getToWorking >= 1f && shortcutsLocked)
            UnlockShortcuts();
    }

    /// <summary>
    /// The body behind the hooks only starts the sighting count at 0. The game's own SeePlayer also
    /// picks the oracle's next action from the save state; in this stub, that is left to the hooks.
    /// </summary>
    public void SeePlayer() => HookChain<On.SSOracleBehavior.orig_SeePlayer, On.SSOracleBehavior.hook_SeePlayer>.Get(static self => self.SeePlayerBody())(this);

    private void SeePlayerBody()
    {
        if (timeSinceSeenPlayer < 0)
            timeSinceSeenPlayer = 0;
    }

    public void NewAction(Action nextAction) => HookChain<On.SSOracleBehavior.orig_NewAction, On.SSOracleBehavior.hook_NewAction>.Get(static (self, nextAction) => self.NewActionBody(nextAction))(this, nextAction);

    /// <summary>
    /// The game's own actions all run in the general sub-behaviour.
    /// </summary>
    private void NewActionBody(Action nextAction)
    {
        var oldAction = action;
        inActionCounter = 0;
        action = nextAction;
        var general = allSubBehaviors.Find(behavior => behavior.ID == SubBehavior.SubBehavID.General);
        general.Activate(oldAction, nextAction);
        if (currSubBehavior != general)
            currSubBehavior.Deactivate();
        currSubBehavior = general;
    }

    public void InitateConversation(Conversation.ID convoId, ConversationBehavior convBehav)
    {
        if (conversation != null)
            conversation.slatedForDeletion = true;
        conversation = new PebblesConversation(this, convBehav, convoId, dialogBox);
    }

    public void LockShortcuts()
    {
        shortcutsLocked = true;
        oracle.room.shortcutsLocked = true;
    }

    public void UnlockShortcuts()
    {
        shortcutsLocked = false;
        oracle.room.shortcutsLocked = false;
    }

    public void SlugcatEnterRoomReaction()
    {
        Console.WriteLine("[Oracle] * turns to the player *");
    }

    public class Action : ExtEnum<Action>
    {
        public static readonly Action Idle = new("Idle", true);
        public static readonly Action General_GiveMark = new("General_GiveMark", true);

        public Action(string value, bool register = false) : base(value, register)
        {
        }
    }

    public enum MovementBehavior
    {
        Idle,
        Talk
    }

    /// <summary>
    /// One state of the oracle: activated with the action that starts it, updated while current.
    /// </summary>
    public class SubBehavior
    {
        public SSOracleBehavior owner;
        public SubBehavID ID;

        public SubBehavior(SSOracleBehavior owner, SubBehavID ID)
        {
            this.owner = owner;
            this.ID = ID;
        }

        public Oracle oracle => owner.oracle;
        public Action action => owner.action;

        public virtual void Activate(Action oldAction, Action newAction)
        {
            NewAction(oldAction, newAction);
        }

        public virtual void NewAction(Action oldAction, Action newAction)
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual void Update()
        {
        }

        public class SubBehavID : ExtEnum<SubBehavID>
        {
            public static readonly SubBehavID General = new("General", true);

            public SubBehavID(string value, bool register = false) : base(value, register)
            {
            }
        }
    }

    public class ConversationBehavior : SubBehavior
    {
        /// <summary>
        /// The conversation id is ignored and not kept, unlike the game's class, which stores it in
        /// a field.
        /// </summary>
        public ConversationBehavior(SSOracleBehavior owner, SubBehavID ID, Conversation.ID convoID) : base(owner, ID)
        {
        }
    }

    public class PebblesConversation : Conversation
    {
        /// <summary>
        /// convBehav is ignored here, whereas the game's conversation keeps it in a field.
        /// </summary>
        public PebblesConversation(SSOracleBehavior owner, ConversationBehavior convBehav, ID id, HUD.DialogBox dialogBox) : base(owner, id, dialogBox)
        {
            AddEvents();
        }

        /// <summary>
        /// Adds no lines of its own: the hooks add the conversation's events.
        /// </summary>
        protected void AddEvents() => HookChain<On.SSOracleBehavior.PebblesConversation.orig_AddEvents, On.SSOracleBehavior.PebblesConversation.hook_AddEvents>.Get(static self => { })(this);
    }
}

namespace On
{
    public static class SSOracleBehavior
    {
        public delegate void orig_SeePlayer(global::SSOracleBehavior self);
        public delegate void hook_SeePlayer(orig_SeePlayer orig, global::SSOracleBehavior self);
        public static event hook_SeePlayer SeePlayer { add => HookChain<orig_SeePlayer, hook_SeePlayer>.Add(value); remove => HookChain<orig_SeePlayer, hook_SeePlayer>.Remove(value); }

        public delegate void orig_NewAction(global::SSOracleBehavior self, global::SSOracleBehavior.Action nextAction);
        public delegate void hook_NewAction(orig_NewAction orig, global::SSOracleBehavior self, global::SSOracleBehavior.Action nextAction);
        public static event hook_NewAction NewAction { add => HookChain<orig_NewAction, hook_NewAction>.Add(value); remove => HookChain<orig_NewAction, hook_NewAction>.Remove(value); }

        public static class PebblesConversation
        {
            public delegate void orig_AddEvents(global::SSOracleBehavior.PebblesConversation self);
            public delegate void hook_AddEvents(orig_AddEvents orig, global::SSOracleBehavior.PebblesConversation self);
            public static event hook_AddEvents AddEvents { add => HookChain<orig_AddEvents, hook_AddEvents>.Add(value); remove => HookChain<orig_AddEvents, hook_AddEvents>.Remove(value); }
        }
    }
}
