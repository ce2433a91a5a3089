namespace IxbeDor.Insight.DataDefs.KPITypeData
{
    /// <summary>
    /// Represents an operand kind.
    /// </summary>
    public enum EOperandType
    {
        /// <summary>
        /// New variable.
        /// </summary>
        NewVariable,
        /// <summary>
        /// Previousely known variable.
        /// </summary>
        KnownVariable,
        /// <summary>
        /// Constant.
        /// </summary>
        Constant,
        /// <summary>
        /// Another metric.
        /// </summary>
        AnotherKPI,
        /// <summary>
        /// Event field.
        /// </summary>
        EventField,
        /// <summary>
        /// Process property.
        /// </summary>
        ProcessProperty,
        /// <summary>
        /// SQL function.
        /// </summary>
        SQLFunction,
        /// <summary>
        /// Custom query parameter.
        /// </summary>
        CustomQueryParameter,
        /// <summary>
        /// Expression function.
        /// </summary>
        ExpressionFunction,
        /// <summary>
        /// Process state.
        /// </summary>
        ProcessState,
        /// <summary>
        /// Process state property.
        /// </summary>
        ProcessStateProperty,
        /// <summary>
        /// Process special function.
        /// </summary>
        ProcessSpecialFunction,
        /// <summary>
        /// Stored constant has a visitor overload of its own, separate from Constant.
        /// </summary>
        StoredConstant,
        /// <summary>
        /// Special aggregation function.
        /// </summary>
        SpecialAggregationFunction,
        /// <summary>
        /// The members from here to Conditional each have a matching visitor overload; adding a
        /// kind here usually needs a new overload as well.
        /// </summary>
        DateDiffBusinessFunction,
        Calendar,
        Conditional,
        /// <summary>
        /// Kinds of the operands written after Conditional; appended to keep stored numbers.
        /// </summary>
        DateAddBusinessFunction,
        IsBusinessDateFunction,
        WhereIn,
        Null,
        RFunction,
        InstanceFilterDefinition,
        InstanceFilterIsReopened,
        InstanceFilterMissingSteps,
        InstanceFilterPattern,
        InstanceFilterStepExists,
        InstanceFilterSwimlaneGroups,
        InstanceFilterTransitionBetweenSteps
    }
}
