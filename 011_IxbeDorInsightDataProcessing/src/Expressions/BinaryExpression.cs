/*
 * Abstract base for two-operand expression nodes: it stores the left and right operands as
 * required data-contract members, rejects null operands, and supplies the hashing and equality
 * shared by every binary kind. The KnownType list lets the serializer resolve each concrete
 * subclass when a member is declared as this base type. Subclasses add only their kind, cloning
 * and visitor dispatch.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [KnownType(typeof(AndExpression))]
  [KnownType(typeof(OrExpression))]
  [KnownType(typeof(EqualExpression))]
  [KnownType(typeof(NotEqualExpression))]
  [KnownType(typeof(LessThanExpression))]
  [KnownType(typeof(LessThanOrEqualExpression))]
  [KnownType(typeof(GreaterThanExpression))]
  [KnownType(typeof(GreaterThanOrEqualExpression))]
  [KnownType(typeof(AddExpression))]
  [KnownType(typeof(SubtractExpression))]
  [KnownType(typeof(MultiplyExpression))]
  [KnownType(typeof(DivideExpression))]
  [KnownType(typeof(ModuloExpression))]
  [KnownType(typeof(BitwiseAndExpression))]
  [KnownType(typeof(BitwiseOrExpression))]
  [KnownType(typeof(BitwiseXorExpression))]
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public abstract class BinaryExpression : ObjectExpression, IEquatable<BinaryExpression>
  {
    [DataMember(Name = "Left", IsRequired = true)]
    private ObjectExpression left;

    [DataMember(Name = "Right", IsRequired = true)]
    private ObjectExpression right;


    protected BinaryExpression(ObjectExpression left, ObjectExpression right, MetadataType type)
      : base(type)
    {
      // Checking here gives every subclass non-null Left and Right, which GetHashCode calls into
      // without further checks.
      if (left == null)
        throw new ArgumentNullException(nameof(left));

      if (right == null)
        throw new ArgumentNullException(nameof(right));

      this.left = left;
      this.right = right;
    }


    public ObjectExpression Left => left;

    public ObjectExpression Right => right;

    
    /// <summary>
    /// XOR does not depend on operand order, so a node and its operand-swapped counterpart hash
    /// alike, while Equals still tells them apart by position.
    /// </summary>
    public override int GetHashCode()
        => base.GetHashCode() ^ Left.GetHashCode() ^ Right.GetHashCode();

    public virtual bool Equals(BinaryExpression other)
        => other != null && base.Equals(other) && other.Left == Left && other.Right == Right;

    public override bool Equals(object obj)
        => Equals(obj as BinaryExpression);

    /// <summary>
    /// Sealed so that comparisons typed as ObjectExpression always route into the binary overload.
    /// </summary>
    public sealed override bool Equals(ObjectExpression other)
        => Equals(other as BinaryExpression);
  }
}
