/*
 * Three-message tutorial for the gravity ability; index picks which entry of the gravity key
 * option is printed, once for holding and once for double-clicking.
 */
using System;
using Nutils.hook;
using UnityEngine;

namespace TheCosmospectre.Tutorials;
internal class GravityTutorial : Nutils.hook.CustomTurtorial
{
    public GravityTutorial(Room room, int index) : base(room, [
        Message.NewMessage("Unlocked New Ability - Gravity Ability!", 0, 250),
        Message.NewMessage($"Hold /[{Plugin.options.gravityKey[index]}]/ to adjust the gravity with the left and right arrow keys.", 0, 150),
        Message.NewMessage($"Double-click /[{Plugin.options.gravityKey[index]}]/ to turn on or off gravity adjustment.", 0, 150)
        ])
    {
    }
}
