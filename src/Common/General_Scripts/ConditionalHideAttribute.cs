/*
 * An attribute that only stores its arguments: one or two source field names, an integer that
 * stays -1 when none is given, and a HideInInspector flag that defaults to false. Each constructor
 * fills a subset of these and leaves the rest at their initializers.
 */
using System;
using UnityEngine;

[AttributeUsage (AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
public class ConditionalHideAttribute : PropertyAttribute
{
	//The name of the bool field that will be in control
	public string ConditionalSourceField = string.Empty;
    /// <summary>
    /// Stays empty unless the two-field constructor is used.
    /// </summary>
    public string ConditionalSourceField2 = string.Empty;
    public int ConditionalSourceFieldInt = -1;
	public bool HideInInspector = false;

	public ConditionalHideAttribute(string conditionalSourceField)
	{
		this.ConditionalSourceField = conditionalSourceField;
		this.HideInInspector = false;
	}

	public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector)
	{
		this.ConditionalSourceField = conditionalSourceField;
		this.HideInInspector = hideInInspector;
	}

    public ConditionalHideAttribute(string conditionalSourceField, string conditionalSourceField2, bool hideInInspector)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.ConditionalSourceField2 = conditionalSourceField2;
        this.HideInInspector = hideInInspector;
    }
    /// <summary>
    /// A call with a name and an int picks this overload; a name and a bool picks the two-argument
    /// one above.
    /// </summary>
    public ConditionalHideAttribute(string conditionalSourceField, int conditionalSourceFieldInt, bool hideInInspector = false)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.ConditionalSourceFieldInt = conditionalSourceFieldInt;
        this.HideInInspector = hideInInspector;
    }
}
