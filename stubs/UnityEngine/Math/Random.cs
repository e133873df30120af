// Stand-in for UnityEngine (Unity's math types): Random, drawn from one System.Random.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random s_random = new System.Random();

		// 0..1, both ends included.
		static float value01 { get { return s_random.Next() / (float)(int.MaxValue - 1); } }

		// min included, max excluded (min when they are equal).
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			return min < max ? min + s_random.Next(max - min) : min - s_random.Next(min - max);
		}

		// Both ends included.
		public static float Range(float min, float max) { return min + (max - min) * value01; }

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_random.NextDouble() * 2.0 * System.Math.PI;
				double radius = System.Math.Sqrt(value01);
				return new Vector2((float)(radius * System.Math.Cos(angle)), (float)(radius * System.Math.Sin(angle)));
			}
		}
	}
}
