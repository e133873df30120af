using System;

// The method a state machine item calls on its variable: the method's name and the full type names of its parameters,
// from which StateMachineStateItem finds the method by reflection
[Serializable]
public class MethodLink
{
	public string MethodName = string.Empty;
	public string[] MethodParameters = new string[0];
}
