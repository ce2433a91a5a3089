/*
 * Represents a call to an R function identified by an object id and an optional model id. Its
 * arguments form one combined list, split into a leading data group and a trailing value group.
 * The two group views are not data members; they are derived lazily from the base argument list
 * and the stored size of the data group, without copying. Equality compares both ids and both
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed partial class RFunctionExpression : FunctionExpression, IEquatable<RFunctionExpression>
  {
    [DataMember(Name = "ObjectId", IsRequired = true)]
    private readonly ObjectId objectId;

    [DataMember(Name = "ModelId")]
    private readonly ObjectId? modelId;

    /// <summary>
    /// Length of the data group; it marks the index in Arguments where the value arguments begin.
    /// </summary>
    [DataMember(Name = "DataArgumentsCount")]
    private readonly int dataArgumentsCount;


    /// <summary>
    /// Cache filled on first read; because it is not a data member, it starts null after
    /// deserialization and is rebuilt from Arguments.
    /// </summary>
    private IReadOnlyList<ObjectExpression> dataArguments;

    private IReadOnlyList<ObjectExpression> valueArguments;


    /// <summary>
    /// Both sequences pass through GetList first, so null inputs become empty lists and other
    /// sequences are enumerated only once.
    /// </summary>
    internal RFunctionExpression(ObjectId objectId, ObjectId? modelId, IEnumerable<ObjectExpression> dataArguments, IEnumerable<ObjectExpression> valueArguments, MetadataType type)
        : this(objectId, modelId, GetList(dataArguments), GetList(valueArguments), type)
    {
    }


    public ObjectId ObjectId => objectId;

    public ObjectId? ModelId => modelId;

    public IReadOnlyList<ObjectExpression> DataArguments => dataArguments ??= GetSegment(Arguments, 0, DataArgumentsCount);

    /// <summary>
    /// For example, with five arguments and a data count of 2, DataArguments covers indices 0 and
    /// 1, and ValueArguments starts at 2 with a count of 3.
    /// </summary>
    public IReadOnlyList<ObjectExpression> ValueArguments => valueArguments ??= GetSegment(Arguments, DataArgumentsCount, Arguments.Count - DataArgumentsCount);

    private int DataArgumentsCount => dataArgumentsCount;


    /// <summary>
    /// Passing the data and value views separately keeps the same combined sequence and the same
    /// split between the two groups.
    /// </summary>
    public RFunctionExpression Clone()
        => new RFunctionExpression(ObjectId, ModelId, DataArguments, ValueArguments, Type);


    /// <summary>
    /// Null yields an empty list, an existing read-only collection is passed through without
    /// copying, and any other sequence is materialized with ToList.
    /// </summary>
    private static IReadOnlyCollection<T> GetList<T>(IEnumerable<T> source)
        => source switch
        {
          null => Sequence.EmptyReadOnlyList<T>(),
          IReadOnlyCollection<T> readOnlyCollection => readOnlyCollection,
          { } sequence => sequence.ToList(),
        };

    /// <summary>
    /// An empty source or a zero count yields an empty list, and a range that spans the whole
    /// source returns the source itself, so no wrapper is made when every argument falls in one
    /// group.
    /// </summary>
    private static IReadOnlyList<T> GetSegment<T>(IReadOnlyList<T> source, int offset, int count)
        => source == null || source.Count == 0 || count == 0
        ? Sequence.EmptyReadOnlyList<T>()
        : offset == 0 && count == source.Count
        ? source
        : new ReadOnlyListSegment<T>(source, offset, count);


    /// <summary>
    /// Only the base hash is used; leaving out the members compared in Equals still keeps equal
    /// instances hashing alike.
    /// </summary>
    public override int GetHashCode()
        => base.GetHashCode();

    public bool Equals(RFunctionExpression other)
        => other != null && base.Equals(other) && other.ObjectId == ObjectId && other.ModelId == ModelId &&
           OredredEqualityComparer.Equals(other.DataArguments, DataArguments) && OredredEqualityComparer.Equals(other.ValueArguments, ValueArguments);

    public override bool Equals(object obj)
        => Equals(obj as RFunctionExpression);

    public sealed override bool Equals(FunctionExpression other)
        => Equals(other as RFunctionExpression);


    public override ObjectExpressionKind Kind => ObjectExpressionKind.RFunction;

    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitRFunction(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitRFunction(this, context);


    private sealed class ReadOnlyListSegment<T> : IReadOnlyList<T>
    {
      public ReadOnlyListSegment(IReadOnlyList<T> source, int offset, int count)
      {
        if (source == null)
          throw new ArgumentNullException(nameof(source));

        if (offset < 0)
          throw new ArgumentOutOfRangeException(nameof(offset), offset, $"{offset} < 0");

        if (count < 0)
          throw new ArgumentOutOfRangeException(nameof(count), count, $"{count} < 0");

        // For example, a source of 5 with offset 2 allows a count of up to 3; a count of 4 throws.
        if (source.Count - offset < count)
          throw new ArgumentOutOfRangeException(nameof(count), count, "source.Count - offset < count");

        Source = source;
        Offset = offset;
        Count = count;
      }

      private IReadOnlyList<T> Source { get; }

      private int Offset { get; }


      /// <summary>
      /// Position 0 of the segment maps to Source[Offset].
      /// </summary>
      public T this[int index]
          => Source[Offset + index];

      public int Count { get; }

      public IEnumerator<T> GetEnumerator()
      {
        for (var index = 0; index < Count; index++)
          yield return Source[Offset + index];
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
          => GetEnumerator();
    }
  }
}
