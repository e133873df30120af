/*
 * Describes one condition or action inside a state and carries it out through reflection. OnEnable
 * uses the parent machine's variable type to resolve either a method, with its constant arguments
 * pre-filled, or a property or field, and caches the results in private fields. At run time
 * AskQuestion compares a method result, member value or controller variable against a literal or
 * another controller variable. RunAction invokes the method, assigns the member or sets a
 * controller variable. Both read what OnEnable cached, and OnEnable needs m_parentState and its
 * parent machine whenever a variable name is set.
 */
using System;
using System.Reflection;
using AnimatorExtensions;
using UnityEngine;

[Serializable]
public class StateMachineStateItem : ScriptableObject
{
	#region Enums:
	public enum ItemType
	{
		None,
		Condition,
		Action,
	}

	public enum MathComparison
	{
		LessThan = 0,
		LessThanEquals,
		Equals,
		NotEquals,
		GreaterThanEquals,
		GreaterThan,
	}
	
	public enum NonMathComparison
	{
		Equals = 0,
		NotEquals, 
	}
	#endregion

	#region Serialized in the editor:

	/// <summary>
	/// Name of the controller variable the item targets; its object value is the callee for methods
	/// and members, and its declared type selects the reflection lookups.
	/// </summary>
	public string m_variableName = string.Empty;
	public string m_fieldName = string.Empty;
	/// <summary>
	/// When not empty, names a controller variable whose value replaces the literal m_intCompare,
	/// m_floatCompare, m_stringCompare or m_boolCompare.
	/// </summary>
	public string m_variableCompare = string.Empty;
	public ItemType m_itemType;
	public StateMachineState m_parentState;

	public StateMachineState Destination;

	public MethodLink m_method;
	/// <summary>
	/// Constant arguments are each read at the parameter's own index, so the array for a
	/// parameter's type must reach that index. For slots where m_runtimeFill is true,
	/// m_objectVariableParams names the controller variable to use instead.
	/// </summary>
	public string[] m_stringMethodParams = new string[0];
	public int[] m_intMethodParams = new int[0];
	public float[] m_floatMethodParams = new float[0];
	public bool[] m_boolMethodParams = new bool[0];
	public string[] m_objectVariableParams = new string[0];
	public bool[] m_runtimeFill = new bool[0];

	public bool m_isDefault;
	/// <summary>
	/// Full type name (such as System.Int32) of the value being compared or assigned, unlike
	/// variable types, which are stored as assembly qualified names.
	/// </summary>
	public string m_compareType;
	public MathComparison m_mathComparison;
	public NonMathComparison m_nonMathComparison;
	public UnityEngine.Object m_objectCompare;
	public string m_stringCompare;
	public float m_floatCompare;
	public int m_intCompare;
	public bool m_boolCompare;

	#endregion

	#region In-code only variables

	/// <summary>
	/// Set only by OnEnable; when m_actionMethodInfo, m_fieldInfo and m_propertyInfo are all null,
	/// RunAction falls through to setting a controller variable.
	/// </summary>
	private MethodInfo m_actionMethodInfo;
	private PropertyInfo m_propertyInfo;
	private FieldInfo m_fieldInfo;
	/// <summary>
	/// Argument array reused on every call: constant slots stay as OnEnable set them, and runtime
	/// slots are overwritten before each invoke.
	/// </summary>
	private object[] m_actionMethodParams;
	/// <summary>
	/// True when the method is the Animator IsState extension, which AskQuestion calls directly
	/// instead of through reflection.
	/// </summary>
	private bool m_extension;
	private MethodInfo m_methodInfo;

	#endregion

	/// <summary>
	/// Returns the literal m_intCompare unless m_variableCompare names a variable. For example,
	/// literal 5 with m_variableCompare "ammo" returns the controller's ammo value, or 0 if no such
	/// variable exists. The float, string and bool versions follow the same rule.
	/// </summary>
	private int GetIntCompare(StateMachineController controller)
	{
		var compareVal = m_intCompare;

		if (m_variableCompare != string.Empty)
		{
			compareVal = controller.GetVariableInt(m_variableCompare);
		}

		return compareVal;
	}

