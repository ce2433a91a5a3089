using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// A collection of <see cref="ColumnDrillDown"/> objects keyed by their <see cref="DrillDownKey"/>.
    /// </summary>
    [Serializable]
    public sealed class DrillDownCollection : KeyedCollection<DrillDownKey, ColumnDrillDown>, ICollection<ColumnDrillDown>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrillDownCollection"/> class.
        /// </summary>
        public DrillDownCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrillDownCollection"/> class with the specified items.
        /// </summary>
        /// <param name="items">The columns to initialize the collection with.</param>
        public DrillDownCollection(IEnumerable<ColumnDrillDown> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            foreach (ColumnDrillDown item in items) this.Add(item);
        }

        /// <summary>
        /// Gets the <see cref="ColumnDrillDown"/> at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The <see cref="ColumnDrillDown"/> at the given index.</returns>
        public new ColumnDrillDown this[int index] => base[index];

        /// <summary>
        /// Gets the <see cref="ColumnScopeDrillDown"/> for the specified dimension identifier.
        /// </summary>
        /// <param name="dimensionId">The dimension identifier.</param>
        /// <returns>The <see cref="ColumnScopeDrillDown"/> for given dimension.</returns>
        public ColumnScopeDrillDown this[string dimensionId] => (ColumnScopeDrillDown)base[CreateKey(dimensionId)];

        /// <summary>
        /// Gets the <see cref="ColumnTimeDrillDown"/> for the specified frequency.
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        /// <returns>The <see cref="ColumnTimeDrillDown"/> for given frequency.</returns>
        public ColumnTimeDrillDown this[Frequency frequency] => (ColumnTimeDrillDown)this[CreateKey(frequency)];

        /// <summary>
        /// Gets the <see cref="ColumnTimeDrillDown"/> for the specified time interval.
        /// </summary>
        /// <param name="frequency">The time interval.</param>
        /// <returns>The <see cref="ColumnTimeDrillDown"/> for given time interval.</returns>
        public ColumnTimeDrillDown this[IxbeDor.Insight.Common.TypeUtils.ETimeInterval frequency] => (ColumnTimeDrillDown)base[CreateKey(frequency)];

        /// <summary>
        /// Every key in this collection comes from the item's own Key, so two items with equal keys
        /// cannot both be added.
        /// </summary>
        [DebuggerStepThrough]
        internal static DrillDownKey CreateKey(ColumnDrillDown column)
        {
            // A null item throws here. Because Contains(item) goes through this method, it also
            // throws on null instead of returning false.
            if (column == null) throw new ArgumentNullException(nameof(column));
            return column.Key;
        }

        internal static DrillDownKey CreateKey(string dimensionId)
        {
            return new DrillDownKey(dimensionId);
        }

        internal static DrillDownKey CreateKey(IxbeDor.Insight.Common.TypeUtils.ETimeInterval frequency)
        {
            return new DrillDownKey(frequency);
        }

        internal static DrillDownKey CreateKey(Frequency frequency)
        {
            return new DrillDownKey(frequency);
        }

        /// <summary>
        /// Determines whether this collection contains a given item.
        /// </summary>
        /// <param name="item">The item to find.</param>
        /// <returns><c>true</c> if the item was found; otherwise, <c>false</c>.</returns>
        public new bool Contains(ColumnDrillDown item)
        {
            return base.Contains(CreateKey(item));
        }

        /// <summary>
        /// Determines whether this collection contains an column for specified dimension.
        /// </summary>
        /// <param name="dimensionId">The dimension identifier.</param>
        /// <returns><c>true</c> if the collection contains column for specified dimension; otherwise, <c>false</c>.</returns>
        public bool Contains(string dimensionId)
        {
            return base.Contains(CreateKey(dimensionId));
        }

        /// <summary>
        /// Determines whether this collection contains an column for specified frequency.
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        /// <returns><c>true</c> if the collection contains column for specified frequency; otherwise, <c>false</c>.</returns>
        public bool Contains(Frequency frequency)
        {
            return base.Contains(CreateKey(frequency));
        }

        /// <summary>
        /// Determines whether this collection contains an column for specified frequency.
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        /// <returns><c>true</c> if the collection contains column for specified frequency; otherwise, <c>false</c>.</returns>
        public bool Contains(IxbeDor.Insight.Common.TypeUtils.ETimeInterval frequency)
        {
            return base.Contains(CreateKey(frequency));
        }

        /// <summary>
        /// The base class builds its lookup dictionary only once a creation threshold is reached.
        /// Until then, Dictionary is null and the items are scanned in order using the same key
        /// comparer.
        /// </summary>
        public bool TryGetItem(DrillDownKey key, out ColumnDrillDown item)
        {
            if (this.Dictionary != null)
            {
                return this.Dictionary.TryGetValue(key, out item);
            }
            else
            {
                foreach (ColumnDrillDown column in this.Items)
                {
                    DrillDownKey columnKey = this.GetKeyForItem(column);
                    if (Comparer.Equals(key, columnKey))
                    {
                        item = column;
                        return true;
                    }
                }
                item = null;
                return false;
            }
        }

        public bool TryGetItem<T>(DrillDownKey key, out T item) where T : ColumnDrillDown
        {
            // A direct cast, so a matching item of another type throws InvalidCastException
            // instead of returning false.
            return (item = TryGetItem(key, out ColumnDrillDown column) ? (T)column : null) != null;
        }

        public ColumnDrillDown GetItemOrDefault(DrillDownKey key, ColumnDrillDown @default = null)
        {
            return this.TryGetItem(key, out ColumnDrillDown column) ? column : @default;
        }

        /// <summary>
        /// Also casts directly. A key that is present but holds another item type throws and does
        /// not return the default.
        /// </summary>
        public T GetItemOrDefault<T>(DrillDownKey key, T @default = null) where T : ColumnDrillDown
        {
            return this.TryGetItem(key, out T column) ? column : @default;
        }

        public bool TryGetItem(string dimensionId, out ColumnScopeDrillDown item)
        {
            return this.TryGetItem(CreateKey(dimensionId), out item);
        }

        public bool TryGetItem(Frequency frequency, out ColumnTimeDrillDown item)
        {
            return this.TryGetItem(CreateKey(frequency), out item);
        }

        public bool TryGetItem(IxbeDor.Insight.Common.TypeUtils.ETimeInterval frequency, out ColumnTimeDrillDown item)
        {
            return this.TryGetItem(CreateKey(frequency), out item);
        }

        public ColumnScopeDrillDown GetItemOrDefault(string dimensionId, ColumnScopeDrillDown @default = null)
        {
            return this.GetItemOrDefault(CreateKey(dimensionId), @default);
        }

        public ColumnTimeDrillDown GetItemOrDefault(Frequency frequency, ColumnTimeDrillDown @default = null)
        {
            return this.GetItemOrDefault(CreateKey(frequency), @default);
        }

        public ColumnTimeDrillDown GetItemOrDefault(IxbeDor.Insight.Common.TypeUtils.ETimeInterval frequency, ColumnTimeDrillDown @default = null)
        {
            return this.GetItemOrDefault(CreateKey(frequency), @default);
        }

        /// <summary>
        /// The returned view wraps this collection and is not a copy of it.
        /// </summary>
        public DrillDownReadOnlyCollection AsReadOnly()
        {
            return new DrillDownReadOnlyCollection(this);
        }

        protected override DrillDownKey GetKeyForItem(ColumnDrillDown item)
        {
            return CreateKey(item);
        }
    }
}
