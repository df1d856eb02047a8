/*
 * Three-message tutorial for the time reverse ability; index selects which entry of the reverse
 * key option appears in the text.
 */
using Nutils.hook;
using UnityEngine;

namespace TheCosmospectre.Tutorials;
internal class BackTutorial : Nutils.hook.CustomTurtorial
{
    public BackTutorial(Room room, int index) : base(room, [
        Message.NewMessage("Unlocked New Ability - Time Reverse Ability!", 0, 250),
        Message.NewMessage($"Hold /[{Plugin.options.reverseKey[index]}]/ to rewind time.", 0, 150),
        Message.NewMessage($"The number of times backward in time is related to karma level.", 0, 150)
        ])
    {
    }
}
