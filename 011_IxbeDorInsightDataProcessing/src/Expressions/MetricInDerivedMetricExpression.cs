/*
 * Represents one metric as it appears inside a derived metric, identified by the metric's id, an
 * operand Guid and the derived metric's id, with a type the caller supplies. All three identifiers
 * are required data members, and both metric slots accept only ids whose ObjectType is Metric.
 * Equality and hashing combine the base comparison with all three identifiers. Clone rebuilds the
 * node from the same values.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class MetricInDerivedMetricExpression : ObjectExpression, IEquatable<MetricInDerivedMetricExpression>
  {
    [DataMember(Name = "MetricId", IsRequired = true)]
    private readonly ObjectId metricId;

    [DataMember(Name = "OperandId", IsRequired = true)]
    private readonly Guid operandId;

    [DataMember(Name = "DerivedMetricId", IsRequired = true)]
    private readonly ObjectId derivedMetricId;


    internal MetricInDerivedMetricExpression(ObjectId metricId, Guid operandId, ObjectId derivedMetricId, MetadataType type)
      : base(type)
    {
      // The two ids are checked separately; for example, a valid metricId paired with a
      // derivedMetricId of another object type passes this check and throws at the next one,
      // naming derivedMetricId. The operand Guid is not validated.
      if (metricId.ObjectType != ObjectType.Metric)
        throw new ArgumentOutOfRangeException(nameof(metricId), metricId, "Object should be metric.");

      if (derivedMetricId.ObjectType != ObjectType.Metric)
        throw new ArgumentOutOfRangeException(nameof(derivedMetricId), derivedMetricId, "Object should be metric.");

      this.metricId = metricId;
      this.operandId = operandId;
      this.derivedMetricId = derivedMetricId;
    }


    public ObjectId MetricId => metricId;

    public Guid OperandId => operandId;

    public ObjectId DerivedMetricId => derivedMetricId;


    public MetricInDerivedMetricExpression Clone()
        => new MetricInDerivedMetricExpression(MetricId, OperandId, DerivedMetricId, Type);


    /// <summary>
    /// XOR of four parts; Equals compares every one of them, so equal instances always produce
    /// equal hashes.
    /// </summary>
    public override int GetHashCode()
        => base.GetHashCode() ^ MetricId.GetHashCode() ^ OperandId.GetHashCode() ^ DerivedMetricId.GetHashCode();

    public bool Equals(MetricInDerivedMetricExpression other)
        => other != null && base.Equals(other) && other.MetricId == MetricId && other.OperandId == OperandId && other.DerivedMetricId == DerivedMetricId;

    public override bool Equals(object obj)
        => Equals(obj as MetricInDerivedMetricExpression);

    /// <summary>
    /// Sealed so that comparisons typed as ObjectExpression reach the overload that checks all
    /// three identifiers.
    /// </summary>
    public sealed override bool Equals(ObjectExpression other)
        => Equals(other as MetricInDerivedMetricExpression);


    public override ObjectExpressionKind Kind => ObjectExpressionKind.MetricInDerivedMetric;

    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitMetricInDerivedMetric(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitMetricInDerivedMetric(this, context);
  }
}
