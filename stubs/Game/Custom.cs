// Plain stand-in for the game's helper library: integer vectors and the small math helpers the code calls.
using System;
using UnityEngine;

namespace RWCustom
{
    public struct IntVector2
    {
        public int x;
        public int y;

        public IntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector2 ToVector2() => new Vector2(x, y);

        public static IntVector2 FromVector2(Vector2 vec) => new IntVector2((int)vec.x, (int)vec.y);

        public static IntVector2 operator -(IntVector2 a, IntVector2 b) => new IntVector2(a.x - b.x, a.y - b.y);

        public static bool operator ==(IntVector2 a, IntVector2 b) => a.x == b.x && a.y == b.y;

        public static bool operator !=(IntVector2 a, IntVector2 b) => !(a == b);

        public override bool Equals(object obj) => obj is IntVector2 other && other == this;

        public override int GetHashCode() => x * 1000 + y;

        public override string ToString() => $"({x}, {y})";
    }

    public static class Custom
    {
        /// <summary>
        /// Nothing in this stub sets this field, so it stays null unless other code assigns it,
        /// while the game fills it with its running RainWorld when it starts.
        /// </summary>
        public static RainWorld rainWorld;

        public static float LerpMap(float val, float fromA, float fromB, float toA, float toB) => Mathf.Lerp(toA, toB, Mathf.InverseLerp(fromA, fromB, val));

        public static float LerpAndTick(float from, float to, float lerp, float tick)
        {
            from = Mathf.Lerp(from, to, lerp);
            return from < to ? Mathf.Min(from + tick, to) : Mathf.Max(from - tick, to);
        }

        public static float LerpCircEaseOut(float start, float end, float amount) => Mathf.Lerp(start, end, Mathf.Sqrt(1f - Mathf.Pow(amount - 1f, 2f)));

        public static Vector2 DegToVec(float deg) => new Vector2(Mathf.Sin(deg * Mathf.Deg2Rad), Mathf.Cos(deg * Mathf.Deg2Rad));

        public static float VecToDeg(Vector2 v) => Mathf.Atan2(v.x, v.y) * Mathf.Rad2Deg;

        public static Vector2 DirVec(Vector2 from, Vector2 to) => (to - from).normalized;

        public static float Dist(Vector2 a, Vector2 b) => Vector2.Distance(a, b);

        public static Vector2 PerpendicularVector(Vector2 v) => new Vector2(-v.y, v.x);

        public static Vector2 RNV() => DegToVec(UnityEngine.Random.value * 360f);

        public static Color hexToColor(string hex) => new Color(Convert.ToInt32(hex.Substring(0, 2), 16) / 255f,
            Convert.ToInt32(hex.Substring(2, 2), 16) / 255f, Convert.ToInt32(hex.Substring(4, 2), 16) / 255f);

        public static string GetDisplayFont() => "DisplayFont";
    }
}
