/*
 * Static registry mapping each event type to a list of parameterless handlers. Subscribe creates
 * the list on first use and appends, so a handler added twice runs twice. Unsubscribe removes one
 * registration and logs an error if there is none. Invoke calls a type's handlers in subscription
 * order.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public static class GlobalEvents
{
	private static Dictionary<Events, List<EventHandler>>	m_events = new Dictionary<Events, List<EventHandler>>();

	public static void Subscribe(Events eventType, EventHandler handler)
	{
		if(!m_events.ContainsKey(eventType))
		{
			m_events.Add(eventType, new List<EventHandler>());
		}

		m_events[eventType].Add(handler);
	}

	public static void Unsubscribe(Events eventType, EventHandler handler)
	{
		if(!m_events.ContainsKey(eventType))
		{
			Debug.LogError("Trying to unsubscribe from event {0}, but it's not subscribed to!");
			return;
		}

		if(!m_events[eventType].Contains(handler))
		{
			Debug.LogError("Trying to unsubscribe from event {0}, but it's not subscribed to!");
			return;
		}

		m_events[eventType].Remove(handler);
	}


	public static void Invoke(Events eventType)
	{
		if (!m_events.ContainsKey(eventType))
		{
			return;
		}

		// Iterating a copy lets handlers subscribe or unsubscribe during the call without breaking
		// the loop. Handlers added meanwhile first run on the next Invoke.
		foreach (EventHandler handler in m_events[eventType].ToArray())
		{
			handler();
		}
	}

	public delegate void EventHandler();

	public enum Events
	{
		PLAYFAB_CONNECTED,
		PLAYFAB_FAILED,

		PHOTON_FAILED,
		PHOTON_JOINED_LOBBY,
		PHOTON_JOINED_ROOM,

		PLAYFAB_GOT_NEWS,
		PLAYFAB_GOT_READONLY_DATA,

		PLAYFAB_PHOTON_AUTHENTICATED,

		RESET_UI,
		
		PLAYFAB_BANNED,
	}
}
