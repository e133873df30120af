using UnityEngine;

// A beam held from the gun to its target (or to a point ahead of the car) for the weapon's tracer hold time,
// then handed back to the pool.
public class WeaponTracerHeld : MonoBehaviour
{
	public Transform m_startNode;

	// offset from m_destinationObject, or the world point when there is none
	public Vector3 m_destination;

	public Transform m_destinationObject;

	public WeaponProperties m_definition;

	public Car m_source;

	public Car m_target;

	// only beams the local player fires or is hit by light up the scene
	public bool m_doLight;

	private float m_timer;
	private bool m_finished;

	private void OnEnable()
	{
		m_timer = 0f;
		m_finished = false;
	}

	private void Update()
	{
		if (m_finished || m_definition == null)
		{
			return;
		}

		foreach (Light light in GetComponentsInChildren<Light>())
		{
			light.enabled = m_doLight;
		}

		// the gun may be gone before the beam is: the beam then just runs out
		if (m_startNode != null)
		{
			Vector3 start = m_startNode.position;
			Vector3 end = m_destinationObject != null ? m_destinationObject.position + m_destination : m_destination;
			transform.position = start;
			if (end != start)
			{
				transform.rotation = Quaternion.LookRotation((end - start).normalized);
			}
			transform.localScale = new Vector3(1f, 1f, Vector3.Distance(start, end));
		}

		m_timer += Time.deltaTime;
		if (m_timer >= m_definition.m_tracerHold)
		{
			m_finished = true;
			transform.localScale = new Vector3(1f, 1f, 0f);
			m_destinationObject = null;
			Game.Instance.PooledDestroy(m_definition.m_visualTracer.gameObject, gameObject);
		}
	}
}
