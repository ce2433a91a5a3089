/*
 * Table-backed transformation with ushort keys. It caps table indices at ushort.MaxValue, so every
 * index that GetCore accepts fits the key without loss.
 */
namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
  internal sealed class UInt16IndexTableTransformation<T> : IndexTableTransformation<T, ushort>
  {
    public UInt16IndexTableTransformation(IIndexTable<T> table, string planKey, string dimensionId)
      : base(table, planKey, dimensionId, ushort.MaxValue)
    {
    }

    protected override int ToIndex(ushort value)
    {
      return value;
    }

    protected override ushort FromIndex(int value)
    {
      return (ushort)value;
    }
  }
}
