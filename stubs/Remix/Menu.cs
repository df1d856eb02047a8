// Plain stand-in for the game's menu parts the settings code names: the menu colours and the mod menu.
using MonoMod.RuntimeDetour;
using UnityEngine;

namespace Menu
{
    public static class MenuColorEffect
    {
        public static readonly Color rgbWhite = Color.white;
    }

    /// <summary>
    /// The mod menu; the host calls <see cref="AfterModApplyingActions"/> once it has set
    /// <see cref="ModManager.ActiveMods"/> to the applied list.
    /// </summary>
    public class ModdingMenu
    {
        public void AfterModApplyingActions() => HookChain<On.Menu.ModdingMenu.orig_AfterModApplyingActions, On.Menu.ModdingMenu.hook_AfterModApplyingActions>
            .Get(static self => self.AfterModApplyingActionsBody())(this);

        private void AfterModApplyingActionsBody() => System.Console.WriteLine($"[mods] applied: {string.Join(", ", ModManager.ActiveMods.ConvertAll(mod => mod.id))}");
    }
}

namespace On.Menu
{
    public static class ModdingMenu
    {
        public delegate void orig_AfterModApplyingActions(global::Menu.ModdingMenu self);
        public delegate void hook_AfterModApplyingActions(orig_AfterModApplyingActions orig, global::Menu.ModdingMenu self);
        public static event hook_AfterModApplyingActions AfterModApplyingActions { add => HookChain<orig_AfterModApplyingActions, hook_AfterModApplyingActions>.Add(value); remove => HookChain<orig_AfterModApplyingActions, hook_AfterModApplyingActions>.Remove(value); }
    }
}
