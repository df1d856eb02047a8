// Plain stand-in for the engine's keyboard input: the host sets the held keys each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static HashSet<KeyCode> held = new();
        private static HashSet<KeyCode> lastHeld = new();

        /// <summary>Called by the host once a frame: the keys held now; the previous set becomes last frame's.</summary>
        public static void SetKeys(IEnumerable<KeyCode> keys)
        {
            lastHeld = held;
            held = new HashSet<KeyCode>(keys);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !lastHeld.Contains(key);
    }

    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        LeftControl, RightControl, LeftShift, RightShift, LeftAlt,
        Space, Return, Escape, Tab
    }
}
