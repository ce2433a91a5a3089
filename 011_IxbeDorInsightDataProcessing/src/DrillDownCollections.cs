/*
 * Extension and factory helpers that build drill-down collections and dictionaries keyed by
 * ColumnDrillDown from sequences, key-value pairs or a single entry. Where a method checks input,
 * it checks only the source for null. Capacity handling and key rules are left to the collection
 * types it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    public static class DrillDownCollections
    {
        /// <summary>
        /// A null source is rejected here with the argument's name. Any other validation is left to
        /// the DrillDownCollection constructor.
        /// </summary>
        public static DrillDownCollection ToDrillDownCollection(this IEnumerable<ColumnDrillDown> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new DrillDownCollection(source);
        }

        /// <summary>
        /// The capacity defaults to 0 and is passed unchanged to the dictionary constructor.
        /// </summary>
        public static DrillDownDictionary<TValue> ToDrillDownDictionary<TValue>(this IEnumerable<KeyValuePair<ColumnDrillDown, TValue>> source, int capacity = 0)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new DrillDownDictionary<TValue>(source, capacity);
        }

        public static DrillDownDictionary<TValue> ToDrillDownDictionary<T, TValue>(this IEnumerable<T> source, Func<T, ColumnDrillDown> keySelector, Func<T, TValue> valueSelector, int capacity = 0)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Select is lazy, so keySelector and valueSelector run when the dictionary constructor
            // enumerates the pairs, not at this line.
            var pairs = source.Select(item => Pair.Create<ColumnDrillDown, TValue>(keySelector(item), valueSelector(item)));

            return new DrillDownDictionary<TValue>(pairs, capacity);
        }

        /// <summary>
        /// Wraps the given dictionary in the read-only type. The source is not checked for null
        /// here.
        /// </summary>
        public static DrillDownReadOnlyDictionary<TValue> AsReadOnly<TValue>(this DrillDownDictionary<TValue> source)
        {
            return new DrillDownReadOnlyDictionary<TValue>(source);
        }

        /// <summary>
        /// This is not an extension method. It accepts pairs keyed by any ColumnDrillDown subtype
        /// and forwards them to the generic Create factory.
        /// </summary>
        public static DrillDownReadOnlyDictionary<TValue> CreateReadOnlyDictionary<TDrillDown, TValue>(IEnumerable<KeyValuePair<TDrillDown, TValue>> source, int capacity = 0)
            where TDrillDown : ColumnDrillDown
        {
            return DrillDownReadOnlyDictionary<TValue>.Create<TDrillDown, TValue>(source, capacity);
        }

        public static DrillDownDictionary<TValue> Single<TValue>(ColumnDrillDown key, TValue value)
        {
            // Capacity 1 fits the one entry. The object initializer sets the key through the
            // indexer right after construction.
            return new DrillDownDictionary<TValue>(1) { [key] = value };
        }
    }
}
