/*
 * Maps values to integer indexes and back. Each public member forwards to an abstract Core method,
 * so subclasses decide how indexes are assigned, looked up and read. Add returns an index for the
 * value, and Find returns one only if the value is already present.
 */
using Ixbedor.Insight.Node.Model;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Optimizations
{
    internal abstract class IndexTable<T>
        : IIndexTable<T>
    {
        public T GetValue(int index)
        {
            return GetValueCore(index);
        }

        protected abstract int AddCore(T value);

        protected abstract int? FindCore(T value);

        protected abstract T GetValueCore(int index);

        protected virtual void DisposeCore()
        {
        }

        public T this[int index]
        {
            get
            {
                return GetValue(index);
            }
        }

        public int Add(T value)
        {
            return AddCore(value);
        }

        public int? Find(T value)
        {
            return FindCore(value);
        }
    }
}
