using System;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.KPITypeData;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Represents <see cref="ISqlExpression"/> instances with its index in data set single-dimension array.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("{Index}: {Expression}", Type = "{Type}")]
  public sealed class ExpressionIndex : ITypedExpression<ISqlExpression>, IEquatable<ExpressionIndex>
  {
    /// <summary>
    /// Creates new instance of the <see cref="ExpressionIndex"/> class.
    /// </summary>
    /// <param name="expression">
    /// The <see cref="ISqlExpression"/> instance.
    /// </param>
    /// <param name="index">
    /// The columns index.
    /// </param>
    public ExpressionIndex(ITypedExpression<ISqlExpression> expression, int index)
    {
      if(expression == null) {
        throw new ArgumentNullException(nameof(expression));
      }

      // Index is the position in the data set's single-dimension row array, so it must stay zero
      // or above, also after Alias and Offset.
      if(index < 0) {
        throw new ArgumentOutOfRangeException(nameof(index), index, $"{nameof(index)} < 0");
      }

      // Only the expression and type are taken from the wrapper. Unlike the other constructor,
      // Type is not null-checked here.
      Expression = expression.Expression;
      Type = expression.Type;
      Index = index;
    }

    /// <summary>
    /// Creates new instance of the <see cref="ExpressionIndex"/> class.
    /// </summary>
    /// <param name="expression">
    /// The <see cref="ISqlExpression"/> instance.
    /// </param>
    /// <param name="type">
    /// Expression data type.
    /// </param>
    /// <param name="index">
    /// The columns index.
    /// </param>
    public ExpressionIndex(ISqlExpression expression, MetadataType type, int index)
    {
      if(expression == null) {
        throw new ArgumentNullException(nameof(expression));
      }

      if(type == null) {
        throw new ArgumentNullException(nameof(type));
      }

      if(index < 0) {
        throw new ArgumentOutOfRangeException(nameof(index), index, $"{nameof(index)} < 0");
      }

      Expression = expression;
      Type = type;
      Index = index;
    }

    /// <inheritdoc />
    public ISqlExpression Expression { get; }

    /// <inheritdoc />
    public MetadataType Type { get; }

    /// <summary>
    /// The columns index.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Creates new instance of the <see cref="ExpressionIndex"/> where the <see cref="Expression"/> is <see cref="SqlReference"/>.
    /// </summary>
    /// <param name="parent">
    /// The reference source to specify exact column or the whole set in case of multi-root SQL.
    /// </param>
    /// <param name="offset">
    /// Columns index offset to apply to "aliased" reference.
    /// </param>
    public ExpressionIndex Alias(ISqlCode parent = null, int offset = 0)
    {
      // For example, Index 2 with offset 3 refers to column 5 of the aliased set.
      var reference = Expression.Reference(parent);
      var index = Index + offset;
      return new ExpressionIndex(reference, Type, index);
    }

    /// <summary>
    /// Creates new <see cref="ExpressionIndex"/> instance with index value affected by <paramref name="offset"/>.
    /// </summary>
    /// <param name="offset">
    /// Column index offset.
    /// </param>
    public ExpressionIndex Offset(int offset)
    {
      // A zero offset returns the same instance.
      if(offset == 0) {
        return this;
      }

      // An offset that takes the index below zero throws ArgumentOutOfRangeException from the
      // constructor, e.g. Index 1 with offset -2.
      return new ExpressionIndex(Expression, Type, Index + offset);
    }

    /// <inheritdoc />
    public override int GetHashCode() => Expression.GetHashCode() ^ Type.GetHashCode() ^ Index;

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      // Null and objects of other types compare unequal.
      return Equals(obj as ExpressionIndex);
    }

    /// <inheritdocs />
    public bool Equals(ExpressionIndex other) =>
      other != null
      && Equals(other.Expression, Expression)
      && other.Index == Index
      && other.Type == Type;

    /// <summary>
    /// Determines whether two <see cref="ExpressionIndex"/> instances are equal.
    /// </summary>
    /// <param name="left">The first instance to compare.</param>
    /// <param name="right">The second instance to compare.</param>
    public static bool operator ==(ExpressionIndex left, ExpressionIndex right) => Equals(left, right);

    /// <inheritdocs />
    public static bool operator !=(ExpressionIndex left, ExpressionIndex right) => !(left == right);
  }
}
