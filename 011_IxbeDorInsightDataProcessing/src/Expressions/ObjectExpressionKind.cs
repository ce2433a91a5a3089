/*
 * Enumerates the kinds of node an expression can be: literals, references to stored or external
 * values, process filters, function calls, special forms, and unary and binary operators.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// Every member carries EnumMember, so it is serialized by name; appending keeps values
	/// stable.
	/// </summary>
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public enum ObjectExpressionKind
	{
		/// <summary>
		/// Literal kinds: null, the two booleans and a general constant.
		/// </summary>
		[EnumMember] Null,
		[EnumMember] True,
		[EnumMember] False,
		[EnumMember] Constant,
		[EnumMember] Direct,
		/// <summary>
		/// These kinds name the sources an expression reads from or declares, from database columns
		/// through new and known variables.
		/// </summary>
		[EnumMember] DatabaseColumn,
		[EnumMember] ExternalParameter,
		[EnumMember] StoredConstant,
		[EnumMember] StoredParameter,
		[EnumMember] CustomCalendar,
		[EnumMember] RecordField,
		[EnumMember] MetricDimension,
		[EnumMember] ProcessProperty,
		[EnumMember] ProcessAttribute,
		[EnumMember] NewVariable,
		[EnumMember] KnownVariable,
		[EnumMember] MetricInDerivedMetric,
		/// <summary>
		/// Process-filter kinds, followed by swimlane groups and instance filters.
		/// </summary>
		[EnumMember] ProcessFilterMissingSteps,
		[EnumMember] ProcessFilterStepRepetition,
		[EnumMember] ProcessFilterTransitionBetweenSteps,
		[EnumMember] ProcessFilterPattern,
		[EnumMember] SwimlaneGroups,
		[EnumMember] InstanceFilter,
		/// <summary>
		/// Function-call kinds, including the business-date helpers and R functions.
		/// </summary>
		[EnumMember] DatabaseFunction,
		[EnumMember] SpecialAggregationFunction,
		[EnumMember] DateDiffBusinessFunction,
		[EnumMember] DateAddBusinessFunction,
		[EnumMember] IsBusinessDateFunction,
		[EnumMember] RFunction,
		/// <summary>
		/// Special forms that take more than a plain operand pair.
		/// </summary>
		[EnumMember] Like,
		[EnumMember] Between,
		[EnumMember] Case,
		[EnumMember] In,
		/// <summary>
		/// Unary operators from Not through Minus.
		/// </summary>
		[EnumMember] Not,
		[EnumMember] IsNull,
		[EnumMember] IsNotNull,
		[EnumMember] BitwiseNot,
		[EnumMember] Plus,
		[EnumMember] Minus,
		/// <summary>
		/// Binary operators: the logical pair first, then comparisons, arithmetic and bitwise
		/// operators.
		/// </summary>
		[EnumMember] And,
		[EnumMember] Or,
		[EnumMember] Equal,
		[EnumMember] NotEqual,
		[EnumMember] LessThan,
		[EnumMember] LessThanOrEqual,
		[EnumMember] GreaterThan,
		[EnumMember] GreaterThanOrEqual,
		[EnumMember] Add,
		[EnumMember] Subtract,
		[EnumMember] Multiply,
		[EnumMember] Divide,
		[EnumMember] Modulo,
		[EnumMember] BitwiseAnd,
		[EnumMember] BitwiseOr,
		[EnumMember] BitwiseXor
	}
}
