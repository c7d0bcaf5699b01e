// Stand-in for the Unity 4 engine's UnityEngine.Random: a seedable xorshift128 generator.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		static int s_Seed;
		static uint s_X, s_Y, s_Z, s_W;

		static Random()
		{
			seed = Environment.TickCount;
		}

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_X = (uint)value;
				s_Y = s_X * 1812433253u + 1u;
				s_Z = s_Y * 1812433253u + 1u;
				s_W = s_Z * 1812433253u + 1u;
			}
		}

		static uint Next()
		{
			uint t = s_X ^ (s_X << 11);
			s_X = s_Y;
			s_Y = s_Z;
			s_Z = s_W;
			s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
			return s_W;
		}

		// 0 to 1, both inclusive.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		// min inclusive, max inclusive.
		public static float Range(float min, float max)
		{
			float t = value;
			return t * min + (1f - t) * max;
		}

		// min inclusive, max exclusive; min when they are equal.
		public static int Range(int min, int max)
		{
			if (min < max) return (int)((long)min + Next() % (uint)((long)max - min));
			if (min > max) return (int)((long)min - Next() % (uint)((long)min - max));
			return min;
		}
	}
}
