using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// J37: the state machine plug-in. A machine of two states: "Closed" moves to "Open" once the int variable "count" reaches 3,
// and "Open" runs its action, SetActive(false) on the GameObject variable "door", through its MethodLink.
public class StateMachineTests : SceneTest
{
	readonly StateMachine m_machine;
	readonly StateMachineState m_closed;
	readonly StateMachineState m_open;
	readonly StateMachineController m_controller;
	readonly GameObject m_door;

	public StateMachineTests()
	{
		m_machine = ScriptableObject.CreateInstance<StateMachine>();
		m_controller = Make<StateMachineController>("Machine");
		m_door = new GameObject("Door");
		m_closed = AddState("Closed");
		m_open = AddState("Open");
		AddVariable("count", typeof(int), null);
		AddVariable("door", typeof(GameObject), m_door);
		StateMachineStateItem reached = AddItem(m_closed, StateMachineStateItem.ItemType.Condition, "count");
		reached.m_mathComparison = StateMachineStateItem.MathComparison.GreaterThanEquals;
		reached.m_intCompare = 3;
		reached.Destination = m_open;
		StateMachineStateItem close = AddItem(m_open, StateMachineStateItem.ItemType.Action, "door");
		close.m_method = new MethodLink { MethodName = "SetActive", MethodParameters = new[] { typeof(bool).FullName } };
		close.m_boolMethodParams = new[] { false };
		m_controller.m_stateMachine = m_machine;
		Set(m_controller, "m_startingState", "Closed");
	}

	StateMachineState AddState(string name)
	{
		StateMachineState state = ScriptableObject.CreateInstance<StateMachineState>();
		state.Name = name;
		state.m_parentStateMachine = m_machine;
		m_machine.m_states.Add(state);
		return state;
	}

	// The machine declares the variable; the controller holds its value, as the editor fills them.
	void AddVariable(string name, Type type, UnityEngine.Object value)
	{
		m_machine.m_variables.Add(new StateMachine.Variable { name = name, typeName = type.AssemblyQualifiedName });
		m_controller.m_variableInstanceNames.Add(name);
		m_controller.m_variableIntInstances.Add(0);
		m_controller.m_variableFloatInstances.Add(0f);
		m_controller.m_variableStringInstances.Add("");
		m_controller.m_variableBoolInstances.Add(false);
		m_controller.m_variableObjectInstances.Add(value);
	}

	static StateMachineStateItem AddItem(StateMachineState state, StateMachineStateItem.ItemType type, string variable)
	{
		StateMachineStateItem item = ScriptableObject.CreateInstance<StateMachineStateItem>();
		item.m_itemType = type;
		item.m_parentState = state;
		item.m_variableName = variable;
		state.m_items.Add(item);
		return item;
	}

	// Unity loads the machine's asset with its fields set, then each item's OnEnable finds its method.
	void LoadAsset()
	{
		foreach (StateMachineState state in m_machine.m_states)
			foreach (StateMachineStateItem item in state.m_items)
				typeof(StateMachineStateItem).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, null);
	}

	[Fact]
	public void TheStartStateIsEnteredAConditionMovesStateAndTheActionRuns()
	{
		LoadAsset();
		Engine.Frames(2);
		Assert.True(Logged(LogType.Log, "Now in state Closed"));
		Assert.True(m_door.activeSelf);

		m_controller.SetVariableInt("count", 3);
		Engine.Frames(2);

		Assert.True(Logged(LogType.Log, "Now in state Open"));
		Assert.False(m_door.activeSelf);
	}

	[Fact]
	public void TheMachineMovesOnAfterItsTimeInTheState()
	{
		StateMachineStateItem timeUp = AddItem(m_open, StateMachineStateItem.ItemType.Condition, "timeInState");
		timeUp.m_mathComparison = StateMachineStateItem.MathComparison.GreaterThanEquals;
		timeUp.m_floatCompare = 1f;
		timeUp.Destination = m_closed;
		m_controller.SetVariableInt("count", 3);
		LoadAsset();
		Engine.Frames(3);
		Assert.True(Logged(LogType.Log, "Now in state Open"));
		m_controller.SetVariableInt("count", 0);

		Engine.RunFor(0.5f);
		Assert.Single(Debug.Logged.FindAll(l => l.Value == "Now in state Closed"));
		Engine.RunFor(1f);

		Assert.Equal(2, Debug.Logged.FindAll(l => l.Value == "Now in state Closed").Count);
	}

	[Fact]
	public void WithoutAMachineOrAStateNothingIsPlayedAndItIsLogged()
	{
		m_controller.PlayState("Ajar");
		m_controller.m_stateMachine = null;
		Engine.Frames(2);

		Assert.True(Logged(LogType.Warning, "Could not find state Ajar"));
		Assert.True(Logged(LogType.Error, "No state machine set when trying to play state Closed"));
		Assert.False(Logged(LogType.Log, "Now in state"));
	}

	[Fact]
	public void AnActionWithoutItsCalleeOrMethodIsLogged()
	{
		m_controller.SetVariableObject("door", null);
		StateMachineStateItem missing = AddItem(m_open, StateMachineStateItem.ItemType.Action, "door");
		missing.m_method = new MethodLink { MethodName = "Slam" };
		LoadAsset();
		Set(m_controller, "m_startingState", "Open");

		Engine.Frames(2);

		Assert.True(Logged(LogType.Error, "Cannot find method Slam in variable door"));
		Assert.True(Logged(LogType.Error, "No object set in item in state 'Open'"));
	}
}
