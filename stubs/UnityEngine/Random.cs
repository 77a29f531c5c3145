// Stands in for the Unity engine: UnityEngine.Random. Its whole state is the int "seed": each draw moves it on, so
// reading seed after draws and setting it back later continues the same sequence (as the game's Rnd does).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static int s_State = Environment.TickCount;

        public static int seed
        {
            get { return s_State; }
            set { s_State = value; }
        }

        // Steps the state by a fixed odd constant (every state is reached) and mixes it into 32 random bits.
        private static uint Next()
        {
            s_State = unchecked(s_State + (int)0x9E3779B9);
            uint z = (uint)s_State;
            z = (z ^ (z >> 16)) * 0x7FEB352Du;
            z = (z ^ (z >> 15)) * 0x846CA68Bu;
            return z ^ (z >> 16);
        }

        // In [0, 1], both ends included.
        public static float value { get { return (float)((Next() >> 8) / (double)0xFFFFFF); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        // From min up to, not including, max (or from max, not included, up to min when min > max).
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long low = Math.Min(min, max), span = Math.Abs((long)max - min);
            long r = low + (long)(((ulong)Next() * (ulong)span) >> 32);
            return (int)(min < max ? r : r + 1);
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
