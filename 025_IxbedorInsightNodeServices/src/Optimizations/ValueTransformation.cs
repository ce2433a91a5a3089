/*
 * Base for value transformations. Each public member forwards to a protected Core method, and the
 * untyped GetBack casts its argument to TOutput before decoding it. The static helper wraps
 * TryGetIndex as an Optional.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Optimizations
{
    internal static class ValueTransformation
    {
        /// <summary>
        /// Returns the index when the lookup succeeds and an empty Optional otherwise, so callers
        /// need not handle the out value.
        /// </summary>
        public static Optional<TOutput> GetIndexOptional<TInput, TOutput>(this IValueTransformation<TInput, TOutput> transformation, TInput value)
        {
            if(transformation == null)
            {
                throw new ArgumentNullException("transformation");
            }
            TOutput index;
            return transformation.TryGetIndex(value, out index)
                ? (Optional<TOutput>)index
                : Optional<TOutput>.Empty;
        }
    }

    internal abstract class ValueTransformation<TInput, TOutput> : IValueTransformation<TInput, TOutput>, IValueTransformation
    {
        protected abstract TOutput GetCore(TInput value);

        protected abstract TInput GetBackCore(TOutput key);

        protected abstract bool TryGetIndexCore(TInput value, out TOutput index);

        /// <summary>
        /// By default an index is returned unchanged.
        /// </summary>
        protected virtual TOutput GetIndexCore(TOutput key)
        {
            return key;
        }

        public TOutput Get(TInput value)
        {
            return GetCore(value);
        }

        public TInput GetBack(TOutput key)
        {
            return GetBackCore(key);
        }

        public TOutput GetIndex(TOutput key)
        {
            return GetIndexCore(key);
        }

        public bool TryGetIndex(TInput value, out TOutput key)
        {
            return TryGetIndexCore(value, out key);
        }

        object IValueTransformation.GetBack(object key)
        {
            // A key of another type throws InvalidCastException. A null key throws
            // NullReferenceException when TOutput is a non-nullable value type, and gives null
            // when TOutput is nullable.
            var value = (TOutput)key;
            return GetBack(value);
        }
    }
}
