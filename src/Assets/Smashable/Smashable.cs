/*
 * An object that a car smashes once. ThrowObjects frees and flings its Rigidbody pieces, and
 * ResetObject puts them back at the local poses Awake recorded. Awake falls back to every child
 * Rigidbody when none are assigned. Only a smash by the local player's car scores, reports its id
 * over the network, may give a token and triggers the gem.
 */
using UnityEngine;

public class Smashable : MonoBehaviour
{
	public enum States
	{
		Ready,
		Smashed,
	}

	public int m_points = 10;

	[SerializeField]
	private Rigidbody[] m_pieces;

	[SerializeField]
	private float m_throwSpeed = 10f;

	[SerializeField]
	private float m_throwUp = 3f;

	[SerializeField]
	private GameObject m_gemMarker;

	private States m_state = States.Ready;
	[SerializeField]
	private int m_uniqueID = -1;
	private bool m_isGemSpawner;
	private Vector3[] m_startPositions;
	private Quaternion[] m_startRotations;

	public States GetSmashedState
	{
		get { return m_state; }
	}

	void Awake()
	{
		if (m_pieces == null || m_pieces.Length == 0)
		{
			m_pieces = GetComponentsInChildren<Rigidbody>();
		}

		m_startPositions = new Vector3[m_pieces.Length];
		m_startRotations = new Quaternion[m_pieces.Length];
		for (int i = 0; i < m_pieces.Length; i++)
		{
			m_startPositions[i] = m_pieces[i].transform.localPosition;
			m_startRotations[i] = m_pieces[i].transform.localRotation;
		}
	}

	public void SetUniqueID(int id)
	{
		m_uniqueID = id;
	}

	public void SetGemSpawner(bool gemSpawner)
	{
		m_isGemSpawner = gemSpawner;
		if (m_gemMarker != null)
		{
			m_gemMarker.SetActive(gemSpawner);
		}
	}

	// A car drove through: the pieces fly off along its heading. Only the local player's car scores here;
	// the other cars' smashes come in over the network.
	public void ThrowObjects(Vector3 direction, float speedFactor, Car car)
	{
		// A second hit before ResetObject does nothing, so points and the network report come once
		// per smash.
		if (m_state != States.Ready)
		{
			return;
		}
		m_state = States.Smashed;

		for (int i = 0; i < m_pieces.Length; i++)
		{
			m_pieces[i].isKinematic = false;
			// Example: direction (0,0,1), speed factor 2, m_throwSpeed 10 and m_throwUp 3 give a
			// velocity of (0,3,20).
			m_pieces[i].velocity = direction * m_throwSpeed * speedFactor + Vector3.up * m_throwUp;
		}

		if (car == null || car != Car.LocalPlayerCar)
		{
			return;
		}

		car.AddScore(m_points, true);
		// The id is cast to short, so it must fit in -32768..32767 to arrive intact.
		car.SmashedSmashableNetwork((short)m_uniqueID);

		// When a token is already ready, TokenChance is not called at all, so one smash gives at
		// most one token.
		if (car.NextTokenReady || car.TokenChance(m_points))
		{
			car.NextTokenReady = false;
			car.AddTokens(1);
		}

		if (m_isGemSpawner)
		{
			SetGemSpawner(false);
			SmashableMaster.Instance.ClearGemMarker(this);
			car.TriggerGemCollect(m_uniqueID);
		}
	}

	// Puts the pieces back and makes it ready to smash again, as a gem spawner or not.
	public void ResetObject(bool gemSpawner)
	{
		for (int i = 0; i < m_pieces.Length; i++)
		{
			m_pieces[i].isKinematic = true;
			m_pieces[i].velocity = Vector3.zero;
			m_pieces[i].angularVelocity = Vector3.zero;
			m_pieces[i].transform.localPosition = m_startPositions[i];
			m_pieces[i].transform.localRotation = m_startRotations[i];
		}

		m_state = States.Ready;
		SetGemSpawner(gemSpawner);
	}
}
