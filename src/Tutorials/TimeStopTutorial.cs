/*
 * Two-message tutorial for the time stop ability. It needs no index because the text names fixed
 * buttons rather than a configured key.
 */
using Nutils.hook;
using UnityEngine;

namespace TheCosmospectre.Tutorials;
internal class TimeStopTutorial : Nutils.hook.CustomTurtorial
{
    public TimeStopTutorial(Room room) : base(room, [
        Message.NewMessage("Unlocked New Ability - Time Stop Ability!", 0, 250),
        Message.NewMessage($"Press pick up and jump to pause time.", 0, 150)
        ])
    {
    }
}
