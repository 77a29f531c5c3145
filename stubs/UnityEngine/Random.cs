// Stands in for the Unity engine: UnityEngine.Random (seedable, on System.Random).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static int s_Seed = Environment.TickCount;
        private static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_Rng = new System.Random(seed);
        }

        // In [0, 1], both ends included.
        public static float value { get { return (float)(s_Rng.Next(0, 0x1000001) / (double)0x1000000); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        // From min up to, not including, max (or from max, not included, up to min when min > max).
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return s_Rng.Next(min, max);
            return s_Rng.Next(max, min) + 1;
        }

        // Uniform over all rotations.
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = Range(0f, 2f * Mathf.PI), u3 = Range(0f, 2f * Mathf.PI);
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
