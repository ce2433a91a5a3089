/*
 * Groups five small component enums: spark chart kinds, threshold and value sources, view holder
 * contents and tab anchors. Every member is marked EnumMember, so the data-contract serializer
 * writes each one by name, and renaming a member changes the serialized form.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Spark chart kinds; WinLoss is value 4 and has the display text with a slash.
    /// </summary>
    [DataContract]
    public enum ESparkType
    {
        [Description("Line")]
        [EnumMember]
        Line,
        [Description("Scatter")]
        [EnumMember]
        Scatter,
        [Description("Area")]
        [EnumMember]
        Area,
        [Description("Column")]
        [EnumMember]
        Column,
        [EnumMember]
        [Description("Win/Loss")]
        WinLoss
    }

    /// <summary>
    /// Tells whether a threshold is a single value or a series; RightSide is value 2.
    /// </summary>
    [DataContract]
    public enum EThresholdType
    {
        [EnumMember]
        Value,
        [EnumMember]
        Series,

        // Names the service (012/035) reads
        [EnumMember]
        RightSide
    }

    /// <summary>
    /// Tells whether a value is fixed or comes from a series; Constant is value 2, a separate
    /// member from FixedValue at 0.
    /// </summary>
    [DataContract]
    public enum EValueType
    {
        [EnumMember]
        FixedValue,
        [EnumMember]
        Series,

        // Names the service (012/035) reads
        [EnumMember]
        Constant
    }

    /// <summary>
    /// Tells what a view holder shows: a view, a conditional view, a URL, a record, or a dashboard
    /// at value 4.
    /// </summary>
    [DataContract]
    public enum EViewHolderContent
    {
        [EnumMember]
        View,
        [EnumMember]
        [Description("Conditional view")]
        ConditionalView,
        [EnumMember]
        Url,
        [EnumMember]
        Record,

        // Names the service (012/035) reads
        [EnumMember]
        Dashboard
    }

    /// <summary>
    /// Contains values of anchor of some object.
    /// </summary>
    [DataContract]
    public enum ETabAnchor
    {
        [EnumMember]
        Top,
        [EnumMember]
        Bottom,
        [EnumMember]
        Left,
        [EnumMember]
        Right
    }
}
