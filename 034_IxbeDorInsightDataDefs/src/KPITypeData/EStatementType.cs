/*
 * Lists the statement kinds, from expression and condition statements to aggregation functions.
 * Each aggregation member carries a StatementGroup attribute whose EStatementGroups value combines
 * an aggregation bit (Sum, Mean, Number, First, Last, CountDistinct) with a source bit (Events,
 * Arrays, Subprocesses, Processes, ProcessStates), so a member can be matched with a flag test.
 * Only some event functions have Description display text. Every member is an EnumMember, so the
 * data contract writes it by name, and its integer follows declaration order.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.KPITypeData
{
    /// <summary>
    /// Represents a statement kind.
    /// </summary>
    [DataContract]
    public enum EStatementType
    {
        /// <summary>
        /// Declaration order sets the implicit values: MathExpression is 0 and
        /// CaseConditionStatement is 5. None of these six carries a StatementGroup attribute.
        /// </summary>
        [EnumMember]
        MathExpression,
        [EnumMember]
        Formula,
        [EnumMember]
        EmptyStatement,
        [EnumMember]
        SupplyChainKPIFunction,
        [EnumMember]
        ConditionStatement,
        [EnumMember]
        CaseConditionStatement,

        /// <summary>
        /// Event aggregations start at 6. The group here is Sum | Events, which is 0x1 | 0x20 =
        /// 0x21, and the display text is Sum.
        /// </summary>
        [Description("Sum")]
        [EnumMember]
        [StatementGroup(EStatementGroups.Sum | EStatementGroups.Events)]
        SUMFunctionForEvent,
        [Description("Average")]
        [EnumMember]
        [StatementGroup(EStatementGroups.Mean | EStatementGroups.Events)]
        MEANFunctionForEvent,
        [EnumMember]
        [StatementGroup(EStatementGroups.Last | EStatementGroups.Events)]
        LASTFunctionForEvent,
        [Description("Count")]
        [EnumMember]
        [StatementGroup(EStatementGroups.Number | EStatementGroups.Events)]
        NumberFunctionForEvent,
        [EnumMember]
        [StatementGroup(EStatementGroups.First | EStatementGroups.Events)]
        FirstFunctionForEvent,
        /// <summary>
        /// This member has the same Mean | Events group (0x22) as MEANFunctionForEvent, so a search
        /// by that flag value matches both members.
        /// </summary>
        [EnumMember]
        [StatementGroup(EStatementGroups.Mean | EStatementGroups.Events)]
        MEANWeightedByFunctionForEvent,
        /// <summary>
        /// From here through SortByAndTakeLastFunctionForEvent, the group holds only the Events bit
        /// (0x20) and no aggregation bit, so a test for Sum, Mean, Number, First, Last or
        /// CountDistinct does not match these members.
        /// </summary>
        [Description("Stdev")]
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        OneStandartDiviationFunctionForEvent,
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        NumberOfDiviationsFunctionForEvent,
        [Description("Median")]
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        MedianFunctionForEvent,
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        SpreadFunctionForEvent,
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        DisplayTextFunctionForEvent,
        [Description("Min")]
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        MinimumFunctionForEvent,
        [Description("Max")]
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        MaximumFunctionForEvent,
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        DisplayRangeMinMaxFunctionForEvent,
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        SortByAndTakeFirstFunctionForEvent,
        [EnumMember]
        [StatementGroup(EStatementGroups.Events)]
        SortByAndTakeLastFunctionForEvent,
        /// <summary>
        /// CountDistinct is 0x400, so this member's group is 0x420 and its value is 22.
        /// </summary>
        [Description("Count distinct")]
        [EnumMember]
        [StatementGroup(EStatementGroups.CountDistinct | EStatementGroups.Events)]
        CountDistinctFunctionForEvent,

        /// <summary>
        /// Array aggregations take values 23 to 27, and this block has no CountDistinct member.
        /// </summary>
        [EnumMember]
        [StatementGroup(EStatementGroups.Sum | EStatementGroups.Arrays)]
        SUMFunctionForArray,
        [EnumMember]
        [StatementGroup(EStatementGroups.Mean | EStatementGroups.Arrays)]
        MEANFunctionForArray,
        [EnumMember]
        [StatementGroup(EStatementGroups.Number | EStatementGroups.Arrays)]
        NumberFunctionForArray,
        [EnumMember]
        [StatementGroup(EStatementGroups.First | EStatementGroups.Arrays)]
        FirstFunctionForArray,
        [EnumMember]
        [StatementGroup(EStatementGroups.Last | EStatementGroups.Arrays)]
        LastFunctionForArray,

        /// <summary>
        /// The subprocess, process and process-state blocks each list Sum, Mean, Last, Number,
        /// First and CountDistinct in that order, starting at 28, 34 and 40. For example,
        /// LASTFunctionForProcesses is 36 and its group is 0x10 | 0x100 = 0x110.
        /// </summary>
        [EnumMember]
        [StatementGroup(EStatementGroups.Sum | EStatementGroups.Subprocesses)]
        SUMFunctionForSubprocesses,
        [EnumMember]
        [StatementGroup(EStatementGroups.Mean | EStatementGroups.Subprocesses)]
        MEANFunctionForSubprocesses,
        [EnumMember]
        [StatementGroup(EStatementGroups.Last | EStatementGroups.Subprocesses)]
        LASTFunctionForSubprocesses,
        [EnumMember]
        [StatementGroup(EStatementGroups.Number | EStatementGroups.Subprocesses)]
        NumberFunctionForSubprocesses,
        [EnumMember]
        [StatementGroup(EStatementGroups.First | EStatementGroups.Subprocesses)]
        FirstFunctionForSubprocesses,
        [EnumMember]
        [StatementGroup(EStatementGroups.CountDistinct | EStatementGroups.Subprocesses)]
        CountDistinctFunctionForSubprocesses,

        [EnumMember]
        [StatementGroup(EStatementGroups.Sum | EStatementGroups.Processes)]
        SUMFunctionForProcesses,
        [EnumMember]
        [StatementGroup(EStatementGroups.Mean | EStatementGroups.Processes)]
        MEANFunctionForProcesses,
        [EnumMember]
        [StatementGroup(EStatementGroups.Last | EStatementGroups.Processes)]
        LASTFunctionForProcesses,
        [EnumMember]
        [StatementGroup(EStatementGroups.Number | EStatementGroups.Processes)]
        NumberFunctionForProcesses,
        /// <summary>
        /// Like their neighbours, this member and the next carry the EnumMember attribute, so the
        /// data contract lists them.
        /// </summary>
        [EnumMember]
        [StatementGroup(EStatementGroups.First | EStatementGroups.Processes)]
        FirstFunctionForProcesses,
        [EnumMember]
        [StatementGroup(EStatementGroups.CountDistinct | EStatementGroups.Processes)]
        CountDistinctFunctionForProcesses,

        /// <summary>
        /// Each group here is 0x200 combined with the aggregation bit. For example,
        /// CountDistinctFunctionForProcessStates has value 45 and group 0x200 | 0x400 = 0x600.
        /// </summary>
        [EnumMember]
        [StatementGroup(EStatementGroups.Sum | EStatementGroups.ProcessStates)]
        SUMFunctionForProcessStates,
        [EnumMember]
        [StatementGroup(EStatementGroups.Mean | EStatementGroups.ProcessStates)]
        MEANFunctionForProcessStates,
        [EnumMember]
        [StatementGroup(EStatementGroups.Last | EStatementGroups.ProcessStates)]
        LASTFunctionForProcessStates,
        [EnumMember]
        [StatementGroup(EStatementGroups.Number | EStatementGroups.ProcessStates)]
        NumberFunctionForProcessStates,
        [EnumMember]
        [StatementGroup(EStatementGroups.First | EStatementGroups.ProcessStates)]
        FirstFunctionForProcessStates,
        [EnumMember]
        [StatementGroup(EStatementGroups.CountDistinct | EStatementGroups.ProcessStates)]
        CountDistinctFunctionForProcessStates,

        // Names the service (012/035) reads
        [EnumMember]
        Count,
        [EnumMember]
        DistinctCount,
        [EnumMember]
        DistinctCountNoBlanks,
        [EnumMember]
        DocumentKey,
        [EnumMember]
        EarliestField,
        [EnumMember]
        Field,
        [EnumMember]
        LatestField,
        [EnumMember]
        Sum,
        [EnumMember]
        Text,
        /// <summary>
        /// Undefined is the last member, at 55. Appending new members after it leaves every earlier
        /// integer unchanged, while inserting a member earlier shifts all the members that follow
        /// it.
        /// </summary>
        [EnumMember]
        Undefined
    }
}
