/*
 * Empty PropertyAttribute marker, usable on classes, structs, fields and properties, that carries
 * no data of its own.
 */
using UnityEngine;

[System.AttributeUsage (System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Field | System.AttributeTargets.Property, Inherited = true)]
public class BoldTogglerAttribute : PropertyAttribute
{
    public BoldTogglerAttribute()
    {
    }
}
