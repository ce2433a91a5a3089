/*
 * Pairs a property SQL expression with a dimension SQL expression and turns lists of such pairs
 * into a single SQL condition. The links in each inner list are combined with And, and the groups
 * are combined with Or, giving a disjunction of conjunctions. BuildEqualExpression supplies the
 * selector that equates each property with its dimension. BuildExpression accepts any selector
 * that produces operands for one link.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Equality is by identity: two links are equal only when they hold the very same property
    /// object and the very same dimension object.
    /// </summary>
    internal readonly struct ProcessDimensionLink : IEquatable<ProcessDimensionLink>
    {
      //================================================================

      public ProcessDimensionLink(
          ITypedExpression<ISqlExpression> property,
          ITypedExpression<ISqlExpression> dimension)
      {
        if (property == null)
          throw new ArgumentNullException(nameof(property));

        if (dimension == null)
          throw new ArgumentNullException(nameof(dimension));

        Property = property;
        Dimension = dimension;
      }

      //================================================================

      public ITypedExpression<ISqlExpression> Property { get; }

      public ITypedExpression<ISqlExpression> Dimension { get; }

      //================================================================

      public override string ToString() => $"[{Property}] -> [{Dimension}]";

      public override bool Equals(object obj) => (obj is ProcessDimensionLink link) && Equals(link);

      /// <summary>
      /// The hash uses Property alone. This stays consistent with Equals because equal links share
      /// the same Property object. The null check covers default(ProcessDimensionLink), whose
      /// properties are null.
      /// </summary>
      public override int GetHashCode() => Property?.GetHashCode() ?? 0;

      //================================================================

      #region IEquatable<ProcessDimensionLink> Members

      public bool Equals(ProcessDimensionLink other)
      {
        return ReferenceEquals(other.Property, Property) && ReferenceEquals(other.Dimension, Dimension);
      }

      public static bool operator ==(ProcessDimensionLink left, ProcessDimensionLink right) => left.Equals(right);
      public static bool operator !=(ProcessDimensionLink left, ProcessDimensionLink right) => !(left == right);

      #endregion

      //================================================================
    }

    internal sealed class ProcessDimensionLinks : IReadOnlyList<IReadOnlyList<ProcessDimensionLink>>
    {
      //================================================================

      public ProcessDimensionLinks(IReadOnlyList<IReadOnlyList<ProcessDimensionLink>> items)
      {
        if (items == null)
          throw new ArgumentNullException(nameof(items));

        // The list is kept as given rather than copied, so later changes to a mutable list show
        // through.
        Items = items;
      }

      //================================================================

      private IReadOnlyList<IReadOnlyList<ProcessDimensionLink>> Items { get; }

      //================================================================

      public IEnumerable<ISqlOperand> BuildEqualExpression()
      {
        // Example: for a link with property P and dimension D, the selector yields the operands P,
        // the equality operator, D.
        return BuildExpression(item => new ISqlOperand[] { item.Property.Expression, SqlExtensions.OpEqual, item.Dimension.Expression });
      }

      //================================================================

      public IEnumerable<ISqlOperand> BuildExpression(Func<ProcessDimensionLink, IEnumerable<ISqlOperand>> selector)
      {
        if (selector == null)
          throw new ArgumentNullException(nameof(selector));

        // Example: items [[L1, L2], [L3]] give selector(L1) And selector(L2), then Or, then
        // selector(L3).
        return Sequence.JoinMany(Items.Select(steps => new
        {
          steps,
          items = steps.Select(item => selector(item)),
        }).Select(a => Sequence.JoinMany(a.items, SqlOperator.And)), SqlOperator.Or);
      }

      //================================================================

      #region IReadOnlyList<IReadOnlyList<ProcessDimensionLink>> Members

      public IReadOnlyList<ProcessDimensionLink> this[int index] => Items[index];

      public int Count => Items.Count;

      /// <summary>
      /// Enumeration is handed straight to the wrapped list, so it yields the same groups, in the
      /// same order, as the indexer.
      /// </summary>
      public IEnumerator<IReadOnlyList<ProcessDimensionLink>> GetEnumerator() => Items.GetEnumerator();

      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

      #endregion

      //================================================================
    }
}
