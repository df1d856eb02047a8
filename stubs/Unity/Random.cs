// Plain stand-in for the engine's global random generator: a small xorshift generator whose whole state is a State value.
namespace UnityEngine
{
    public static class Random
    {
        public struct State
        {
            public uint s0;
            public uint s1;
            public uint s2;
            public uint s3;
        }

        private static State current = Seeded(12345);

        public static State state
        {
            get => current;
            set => current = value;
        }

        /// <summary>A value in [0, 1].</summary>
        public static float value => Next() / (float)uint.MaxValue;

        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>An int in [min, max), or min when max is not above it.</summary>
        public static int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (uint)(max - min));

        private static State Seeded(uint seed)
        {
            // Spread the seed over the four words, never all zero.
            var s = new State { s0 = seed ^ 0x9E3779B9u, s1 = seed * 1812433253u + 1u, s2 = seed * 1664525u + 1013904223u, s3 = 0x6C078965u };
            return s;
        }

        private static uint Next()
        {
            uint t = current.s0 ^ (current.s0 << 11);
            current.s0 = current.s1;
            current.s1 = current.s2;
            current.s2 = current.s3;
            current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
            return current.s3;
        }
    }
}