	private float GetFloatCompare(StateMachineController controller)
	{
		var compareVal = m_floatCompare;

		if (m_variableCompare != string.Empty)
		{
			compareVal = controller.GetVariableFloat(m_variableCompare);
		}

		return compareVal;
	}

	private string GetStringCompare(StateMachineController controller)
	{
		var compareVal = m_stringCompare;

		if (m_variableCompare != string.Empty)
		{
			compareVal = controller.GetVariableString(m_variableCompare);
		}

		return compareVal;
	}

	private bool GetBoolCompare(StateMachineController controller)
	{
		var compareVal = m_boolCompare;

		if (m_variableCompare != string.Empty)
		{
			compareVal = controller.GetVariableBool(m_variableCompare);
		}

		return compareVal;
	}

	/// <summary>
	/// Runs in three stages: invoke the cached method if there is one, then assign to the resolved
	/// field or property. With no member and no method but a variable name set, it instead writes
	/// the compare value into that controller variable. A null callee logs an error and returns
	/// before invoking or assigning.
	/// </summary>
	public void RunAction(UnityEngine.Object calleeObject, StateMachineController controller)
	{
		if (m_actionMethodInfo != null)
		{
			if (calleeObject == null)
			{
				Debug.LogError("No object set in item in state '" + m_parentState.Name + "'");
				return;
			}

			// Runtime slots are refreshed from controller variables according to the parameter's
			// declared type, and anything other than int, float, string or bool is taken from the
			// object list.
			for (int i = 0; i < m_runtimeFill.Length; ++i)
			{
			    if (m_runtimeFill[i])
			    {
			        if (m_actionMethodInfo.GetParameters()[i].ParameterType == typeof(int))
			        {
			            m_actionMethodParams[i] = controller.GetVariableInt(m_objectVariableParams[i]);
			        }
			        else if (m_actionMethodInfo.GetParameters()[i].ParameterType == typeof(float))
			        {
			            m_actionMethodParams[i] = controller.GetVariableFloat(m_objectVariableParams[i]);
			        }
			        else if (m_actionMethodInfo.GetParameters()[i].ParameterType == typeof(string))
			        {
			            m_actionMethodParams[i] = controller.GetVariableString(m_objectVariableParams[i]);
			        }
			        else if (m_actionMethodInfo.GetParameters()[i].ParameterType == typeof(bool))
			        {
			            m_actionMethodParams[i] = controller.GetVariableBool(m_objectVariableParams[i]);
			        }
			        else
			        {
			            m_actionMethodParams[i] = controller.GetVariableObject(m_objectVariableParams[i]);
			        }
			    }
			}

			m_actionMethodInfo.Invoke(calleeObject, m_actionMethodParams);
		}

		string intString = typeof(int).FullName;
		string floatString = typeof(float).FullName;
		string stringString = typeof(string).FullName;
		string boolString = typeof(bool).FullName;

		if (m_fieldInfo != null)
		{
			if (calleeObject == null)
			{
				Debug.LogError("No object set in item in state '" + m_parentState.Name + "'");
				return;
			}

			// The member is written with the compare value chosen by m_compareType; a type outside
			// the four listed writes nothing.
			if (m_compareType == intString)
			{
				m_fieldInfo.SetValue(calleeObject, GetIntCompare(controller));
			}
			else if (m_compareType == floatString)
			{
				m_fieldInfo.SetValue(calleeObject, GetFloatCompare(controller));
			}
			else if (m_compareType == stringString)
			{
				m_fieldInfo.SetValue(calleeObject, GetStringCompare(controller));
			}
			else if (m_compareType == boolString)
			{
				m_fieldInfo.SetValue(calleeObject, GetBoolCompare(controller));
			}
		}
		else if (m_propertyInfo != null)
		{
			if (calleeObject == null)
			{
				Debug.LogError("No object set in item in state '" + m_parentState.Name + "'");
				return;
			}

			if (m_compareType == intString)
			{
				m_propertyInfo.SetValue(calleeObject, GetIntCompare(controller), null);
			}
			else if (m_compareType == floatString)
			{
				m_propertyInfo.SetValue(calleeObject, GetFloatCompare(controller), null);
			}
			else if (m_compareType == stringString)
			{
				m_propertyInfo.SetValue(calleeObject, GetStringCompare(controller), null);
			}
			else if (m_compareType == boolString)
			{
				m_propertyInfo.SetValue(calleeObject, GetBoolCompare(controller), null);
			}
		}
		else if ((m_actionMethodInfo == null) && (m_variableName != string.Empty))
		{
			// No method to call, but they've set a value to set.
			var variableType = controller.m_stateMachine.GetVariableType(m_variableName);

			// Here m_variableName's declared type decides which setter runs; for example, an int
			// variable with m_intCompare 3 and no m_variableCompare is set to 3.
			if (variableType == typeof(int).AssemblyQualifiedName)
			{
				controller.SetVariableInt(m_variableName, GetIntCompare(controller));
			}
			else if (variableType == typeof(float).AssemblyQualifiedName)
			{
				controller.SetVariableFloat(m_variableName, GetFloatCompare(controller));
			}
			else if (variableType == typeof(string).AssemblyQualifiedName)
			{
				controller.SetVariableString(m_variableName, GetStringCompare(controller));
			}
			else if (variableType == typeof(bool).AssemblyQualifiedName)
			{
				controller.SetVariableBool(m_variableName, GetBoolCompare(controller));
			}
			else
			{
				Debug.LogError("I can't set variable " + m_variableName + " in state " + m_parentState.Name + ", its type is " + variableType);
			}
		}
	}

