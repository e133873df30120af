using System;
using UnityEngine;

// The settings of one Mathf.SmoothDamp: roughly the time to reach the target, and the speed it may not pass
[Serializable]
public class SmoothDampProps
{
	[SerializeField]
	private float m_smoothTime = 0.3f;
	/// <summary>
	/// Infinity means no speed limit.
	/// </summary>
	[SerializeField]
	private float m_maxSpeed = Mathf.Infinity;

	public float SmoothTime
	{
		get { return m_smoothTime; }
	}

	public float MaxSpeed
	{
		get { return m_maxSpeed; }
	}
}
