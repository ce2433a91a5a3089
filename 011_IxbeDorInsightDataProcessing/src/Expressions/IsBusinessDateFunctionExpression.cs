using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions;

/// <summary>
/// Boolean node for IS_BUSINESS over a date and a calendar. The working-hours flag is held outside
/// Arguments, so equality, hashing and cloning handle it explicitly.
/// </summary>
[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public sealed class IsBusinessDateFunctionExpression : FunctionExpression, IEquatable<IsBusinessDateFunctionExpression>
{
    [DataMember(Name = nameof(Frequency))]
    private readonly Boolean isWorkingHours;
    
    private const string FunctionName = "IS_BUSINESS";

    /// <summary>
    /// Arguments are stored as [date, calendar]. Date reads index 0 and Calendar reads index 1, so
    /// this order must match them.
    /// </summary>
    internal IsBusinessDateFunctionExpression(
        ObjectExpression date,
        ObjectExpression calendar,
        Boolean isWorkingHours)
        : base(FunctionName, [date, calendar], MetadataType.Bool) =>
        this.isWorkingHours = isWorkingHours;
    
    public Boolean IsWorkingHours => this.isWorkingHours;

    public ObjectExpression Date => Arguments[0];

    public ObjectExpression Calendar => Arguments[1];

    /// <summary>
    ///     Gets a clone of the expression.
    /// </summary>
    public new IsBusinessDateFunctionExpression Clone() =>
        new IsBusinessDateFunctionExpression(Date, Calendar, IsWorkingHours);

    /// <summary>
    ///     Gets the hash code of the expression.
    /// </summary>
    public override Int32 GetHashCode() => base.GetHashCode() ^ isWorkingHours.GetHashCode();

    /// <summary>
    /// Nodes that differ only in the flag are unequal. GetHashCode XORs the flag's hash in so that
    /// equal nodes still hash alike.
    /// </summary>
    public Boolean Equals(IsBusinessDateFunctionExpression? other) =>

        other != null
        && base.Equals(other)
        && other.IsWorkingHours == IsWorkingHours;
    
    public override ObjectExpressionKind Kind => ObjectExpressionKind.IsBusinessDateFunction;
    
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
        visitor?.DoVisitIsBusinessDateFunction(this);

    /// <summary>
    ///     Dispatches to the specific visit method for this node type.
    /// </summary>
    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) =>
        visitor == null ? default : visitor.DoVisitIsBusinessDateFunction(this, context);

    /// <summary>
    /// Object comparisons take the same typed path, so every overload agrees.
    /// </summary>
    public override Boolean Equals(Object? obj) => Equals(obj as IsBusinessDateFunctionExpression);

    /// <summary>
    /// Another function node type casts to null here and compares unequal, even with identical
    /// arguments.
    /// </summary>
    public sealed override Boolean Equals(FunctionExpression? other) => Equals(other as IsBusinessDateFunctionExpression);
}
