/*
 * Inspector attributes that only store data: the name of a source field and, for
 * EnumHideAttribute, an enum value held as an int. Any hiding is done by whatever code reads them.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
public class ConditionalHideAttribute : PropertyAttribute
{
    public string conditionalSourceField = "";

    public ConditionalHideAttribute(string conditionalSourceField)
    {
        this.conditionalSourceField = conditionalSourceField;
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
public class EnumHideAttribute : ConditionalHideAttribute
{
    public int enumVal;

    /// <summary>
    /// The enum value is kept as an int, so it is compared against the source field's value as a
    /// number.
    /// </summary>
    public EnumHideAttribute(string conditionalSourceField, int enumVal) : base(conditionalSourceField)
    {
        this.enumVal = enumVal;
    }
}
