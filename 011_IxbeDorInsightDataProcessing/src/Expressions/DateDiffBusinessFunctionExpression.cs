/*
 * Represents a DATE_DIFF_BUSINESS function call whose three arguments come in a fixed order: start
 * date, end date and calendar. A Frequency value is held beside the argument list, and the result
 * type is always NullableFloat. The named argument properties read positions 0, 1 and 2 of the
 * base argument list. Equality and hashing extend the function-level comparison with the
 * frequency.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class DateDiffBusinessFunctionExpression : FunctionExpression, IEquatable<DateDiffBusinessFunctionExpression>
  {
    private const string FunctionName = "DATE_DIFF_BUSINESS";

    /// <summary>
    /// This member is not marked required, so data that lacks it deserializes with the enum's
    /// default value.
    /// </summary>
    [DataMember(Name = "Frequency")]
    private readonly Frequency frequency;


    /// <summary>
    /// The argument array fixes the order that StartDate, EndDate and Calendar read back by index.
    /// </summary>
    internal DateDiffBusinessFunctionExpression(Frequency frequency, ObjectExpression startDate, ObjectExpression endDate, ObjectExpression calendar)
      : base(FunctionName, new[] { startDate, endDate, calendar }, MetadataType.NullableFloat)
    {
      this.frequency = frequency;
    }


    public Frequency Frequency => frequency;

    public ObjectExpression StartDate => Arguments[0];

    public ObjectExpression EndDate => Arguments[1];

    public ObjectExpression Calendar => Arguments[2];


    /// <summary>
    /// The existing argument expressions are passed back to the constructor, so the copy shares its
    /// argument subtrees with the original.
    /// </summary>
    public DateDiffBusinessFunctionExpression Clone()
        => new DateDiffBusinessFunctionExpression(Frequency, StartDate, EndDate, Calendar);


    public override int GetHashCode()
        => base.GetHashCode() ^ Frequency.GetHashCode();

    public bool Equals(DateDiffBusinessFunctionExpression other)
        => other != null && base.Equals(other) && other.Frequency == Frequency;

    public override bool Equals(object obj)
        => Equals(obj as DateDiffBusinessFunctionExpression);

    /// <summary>
    /// Sealed so that comparisons typed as FunctionExpression reach the overload that also checks
    /// Frequency.
    /// </summary>
    public sealed override bool Equals(FunctionExpression other)
        => Equals(other as DateDiffBusinessFunctionExpression);


    public override ObjectExpressionKind Kind => ObjectExpressionKind.DateDiffBusinessFunction;

    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitDateDiffBusinessFunction(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitDateDiffBusinessFunction(this, context);
  }
}
