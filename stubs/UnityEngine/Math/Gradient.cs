// Stand-in for UnityEngine (Unity's math types): Gradient with its colour and alpha keys, blended linearly.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		// Unity's new Gradient is white and opaque from 0 to 1.
		GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			m_colorKeys = (GradientColorKey[])colorKeys.Clone();
			m_alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
			Array.Sort(m_colorKeys, (a, b) => a.time.CompareTo(b.time));
			Array.Sort(m_alphaKeys, (a, b) => a.time.CompareTo(b.time));
		}

		public Color Evaluate(float time)
		{
			Color c = Blend(m_colorKeys, time, k => k.time, k => k.color, Color.Lerp, Color.white);
			c.a = Blend(m_alphaKeys, time, k => k.time, k => k.alpha, Mathf.Lerp, 1f);
			return c;
		}

		// The value at time between the two keys around it; before the first key and after the last, that key's value.
		static TValue Blend<TKey, TValue>(TKey[] keys, float time, Func<TKey, float> timeOf, Func<TKey, TValue> valueOf, Func<TValue, TValue, float, TValue> lerp, TValue none)
		{
			int n = keys.Length;
			if (n == 0)
				return none;
			int i = 0;
			while (i < n && timeOf(keys[i]) < time)
				i++;
			if (i == 0)
				return valueOf(keys[0]);
			if (i == n)
				return valueOf(keys[n - 1]);
			TKey k0 = keys[i - 1], k1 = keys[i];
			return lerp(valueOf(k0), valueOf(k1), Mathf.InverseLerp(timeOf(k0), timeOf(k1), time));
		}
	}
}
