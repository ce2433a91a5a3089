using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;

namespace IxbeDor.Insight.DataProcessing.Expressions;

/// <summary>
/// Node for DATE_ADD_BUSINESS. Its Frequency is held outside Arguments, so equality, hashing and
/// cloning each handle it on top of the base arguments.
/// </summary>
[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public sealed class DateAddBusinessFunctionExpression : FunctionExpression, IEquatable<DateAddBusinessFunctionExpression>
{
    /// <summary>
    /// The serialized name comes from Name, not from the field, so renaming the field leaves the
    /// data contract unchanged.
    /// </summary>
    [DataMember(Name = nameof(Frequency))]
    private readonly Frequency frequency;

    private const string FunctionName = "DATE_ADD_BUSINESS";

    /// <summary>
    /// This argument order sets the indexes that Number, Date and Calendar read. Reordering one
    /// side without the other swaps operands with no error.
    /// </summary>
    internal DateAddBusinessFunctionExpression(
        Frequency frequency,
        ObjectExpression number,
        ObjectExpression date,
        ObjectExpression calendar)
        : base(FunctionName, [number, date, calendar], MetadataType.NullableDateTime) =>
        this.frequency = frequency;

    /// <summary>
    ///     Frequency.
    /// </summary>
    public Frequency Frequency => frequency;

    public ObjectExpression Number => Arguments[0];

    public ObjectExpression Date => Arguments[1];

    public ObjectExpression Calendar => Arguments[2];

    /// <summary>
    ///     Gets a clone of the expression.
    /// </summary>
    public new DateAddBusinessFunctionExpression Clone() =>
        new DateAddBusinessFunctionExpression(Frequency, Number, Date, Calendar);

    /// <summary>
    ///     Gets the hash code of the expression.
    /// </summary>
    public override int GetHashCode() => base.GetHashCode() ^ Frequency.GetHashCode();

    /// <summary>
    /// Two nodes with the same arguments but a different Frequency are unequal. GetHashCode mixes
    /// Frequency in so that equal nodes still hash alike.
    /// </summary>
    public bool Equals(DateAddBusinessFunctionExpression? other) =>

        other != null
        && base.Equals(other)
        && other.Frequency == Frequency;

    public override ObjectExpressionKind Kind => ObjectExpressionKind.DateAddBusinessFunction;

    /// <summary>
    ///     Mutates the current expression to include all transformations necessary to clone the expression.
    /// </summary>
    /// <returns>The cloned expression.</returns>
    protected override ObjectExpression CloneCore() =>
        Clone();

    /// <summary>
    ///     Dispatches to the specific visit method for this node type.
    /// </summary>
    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) =>
        visitor?.DoVisitDateAddBusinessFunction(this);

    /// <summary>
    ///     Dispatches to the specific visit method for this node type.
    /// </summary>
    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor,
        TContext context) =>
        visitor == null ? default : visitor.DoVisitDateAddBusinessFunction(this, context);

    /// <summary>
    /// Object comparisons take the same typed path, so every Equals overload gives the same answer.
    /// </summary>
    public override bool Equals(object? obj) => Equals(obj as DateAddBusinessFunctionExpression);

    /// <summary>
    /// A function node of any other type becomes null here and compares unequal, even when its
    /// arguments match.
    /// </summary>
    public sealed override bool Equals(FunctionExpression? other) =>
        Equals(other as DateAddBusinessFunctionExpression);
}