	/// <summary>
	/// Reads the field if one was resolved, otherwise the property; the as-cast yields null when
	/// the stored value is of another type.
	/// </summary>
	private int? GetFieldValueInt(object calleeObject)
	{
		if (m_fieldInfo != null)
		{
			return m_fieldInfo.GetValue(calleeObject) as int?;
		}
		else
		{
			return m_propertyInfo.GetValue(calleeObject, null) as int?;
		}
	}
	private float? GetFieldValueFloat(object calleeObject)
	{
		if (m_fieldInfo != null)
		{
			return m_fieldInfo.GetValue(calleeObject) as float?;
		}
		else
		{
			return m_propertyInfo.GetValue(calleeObject, null) as float?;
		}
	}

	private string GetFieldValueString(object calleeObject)
	{
		if (m_fieldInfo != null)
		{
			return m_fieldInfo.GetValue(calleeObject) as string;
		}
		else
		{
			return m_propertyInfo.GetValue(calleeObject, null) as string;
		}
	}

	private bool? GetFieldValueBool(object calleeObject)
	{
		if (m_fieldInfo != null)
		{
			return m_fieldInfo.GetValue(calleeObject) as bool?;
		}
		else
		{
			return m_propertyInfo.GetValue(calleeObject, null) as bool?;
		}
	}

	/// <summary>
	/// valA is the observed value and valB the comparison target; for example, GreaterThan with 3
	/// and 5 returns false. Values outside the enum return false.
	/// </summary>
	private bool IntCompare(int valA, int valB)
	{
		switch (m_mathComparison)
		{
			case MathComparison.Equals:
				{
					return valA == valB;
				}
			case MathComparison.NotEquals:
				{
					return valA != valB;
				}
			case MathComparison.GreaterThan:
				{
					return valA > valB;
				}
			case MathComparison.GreaterThanEquals:
				{
					return valA >= valB;
				}
			case MathComparison.LessThan:
				{
					return valA < valB;
				}
			case MathComparison.LessThanEquals:
				{
					return valA <= valB;
				}
			default:
				{
					return false;
				}
		}
	}

