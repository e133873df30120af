/*
 * Runs one StateMachine asset on a GameObject. Start enters the starting state by name. Every
 * Update asks the current state for its successor: when the state changes, the controller switches
 * and resets the time-in-state counter, and when it stays, it adds the frame's delta time.
 * Variable values live in parallel lists, one per type, indexed by position in
 * m_variableInstanceNames, and state items read and write them through the name-based getters and
 * setters below.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateMachineController : MonoBehaviour
{
	#region Public exposed for editor:

	[SerializeField]
	public StateMachine m_stateMachine;

	#endregion

	#region Private:

	private StateMachineState m_currentState;

	[SerializeField]
	private string m_startingState;
	private float m_timeInState = 0.0f;

	#endregion

	/// <summary>
	/// The getters and setters read each typed list at the index where the name is found here, so
	/// every typed list must be at least as long as this one.
	/// </summary>
	[HideInInspector] public List<string> m_variableInstanceNames = new List<string>();
	[HideInInspector] public List<int> m_variableIntInstances = new List<int>();
	[HideInInspector] public List<float> m_variableFloatInstances = new List<float>();
	[HideInInspector] public List<string> m_variableStringInstances = new List<string>();
	[HideInInspector] public List<bool> m_variableBoolInstances = new List<bool>();
	[HideInInspector] public List<Object> m_variableObjectInstances = new List<Object>();

	void Start()
	{
		PlayState(m_startingState);
	}
	
	private void OnChangeState()
	{
		m_timeInState = 0.0f;

		Debug.Log("Now in state " + m_currentState.Name);
	}

	public int GetVariableIndex(string name)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Setters change only the first entry with a matching name and do nothing when the name is
	/// absent. Getters likewise return the first match, or a type default (0, 0.0, empty string,
	/// false, null) when there is none.
	/// </summary>
	public void SetVariableObject(string name, Object obj)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				m_variableObjectInstances[i] = obj;
				break;
			}
		}
	}

	public Object GetVariableObject(string name)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				return m_variableObjectInstances[i];
			}
		}

		return null;
	}

	public void SetVariableInt(string name, int val)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				m_variableIntInstances[i] = val;
				break;
			}
		}
	}

	public int GetVariableInt(string name)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				return m_variableIntInstances[i];
			}
		}

		return 0;
	}

	public void SetVariableFloat(string name, float val)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				m_variableFloatInstances[i] = val;
				break;
			}
		}
	}

	public float GetVariableFloat(string name)
	{
		// timeInState is answered from the running timer before any list lookup, so an entry with
		// that name in the lists is never read here.
		if (name == "timeInState")
		{
			return m_timeInState;
		}

		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				return m_variableFloatInstances[i];
			}
		}

		return 0.0f;
	}

	public void SetVariableString(string name, string val)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				m_variableStringInstances[i] = val;
				break;
			}
		}
	}

	public string GetVariableString(string name)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				return m_variableStringInstances[i];
			}
		}

		return string.Empty;
	}

	public void SetVariableBool(string name, bool val)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				m_variableBoolInstances[i] = val;
				break;
			}
		}
	}

	public bool GetVariableBool(string name)
	{
		for (int i = 0; i < m_variableInstanceNames.Count; ++i)
		{
			if (m_variableInstanceNames[i] == name)
			{
				return m_variableBoolInstances[i];
			}
		}

		return false;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Nothing runs until a state is current; if Start could not find the starting state, the
		// controller stays idle until PlayState succeeds.
		if ((m_stateMachine == null) || (m_currentState == null))
		{
			return;
		}

		var newState = m_stateMachine.Process(this, m_currentState);

		if (newState != m_currentState)
		{
			m_currentState = newState;
			OnChangeState();
		}
		else
		{
			// The timer only grows on frames that stay in the same state; the frame that switches
			// leaves it at 0.
			m_timeInState += Time.deltaTime;
		}
	}

	public void PlayState(string name)
	{
		if (m_stateMachine == null)
		{
			Debug.LogError("No state machine set when trying to play state " + name);
			return;
		}

		var state = m_stateMachine.FindState(name);

		if (state == null)
		{
			Debug.LogWarning("Could not find state " + name);
			return;
		}

		// Playing the state that is already current does not reset the timer.
		if (m_currentState != state)
		{
			m_currentState = state;
			OnChangeState();
		}
	}
}
