/*
 * Holds a machine's states and its declared variables and looks both up by name. The controller
 * drives it each frame by passing the current state to Process.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class StateMachine : ScriptableObject
{
	[Serializable]
	public class Variable
	{
		public string name;
		public string typeName;
		public bool local;
	}

	public List<StateMachineState> m_states;
	public List<Variable> m_variables; // Name-type pairs, type is assembly qualified name.

	/// <summary>
	/// Every new machine starts with a float variable named timeInState, which the controller
	/// answers from its own timer instead of its variable lists.
	/// </summary>
	public StateMachine()
	{
		m_states = new List<StateMachineState>();
		
		var timeInStateVar = new Variable();
		timeInStateVar.name = "timeInState";
		timeInStateVar.typeName = typeof(float).AssemblyQualifiedName;

		m_variables = new List<Variable> { timeInStateVar }; 
	}

	public StateMachineState FindState(string name)
	{
		foreach (var state in m_states)
		{
			if (state.Name == name)
			{
				return state;
			}
		}

		return null;
	}

	public StateMachineState Process(StateMachineController controller, StateMachineState state)
	{
		return state.Process(controller);
	}

	public string GetVariableType(string variableName)
	{
		foreach (var variable in m_variables)
		{
			if (variable.name == variableName)
			{
				return variable.typeName;
			}
		}

		return string.Empty;
	}
}