	/// <summary>
	/// Same ordering as IntCompare; Equals and NotEquals compare the floats exactly, with no
	/// tolerance.
	/// </summary>
	private bool FloatCompare(float valA, float valB)
	{
		switch (m_mathComparison)
		{
			case MathComparison.Equals:
			{
				return valA == valB;
			}
			case MathComparison.NotEquals:
			{
				return valA != valB;
			}
			case MathComparison.GreaterThan:
			{
				return valA > valB;
			}
			case MathComparison.GreaterThanEquals:
			{
				return valA >= valB;
			}
			case MathComparison.LessThan:
			{
				return valA < valB;
			}
			case MathComparison.LessThanEquals:
			{
				return valA <= valB;
			}
			default:
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Any setting other than Equals acts as NotEquals.
	/// </summary>
	private bool StringCompare(string valA, string valB)
	{
		if (m_nonMathComparison == NonMathComparison.Equals)
		{
			return valA == valB;
		}
		else
		{
			return valA != valB;
		}
	}

	/// <summary>
	/// Picks its source in this order: a member named by m_fieldName, then the cached method's
	/// return value, then the controller variable named by m_variableName, and finally a null test
	/// on calleeObject. Cases it cannot decide return false.
	/// </summary>
	public bool AskQuestion(UnityEngine.Object calleeObject, StateMachineController controller)
	{
		if (m_fieldName == string.Empty)
		{
			if (m_actionMethodInfo != null)
			{
				for (int i = 0; i < m_runtimeFill.Length; ++i)
				{
					if (m_runtimeFill[i])
					{
					    if (m_actionMethodInfo.GetParameters()[i].ParameterType == typeof(int))
					    {
					        m_actionMethodParams[i] = controller.GetVariableInt(m_objectVariableParams[i]);
					    }
					    else if (m_actionMethodInfo.GetParameters()[i].ParameterType == typeof(float))
					    {
					        m_actionMethodParams[i] = controller.GetVariableFloat(m_objectVariableParams[i]);
					    }
					    else if (m_actionMethodInfo.GetParameters()[i].ParameterType == typeof(string))
					    {
					        m_actionMethodParams[i] = controller.GetVariableString(m_objectVariableParams[i]);
					    }
					    else if (m_actionMethodInfo.GetParameters()[i].ParameterType == typeof(bool))
					    {
					        m_actionMethodParams[i] = controller.GetVariableBool(m_objectVariableParams[i]);
					    }
					    else
					    {
					        m_actionMethodParams[i] = controller.GetVariableObject(m_objectVariableParams[i]);
					    }
					}
				}

				// The extension path reads the state name from argument slot 1 and calls IsState
				// on the callee as an Animator; NotEquals inverts the answer.
				if (m_extension)
				{
					var animator = calleeObject as Animator;
					var stateToCheck = m_actionMethodParams[1] as string;

					var result = animator.IsState(stateToCheck);

					if (m_nonMathComparison == NonMathComparison.NotEquals)
					{
						result = !result;
					}

					return result;
				}
				else
				{
					string intString = typeof(int).FullName;
					string floatString = typeof(float).FullName;
					string stringString = typeof(string).FullName;
					string boolString = typeof(bool).FullName;

					if (m_compareType == intString)
					{
						// The boxed return is cast to the type named by m_compareType and
						// unwrapped, so the method's return type has to match it.
						var val = m_actionMethodInfo.Invoke(calleeObject, m_actionMethodParams) as int?;
						return IntCompare(val.Value, GetIntCompare(controller)); ;
					}
					else if (m_compareType == floatString)
					{
						var val = m_actionMethodInfo.Invoke(calleeObject, m_actionMethodParams) as float?;
						return FloatCompare(val.Value, GetFloatCompare(controller)); ;
					}
					else if (m_compareType == stringString)
					{
						var val = m_actionMethodInfo.Invoke(calleeObject, m_actionMethodParams) as string;
						return StringCompare(val, GetStringCompare(controller));
					}
					else if (m_compareType == boolString)
					{
						var val = m_actionMethodInfo.Invoke(calleeObject, m_actionMethodParams) as bool?;
						// Bool checks start from true rather than m_boolCompare, so with no
						// m_variableCompare they test whether the value is true (Equals) or false
						// (NotEquals).
						var compareVal = true;

						if (m_variableCompare != string.Empty)
						{
							compareVal = controller.GetVariableBool(m_variableCompare);
						}

						if (m_nonMathComparison == NonMathComparison.Equals)
						{
							return val.Value == compareVal;
						}
						else
						{
							return val.Value != compareVal;
						}
					}
				}
			}			
			else
			{
				// Without a method, the variable's declared type picks the comparison. For
				// example, the float timeInState variable with GreaterThanEquals and
				// m_floatCompare 2 becomes true once the state has run for two seconds.
				var variableType = controller.m_stateMachine.GetVariableType(m_variableName);

				// Default to comparing the variable on the state machine.
				if (variableType == typeof(int).AssemblyQualifiedName)
				{
					return IntCompare(controller.GetVariableInt(m_variableName), GetIntCompare(controller));
				}
				else if (variableType == typeof(float).AssemblyQualifiedName)
				{
					return FloatCompare(controller.GetVariableFloat(m_variableName), GetFloatCompare(controller));
				}
				else if (variableType == typeof(string).AssemblyQualifiedName)
				{
					return StringCompare(controller.GetVariableString(m_variableName), GetStringCompare(controller));
				}
				else if (variableType == typeof(bool).AssemblyQualifiedName)
				{
					var compareVal = true;

					if (m_variableCompare != string.Empty)
					{
						compareVal = controller.GetVariableBool(m_variableCompare);
					}

					if (m_nonMathComparison == NonMathComparison.Equals)
					{
						return controller.GetVariableBool(m_variableName) == compareVal;
					}
					else
					{
						return controller.GetVariableBool(m_variableName) != compareVal;
					}
				}

				// They could also be comparing null.
				if (m_nonMathComparison == NonMathComparison.Equals)
				{
					// When called from a state, calleeObject is the variable's object value.
					// Equals succeeds on null and NotEquals on non-null, and anything else falls
					// through to false.
					if (calleeObject == null)
					{
						return true;
					}
				}
				else if (m_nonMathComparison == NonMathComparison.NotEquals)
				{
					if (calleeObject != null)
					{
						return true;
					}
				}
			}
		}
		else
		{
			string intString = typeof(int).FullName;
			string floatString = typeof(float).FullName;
			string stringString = typeof(string).FullName;
			string boolString = typeof(bool).FullName;

			if (m_compareType == intString)
			{
				// Member reads use the same comparisons as method results, with the target taken
				// from GetIntCompare and its siblings.
				return IntCompare(GetFieldValueInt(calleeObject).Value, GetIntCompare(controller));
			}
			else if (m_compareType == floatString)
			{
				return FloatCompare(GetFieldValueFloat(calleeObject).Value, GetFloatCompare(controller));
			}
			else if (m_compareType == stringString)
			{
				return StringCompare(GetFieldValueString(calleeObject), GetStringCompare(controller));
			}
			else if (m_compareType == boolString)
			{
				var compareVal = true;

				if (m_variableCompare != string.Empty)
				{
					compareVal = controller.GetVariableBool(m_variableCompare);
				}

				switch (m_nonMathComparison)
				{
					case NonMathComparison.Equals:
						{
							// The nullable read is compared with lifted operators, so a null read
							// fails Equals and passes NotEquals.
							return GetFieldValueBool(calleeObject) == compareVal;
						}
					case NonMathComparison.NotEquals:
						{
							return GetFieldValueBool(calleeObject) != compareVal;
						}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Unity calls this when the asset is enabled or loaded, and it turns the serialized names into
	/// cached reflection data. The variable's type comes from the parent machine's assembly
	/// qualified name, so an unknown variable or a type that cannot be loaded leaves everything
	/// unresolved.
	/// </summary>
	private void OnEnable()
	{
		Type objectType = null;

		if (m_variableName != string.Empty)
		{
			var typeString = m_parentState.m_parentStateMachine.GetVariableType(m_variableName);

			if (typeString != string.Empty)
			{
				objectType = System.Type.GetType(m_parentState.m_parentStateMachine.GetVariableType(m_variableName));
			}
		}

		if (objectType != null)
		{
			if (m_method.MethodName != string.Empty)
			{
				// IsState on an Animator variable is bound to the static extension method instead
				// of a lookup on the Animator type.
				if (m_method.MethodName == "IsState" && objectType == typeof(Animator))
				{
					m_actionMethodInfo = typeof(AnimatorExtensions.AnimatorExtensions).GetMethod("IsState");
					m_extension = true;
				}
				
				Type[] methodParamTypes = new Type[m_method.MethodParameters.Length];

				// A shorter m_runtimeFill is replaced with an all-false array of the parameter
				// count, so every slot is then treated as a constant.
				if (m_runtimeFill.Length < methodParamTypes.Length)
				{
					m_runtimeFill = new bool[methodParamTypes.Length];
				}

				if (!m_extension)
				{
					bool typesFound = true;

					// Parameter types are resolved from their stored names; a single unresolvable
					// name logs an error and skips the method lookup.
					for (int i = 0; i < m_method.MethodParameters.Length; ++i)
					{
						Type parameterType = System.Type.GetType(m_method.MethodParameters[i]);

						if (parameterType == null)
						{
							Debug.LogError("Cannot find type " + m_method.MethodParameters[i]);
							typesFound = false;
							break;
						}

						methodParamTypes[i] = parameterType;
					}

					if (typesFound)
					{
						m_actionMethodInfo = objectType.GetMethod(m_method.MethodName, methodParamTypes);
					}
				}

				if (m_actionMethodInfo != null)
				{
					m_actionMethodParams = new object[m_method.MethodParameters.Length];

					for (int i = 0; i < m_method.MethodParameters.Length; ++i)
					{
					    // Constant slots are copied from the serialized array for the parameter's
					    // type at the same index; slots of other types are left null here.
					    if (!m_runtimeFill[i])
					    {
					        if (m_method.MethodParameters[i] == typeof(string).FullName)
					        {
					            m_actionMethodParams[i] = m_stringMethodParams[i];
					        }
					        else if (m_method.MethodParameters[i] == typeof(int).FullName)
					        {
					            m_actionMethodParams[i] = m_intMethodParams[i];
					        }
					        else if (m_method.MethodParameters[i] == typeof(float).FullName)
					        {
					            m_actionMethodParams[i] = m_floatMethodParams[i];
					        }
					        else if (m_method.MethodParameters[i] == typeof(bool).FullName)
					        {
					            m_actionMethodParams[i] = m_boolMethodParams[i];
					        }
                        }
					}
				}
				else
				{
					Debug.LogError("Cannot find method " + m_method.MethodName + " in variable " + m_variableName);
				}
			}
			else if (m_fieldName != string.Empty)
			{
				// A property of that name is preferred; the field is searched only when no such
				// property exists.
				m_propertyInfo = objectType.GetProperty(m_fieldName);

				if (m_propertyInfo == null)
				{
					m_fieldInfo = objectType.GetField(m_fieldName);
				}
				
				if (m_propertyInfo == null && m_fieldInfo == null)
				{
					Debug.LogError("Cannot find field " + m_fieldName + " in variable " + m_variableName + ", state " + m_parentState.Name);
				}
			}
		}
	}
}
