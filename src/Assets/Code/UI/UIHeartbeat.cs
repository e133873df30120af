/*
 * Pulses the object's uniform scale by sampling m_scale across a loop of m_time seconds,
 * restarting at zero.
 */
using UnityEngine;

public class UIHeartbeat : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve m_scale;
	[SerializeField]
	private float m_time;
	private float timer;
	// Update is called once per frame
	void Update ()
	{
		transform.localScale = Vector3.one * m_scale.Evaluate(timer/m_time);
		timer += Time.deltaTime;

		if(timer > m_time)
		{
			timer = 0f;
		}
	}

}
