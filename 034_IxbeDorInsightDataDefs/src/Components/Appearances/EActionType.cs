/*
 * Lists the actions a component can take, as a [Flags] data-contract enum whose first five members
 * are 0 and the single bits 1, 2, 4 and 8, so they combine; DrillDown | OpenView is 1 + 4 = 5.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    [Flags]
    public enum EActionType
    {
        [EnumMember]
        [Description("No action")]
        NoAction = 0,
        [Description("Drill down")]
        [EnumMember]
        DrillDown = 1,
        [Description("Filter of dimension")]
        [EnumMember]
        DriverOfDimension = 2,
        [EnumMember]
        [Description("Open view")]
        OpenView = 4,
        /// <summary>
        /// UpdateOnChange is the last explicit value, 8; the members after it take the next
        /// integers, so ChangeFilter is 9 and SpecialDimension is 16, and these are not single
        /// bits.
        /// </summary>
        [EnumMember]
        [Description("Update on change")]
        UpdateOnChange = 8,

        // Names the service (012/035) reads
        [EnumMember]
        ChangeFilter,
        [EnumMember]
        CreateDrillDownSetAsDriver,
        [EnumMember]
        FilterDimension,
        [EnumMember]
        None,
        [EnumMember]
        SelectByDimension,
        [EnumMember]
        SetAsDriver,
        [EnumMember]
        SetFilter,
        [EnumMember]
        SpecialDimension
    }
}
