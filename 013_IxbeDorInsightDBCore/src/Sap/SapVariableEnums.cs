/*
 * Defines three SAP variable enums backed by ulong: how a value is selected, what kind of variable
 * it is, and whether entry is optional or mandatory. Each member carries an EnumMember marker and
 * a Description string equal to its own name.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore.Sap;

/// <summary>
/// Values are consecutive from 0 to 4, so they act as distinct codes, not as combinable flags.
/// </summary>
public enum ESapVariableSelectionType : ulong
{
    [EnumMember()]
    [Description("Unknown")]
    Unknown = 0x00,
    [EnumMember()]
    [Description("Value")]
    Value = 0x01,
    [EnumMember()]
    [Description("Interval")]
    Interval = 0x02,
    [EnumMember()]
    [Description("Complex")]
    Complex = 0x03,
    [EnumMember()]
    [Description("MultipleValues")]
    MultipleValues = 0x04,
}

public enum ESapVariableType : ulong
{
    [EnumMember()]
    [Description("Unknown")]
    Unknown = 0x0,
    [EnumMember()]
    [Description("Member")]
    Member = 0x1,
    [EnumMember()]
    [Description("Numeric")]
    Numeric = 0x2,
    [EnumMember()]
    [Description("Hierarchy")]
    Hierarchy = 0x3,
}

public enum ESapVariableEntryType : ulong
{
    [EnumMember()]
    [Description("Optional")]
    Optional = 0x00,
    [EnumMember()]
    [Description("Mandatory")]
    Mandatory = 0x01,
    [EnumMember()]
    [Description("MandatoryNotInitial")]
    MandatoryNotInitial = 0x02,
}
