using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// No EnumMember attributes, so every member is serialized by name; appending keeps values
	/// stable.
	/// </summary>
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public enum ObjectExpressionKind
	{
		/// <summary>
		/// Literal kinds come first, then references, functions, unary, comparison and binary
		/// operators.
		/// </summary>
		Null,
		True,
		False,
		Constant,
		Direct,
		DatabaseColumn,
		ExternalParameter,
		StoredConstant,
		StoredParameter,
		CustomCalendar,
		RecordField,
		MetricDimension,
		ProcessProperty,
		ProcessAttribute,
		NewVariable,
		KnownVariable,
		MetricInDerivedMetric,
		ProcessFilterMissingSteps,
		ProcessFilterStepRepetition,
		ProcessFilterTransitionBetweenSteps,
		ProcessFilterPattern,
		SwimlaneGroups,
		InstanceFilter,
		DatabaseFunction,
		SpecialAggregationFunction,
		DateDiffBusinessFunction,
		DateAddBusinessFunction,
		IsBusinessDateFunction,
		RFunction,
		Like,
		Between,
		Case,
		In,
		Not,
		IsNull,
		IsNotNull,
		BitwiseNot,
		Plus,
		Minus,
		And,
		Or,
		Equal,
		NotEqual,
		LessThan,
		LessThanOrEqual,
		GreaterThan,
		GreaterThanOrEqual,
		Add,
		Subtract,
		Multiply,
		Divide,
		Modulo,
		BitwiseAnd,
		BitwiseOr,
		BitwiseXor
	}
}
