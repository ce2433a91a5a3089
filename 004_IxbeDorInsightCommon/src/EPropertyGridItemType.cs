/*
 * Lists the kinds of property grid item as a data contract whose 35 members are all marked
 * EnumMember, so each one is serialized under its own name. With no explicit numbers the values
 * run from 0 to 34 in declaration order, so DriverGroups is 0 and Dropdown is 34.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum EPropertyGridItemType
    {
        [EnumMember]
        DriverGroups,
        [EnumMember]
        TextStyle,
        [EnumMember]
        BorderStyle,
        [EnumMember]
        PaletteStyle,
        [EnumMember]
        TooltipFormat,
        [EnumMember]
        LabelFormat,
        [EnumMember]
        DataSourcesGuid,
        [EnumMember]
        NumberFormats,
        [EnumMember]
        NumberFormatReference,
        [EnumMember]
        DateFormats,
        [EnumMember]
        ChartDimension,
        [EnumMember]
        Series,
        [EnumMember]
        SeriesFormat,
        [EnumMember]
        CalendarObject,
        [EnumMember]
        SeriesDateTime,
        [EnumMember]
        Metric,
        [EnumMember]
        Processes,
        [EnumMember]
        ProcessProperties,
        [EnumMember]
        SubProcesses,
        [EnumMember]
        ViewHolder,
        [EnumMember]
        Label,
        [EnumMember]
        Enum,
        [EnumMember]
        TimeInterval,
        [EnumMember]
        OLAPLevel,
        [EnumMember]
        SapVariableValue,
        [EnumMember]
        UserFilter,
        [EnumMember]
        DatabaseType,
        [EnumMember]
        FinancialYear,
        [EnumMember]
        MetricPoolWeights,
        [EnumMember]
        SQLMaskFunction,
        [EnumMember]
        Style,
        [EnumMember]
        Border,
        [EnumMember]
        InEditModel,
        [EnumMember]
        Expanded,
        /// <summary>
        /// Adding a member at the end keeps existing values intact. Renaming one changes its
        /// serialized name, so peers that still send the old name no longer match.
        /// </summary>
        [EnumMember]
        Dropdown

    }
}
