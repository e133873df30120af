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
			Color c = Color.white;
			int n = m_colorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && m_colorKeys[i].time < time)
					i++;
				if (i == 0)
					c = m_colorKeys[0].color;
				else if (i == n)
					c = m_colorKeys[n - 1].color;
				else
				{
					GradientColorKey k0 = m_colorKeys[i - 1], k1 = m_colorKeys[i];
					c = Color.Lerp(k0.color, k1.color, Mathf.InverseLerp(k0.time, k1.time, time));
				}
			}
			float alpha = 1f;
			n = m_alphaKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && m_alphaKeys[i].time < time)
					i++;
				if (i == 0)
					alpha = m_alphaKeys[0].alpha;
				else if (i == n)
					alpha = m_alphaKeys[n - 1].alpha;
				else
				{
					GradientAlphaKey k0 = m_alphaKeys[i - 1], k1 = m_alphaKeys[i];
					alpha = Mathf.Lerp(k0.alpha, k1.alpha, Mathf.InverseLerp(k0.time, k1.time, time));
				}
			}
			c.a = alpha;
			return c;
		}
	}
}
