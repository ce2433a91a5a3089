/*
 * Represents a Boolean filter on a process, built from the process id and a list of step
 * expressions. A null step sequence becomes an empty collection, so Steps is never null. Equality
 * and hashing add a comparison of the steps through OredredEqualityComparer to the process-filter
 * base. Clone rebuilds the node from the same process id and steps.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class ProcessFilterPatternExpression : ProcessFilterExpression, IEquatable<ProcessFilterPatternExpression>
  {
    [DataMember(Name = "Steps")]
    private readonly ItemCollection<ObjectExpression> steps;


    internal ProcessFilterPatternExpression(ObjectId processId, IEnumerable<ObjectExpression> steps)
      : base(processId, MetadataType.Bool)
    {
      // Null maps to a new empty collection rather than to null, so Steps never returns null.
      this.steps = steps?.ToItemCollection() ?? new ItemCollection<ObjectExpression>();
    }


    public IReadOnlyList<ObjectExpression> Steps => steps;


    /// <summary>
    /// The current steps are passed as they are, not cloned, so the new node refers to the same
    /// step expressions.
    /// </summary>
    public ProcessFilterPatternExpression Clone()
        => new ProcessFilterPatternExpression(ProcessId, Steps);


    public override int GetHashCode()
        => base.GetHashCode() ^ OredredEqualityComparer.GetHashCode(Steps);

    /// <summary>
    /// Both the base process-filter comparison and the step comparison must hold for two patterns
    /// to be equal.
    /// </summary>
    public bool Equals(ProcessFilterPatternExpression other)
        => other != null && base.Equals(other) && OredredEqualityComparer.Equals(other.Steps, Steps);

    public override bool Equals(object obj)
        => Equals(obj as ProcessFilterPatternExpression);

    public sealed override bool Equals(ProcessFilterExpression other)
        => Equals(other as ProcessFilterPatternExpression);


    public override ObjectExpressionKind Kind => ObjectExpressionKind.ProcessFilterPattern;

    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitProcessFilterPattern(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitProcessFilterPattern(this, context);
  }
}
