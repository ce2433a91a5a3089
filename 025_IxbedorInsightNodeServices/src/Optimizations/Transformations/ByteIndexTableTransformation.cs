/*
 * Encodes index-table positions as bytes and passes byte.MaxValue to the base class. ToIndex
 * widens a byte to an int, and FromIndex keeps the int's low eight bits.
 */
namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class ByteIndexTableTransformation<T> : IndexTableTransformation<T, byte>
    {
        public ByteIndexTableTransformation(IIndexTable<T> table, string planKey, string dimensionId)
            : base(table, planKey, dimensionId, byte.MaxValue)
        {
        }

        protected override int ToIndex(byte value)
        {
            return value;
        }

        protected override byte FromIndex(int value)
        {
            return (byte)value;
        }
    }
}
