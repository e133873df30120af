using System;

public static class RandomExtensions
{
	static Random s_random = new Random();

	// Bell curve noise in 0..1 around 0.5 (a normal distribution of deviation 1/6, so 0 and 1 are three deviations out)
	public static double GaussianRandom()
	{
		double u1 = 1.0 - s_random.NextDouble();
		double u2 = s_random.NextDouble();
		double normal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);

		return Math.Max(0.0, Math.Min(1.0, 0.5 + normal / 6.0));
	}

	// Fisher-Yates shuffle in place
	public static void Shuffle<T>(this Random rng, T[] array)
	{
		for (int n = array.Length - 1; n > 0; n--)
		{
			int k = rng.Next(n + 1);
			T temp = array[n];
			array[n] = array[k];
			array[k] = temp;
		}
	}
}
