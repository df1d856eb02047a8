/*
 * Three-message tutorial for the warp ability, showing both the set-home key and the warp key from
 * the option entries at index.
 */
using Nutils.hook;
using UnityEngine;

namespace TheCosmospectre.Tutorials;
internal class WarpTutorial : Nutils.hook.CustomTurtorial
{
    public WarpTutorial(Room room, int index) : base (room, [
        Message.NewMessage("Unlocked New Ability - Warp Ability!", 0, 250),
        Message.NewMessage($"Press /[{Plugin.options.setHomeKey[index]}]/ and use the arrow keys to set the warp anchor point.", 0, 150),
        Message.NewMessage($"Press /[{Plugin.options.warpKey[index]}]/ and use the arrow keys to warp", 0, 150)
        ])
    {
    }
}
