/*
 * Evaluates a state's items in list order each frame. Actions run as they are reached, and the
 * first condition that holds ends the pass with its destination, or with this state when no
 * destination is set; later items are skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StateMachineState : ScriptableObject
{
	public string Name;

	[HideInInspector]
	public StateMachine m_parentStateMachine;

	public List<StateMachineStateItem> m_items = new List<StateMachineStateItem>();

	public StateMachineState Process(StateMachineController controller)
	{
		foreach (var item in m_items)
		{
			if (item.m_itemType == StateMachineStateItem.ItemType.Condition)
			{
				bool success = false;

				// Default items succeed unconditionally; a non-default condition with no variable
				// name never succeeds.
				if (item.m_isDefault)
				{
					success = true;
				}
				else if (item.m_variableName != string.Empty)
				{
					var variable = controller.GetVariableObject(item.m_variableName);
					success = item.AskQuestion(variable, controller);
				}

				if (success)
				{
					if (item.Destination == null)
					{
						return this;
					}
					else
					{
						return item.Destination;
					}
				}
			}
		    else if (item.m_itemType == StateMachineStateItem.ItemType.Action)
			{
				var variable = controller.GetVariableObject(item.m_variableName);
				item.RunAction(variable, controller);
			}
		}

	    return this;
	}
}
