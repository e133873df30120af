/*
 * Forwards one global event to a UnityEvent set in the inspector. By default it listens only while
 * enabled. With m_callWhenDisabled it subscribes once in Awake and stays subscribed until quit or
 * destroy. The m_subscribed flag prevents double registration and unmatched unsubscribes.
 */
using System;
using UnityEngine;

public class GlobalEventHandler : MonoBehaviour
{
	public GlobalEvents.Events	m_eventType;
	public UnityEngine.Events.UnityEvent	m_event;

	[SerializeField]
	private bool		m_callWhenDisabled;

	private bool m_subscribed;

	private void Awake()
	{
		if (m_callWhenDisabled)
		{
			Subscribe();
		}
	}

	private void OnEnable()
	{
		if (!m_callWhenDisabled)
		{
			Subscribe();
		}
	}

	private void OnDisable()
	{
		if (!m_callWhenDisabled)
		{
			Unsubscribe();
		}
	}

	private void OnApplicationQuit()
	{
		Unsubscribe();
	}


	private void Subscribe()
	{
		if(m_subscribed)
		{
			Debug.Log("Attempting to re-subscribe!");
			return;
		}

		GlobalEvents.Subscribe(m_eventType, OnEvent);
		m_subscribed = true;
	}

	private void Unsubscribe()
	{
		if(m_subscribed)
		{
			GlobalEvents.Unsubscribe(m_eventType, OnEvent);
			m_subscribed = false;
		}
	}

	void OnDestroy()
	{
		Unsubscribe();
	}

	void OnEvent()
	{
		m_event.Invoke();
	}
}
