// Stand-in for the engine's Random: a shared pseudo-random source (seeded from STUB_RANDOM_SEED when set).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly object s_Lock = new object();
        static System.Random s_Rng = CreateDefault();

        static System.Random CreateDefault()
        {
            string seed = Environment.GetEnvironmentVariable("STUB_RANDOM_SEED");
            if (!string.IsNullOrEmpty(seed) && int.TryParse(seed.Trim(), out int s))
                return new System.Random(s);
            return new System.Random();
        }

        public static void InitState(int seed)
        {
            lock (s_Lock)
                s_Rng = new System.Random(seed);
        }

        // A number in 0..1 (both ends included).
        public static float value
        {
            get
            {
                lock (s_Lock)
                    return (float)(s_Rng.Next(0, 16777217) / 16777216.0);
            }
        }

        // A float in min..max, both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // An int in min..max-1 (max excluded); min when the two are equal.
        public static int Range(int min, int max)
        {
            lock (s_Lock)
            {
                if (min < max)
                    return s_Rng.Next(min, max);
                if (min > max)
                    return s_Rng.Next(max + 1, min + 1);
                return min;
            }
        }
    }
}
