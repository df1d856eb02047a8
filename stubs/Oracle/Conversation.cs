// Plain stand-in for the game's oracle conversation: a list of dialogue events played in order.
using System.Collections.Generic;

/// <summary>
/// Plays its events one after another (a text line shows for its hold time, a wait waits) and is
/// slated for deletion when none are left. Its lines come only from the events added to it.
/// </summary>
public abstract class Conversation
{
    public OracleBehavior interfaceOwner;
    public ID id;
    public HUD.DialogBox dialogBox;
    public List<DialogueEvent> events = new();
    public bool slatedForDeletion;

    protected Conversation(OracleBehavior interfaceOwner, ID id, HUD.DialogBox dialogBox)
    {
        this.interfaceOwner = interfaceOwner;
        this.id = id;
        this.dialogBox = dialogBox;
    }

    public void Update()
    {
        if (slatedForDeletion)
            return;
        if (events.Count == 0)
        {
            slatedForDeletion = true;
            return;
        }
        var current = events[0];
        current.Update();
        if (current.IsOver)
            events.Remove(current);
    }

    /// <summary>
    /// Shows the text at once; the queued events stay.
    /// </summary>
    public void Interrupt(string text, int extraLinger)
    {
        dialogBox.NewMessage(text);
    }

    public class ID : ExtEnum<ID>
    {
        public ID(string value, bool register = false) : base(value, register)
        {
        }
    }

    public abstract class DialogueEvent
    {
        public Conversation owner;
        public int initialWait;
        public int age;
        public bool isActivated;

        protected DialogueEvent(Conversation owner, int initialWait)
        {
            this.owner = owner;
            this.initialWait = initialWait;
        }

        public virtual void Activate()
        {
            isActivated = true;
        }

        public void Update()
        {
            age++;
            if (!isActivated && age > initialWait)
                Activate();
        }

        public virtual bool IsOver => isActivated;
    }

    public class TextEvent : DialogueEvent
    {
        public string text;
        public int textLinger;

        public TextEvent(Conversation owner, int initialWait, string text, int textLinger) : base(owner, initialWait)
        {
            this.text = text;
            this.textLinger = textLinger;
        }

        public override void Activate()
        {
            base.Activate();
            owner.dialogBox.NewMessage(text);
        }

        public override bool IsOver => isActivated && age > initialWait + textLinger;
    }

    public class WaitEvent : DialogueEvent
    {
        public WaitEvent(Conversation owner, int initialWait) : base(owner, initialWait)
        {
        }
    }
}
