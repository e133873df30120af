/*
 * A float range the inspector edits through its two private fields. It can pick a point in the
 * range, give a random value, clamp, test membership and shift both ends. Nothing keeps Min at or
 * below Max.
 */
using System;
using UnityEngine;

[Serializable]
public struct MinMax
{
	[SerializeField]
	private float m_min;
	[SerializeField]
	private float m_max;

	public float Min
	{
		get { return m_min; }
		set { m_min = value; }
	}

	public float Max
	{
		get { return m_max; }
		set { m_max = value; }
	}

	public float Length
	{
		get { return m_max - m_min; }
	}

	// The value 't' (0..1) of the way from Min to Max
	public float Range(float t)
	{
		// Lerp clamps t: over 10..20, Range(0.25) gives 12.5 and Range(1.5) gives 20.
		return Mathf.Lerp(m_min, m_max, t);
	}

	public float Random()
	{
		return UnityEngine.Random.Range(m_min, m_max);
	}

	public float Clamp(float value)
	{
		return Mathf.Clamp(value, m_min, m_max);
	}

	public bool Within(float value)
	{
		return value >= m_min && value <= m_max;
	}

	// Both ends moved by 'offset'
	public static MinMax operator +(MinMax minMax, float offset)
	{
		MinMax result = new MinMax();
		result.m_min = minMax.m_min + offset;
		result.m_max = minMax.m_max + offset;
		return result;
	}
}
