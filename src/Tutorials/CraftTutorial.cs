/*
 * Two-message tutorial on crafting from rocks or a spear. Unlike the ability tutorials, it takes
 * no player index because no key is shown.
 */
using Nutils.hook;
using UnityEngine;

namespace TheCosmospectre.Tutorials;
internal class CraftTutorial : Nutils.hook.CustomTurtorial
{
    public CraftTutorial(Room room) : base (room, [
        Message.NewMessage("Use two rocks, long press to pick up and consume 2 food points to make a singularity bomb.", 0, 150),
        Message.NewMessage("Use a spear, long press to pick up and consume 1 food point to make Star Spear", 0, 150)
        ])
    {
    }
}
