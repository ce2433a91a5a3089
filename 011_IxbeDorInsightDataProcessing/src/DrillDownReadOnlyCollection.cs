namespace IxbeDor.Insight.DataProcessing
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using IxbeDor.Insight.Common.TypeUtils;

    /// <summary>
    /// Represents a collection of <see cref="ColumnDrillDown" /> objects, keyed by dimension id,
    /// </summary>
    [System.Serializable]
    public sealed class DrillDownReadOnlyCollection : ReadOnlyCollection<ColumnDrillDown>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrillDownReadOnlyCollection" /> class.
        /// </summary>
        /// <param name="list">
        /// A <see cref="DrillDownCollection" /> implementing that is to be wrapped.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// list is <see langword="null" />
        /// </exception>
        public DrillDownReadOnlyCollection(DrillDownCollection list) : base(list)
        {
        }

        /// <summary>
        /// Gets the inner container.
        /// </summary>
        /// <value>
        /// The inner container.
        /// </value>
        private DrillDownCollection Items => (DrillDownCollection)base.Items;

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        /// <value>
        /// The item at the specified index.
        /// </value>
        /// <param name="index">
        /// Index (0-based) of object to get.
        /// </param>
        /// <returns>
        /// A <see cref="ColumnDrillDown" /> object at the specified <paramref name="index" />.
        /// </returns>
        public new ColumnDrillDown this[int index] => base[index];

        /// <summary>
        /// Gets a <see cref="ColumnDrillDown" /> object from this <see cref="DrillDownReadOnlyCollection" />
        /// based on its id.
        /// </summary>
        /// <param name="key">
        /// A <see cref="DrillDownKey" />  to return from this list.
        /// </param>
        /// <returns>
        /// A <see cref="ColumnDrillDown" /> object with the specified key.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="key" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// An item with the same key has already been added to the inner <see cref="DrillDownCollection" />.
        /// </exception>
        public ColumnDrillDown this[DrillDownKey key] => ((KeyedCollection<DrillDownKey, ColumnDrillDown>)Items)[key];

        /// <summary>
        /// Gets a <see cref="ColumnScopeDrillDown" /> object from this <see cref="DrillDownReadOnlyCollection" />
        /// based on its id.
        /// </summary>
        /// <param name="dimensionId">
        /// A <see cref="string" /> value containing the identifier of the target
        /// <see cref="ColumnScopeDrillDown" />  to return from this list.
        /// </param>
        /// <returns>
        /// A <see cref="ColumnScopeDrillDown" /> object with the specified key.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dimensionId" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// An item with the same key has already been added to the inner <see cref="DrillDownCollection" />.
        /// </exception>
        public ColumnScopeDrillDown this[string dimensionId] => Items[dimensionId];


        /// <summary>
        /// Gets a <see cref="ColumnTimeDrillDown" /> object from this <see cref="DrillDownReadOnlyCollection" />
        /// based on its frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="Frequency" /> value defining the frequency of the target
        /// <see cref="ColumnTimeDrillDown" />  to return from this list.
        /// </param>
        /// <returns>
        /// A <see cref="ColumnTimeDrillDown" /> object with the specified key.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="Frequency" /> enumeration.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// An item with the same key has already been added to the inner <see cref="DrillDownCollection" />.
        /// </exception>
        public ColumnTimeDrillDown this[Frequency frequency] => Items[frequency];

        /// <summary>
        /// Gets a <see cref="ColumnTimeDrillDown" /> object from this <see cref="DrillDownReadOnlyCollection" />
        /// based on its frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="ETimeInterval" /> value defining the frequency of the target
        /// <see cref="ColumnTimeDrillDown" />  to return from this list.
        /// </param>
        /// <returns>
        /// A <see cref="ColumnTimeDrillDown" /> object with the specified key.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="ETimeInterval" /> enumeration.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// An item with the same key has already been added to the inner <see cref="DrillDownCollection" />.
        /// </exception>
        public ColumnTimeDrillDown this[ETimeInterval frequency] => Items[frequency];

        /// <summary>
        /// Returns a new instance of the <see cref="DrillDownReadOnlyCollection"/> class
        /// wrapping around a new instance of the <see cref="DrillDownCollection"/> class
        /// created from the specified sequence of objects.
        /// </summary>
        /// <param name="items">
        /// A sequence of <see cref="ColumnDrillDown"/>
        /// objects used to create a new <see cref="DrillDownCollection"/>
        /// that is assigned to the inner container of the new <see cref="DrillDownReadOnlyCollection"/>.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="DrillDownReadOnlyCollection"/> class.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="items"/> is <see langword="null"/>.
        /// </exception>
        public static DrillDownReadOnlyCollection Create(IEnumerable<ColumnDrillDown> items)
        {
            // The new inner collection is built from items here, so the wrapper never shares
            // storage with the caller's sequence; a duplicate key in items surfaces from the
            // DrillDownCollection constructor rather than from a later lookup.
            return new DrillDownReadOnlyCollection(new DrillDownCollection(items));
        }

        /// <summary>
        /// Gets a value indicating whether an item with the specified key exists in the <see cref="DrillDownReadOnlyCollection" /> collection.
        /// </summary>
        /// <param name="key">
        /// The key of the item to locate.
        /// </param>
        /// <returns>
        /// <see langword="true" />, if the <see cref="DrillDownReadOnlyCollection" /> contains an item with the specified key; 
        /// otherwise, <see langword="false" />.
        /// </returns>
        public bool Contains(DrillDownKey key)
        {
            // The cast selects the base KeyedCollection lookup by DrillDownKey; without it the
            // call would bind to one of the DrillDownCollection overloads taking a dimension id or
            // a frequency.
            return ((KeyedCollection<DrillDownKey, ColumnDrillDown>)Items).Contains(key);
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="ColumnScopeDrillDown" /> object with the
        /// specified identifier exists in in the <see cref="DrillDownReadOnlyCollection" /> collection.
        /// </summary>
        /// <param name="dimensionId">
        /// A <see cref="string" /> value containing the identifier to seek.
        /// </param>
        /// <returns>
        /// <see langword="true" />, if the <see cref="DrillDownReadOnlyCollection" /> contains an item with same dimension id;
        /// otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dimensionId" /> is <see langword="null" />.
        /// </exception>
        public bool Contains(string dimensionId)
        {
            // Only scope drill-downs are matched by dimension id, so a time drill-down on the same
            // column is not found through this overload.
            return Items.Contains(dimensionId);
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="ColumnTimeDrillDown" /> object with the
        /// specified frequency exists in in the <see cref="DrillDownReadOnlyCollection" /> collection.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="Frequency" /> value to seek.
        /// </param>
        /// <returns>
        /// <see langword="true" />, if the <see cref="DrillDownReadOnlyCollection" /> contains an item with same frequency;
        /// otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="Frequency" /> enumeration.
        /// </exception>
        public bool Contains(Frequency frequency)
        {
            // Frequency and ETimeInterval are separate enumerations that both select a time
            // drill-down, so each gets its own overload instead of a conversion here.
            return Items.Contains(frequency);
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="ColumnTimeDrillDown" /> object with the
        /// specified frequency exists in in the <see cref="DrillDownReadOnlyCollection" /> collection.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="ETimeInterval" /> value to seek.
        /// </param>
        /// <returns>
        /// <see langword="true" />, if the <see cref="DrillDownReadOnlyCollection" /> contains an item with same frequency;
        /// otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="ETimeInterval" /> enumeration.
        /// </exception>
        public bool Contains(ETimeInterval frequency)
        {
            // Same lookup as the Frequency overload, taking the ETimeInterval form of the time
            // step.
            return Items.Contains(frequency);
        }

        /// <summary>
        /// Gets the item associated with the specified key.
        /// </summary>
        /// <param name="key">
        /// The <see cref="DrillDownKey" />, containing the column id, the drill-down type and the window size,
        /// of the target <see cref="ColumnDrillDown" /> object.
        /// </param>
        /// <param name="item">
        /// When this method returns, <paramref name="item" /> contains the target <see cref="ColumnDrillDown" /> object
        /// if the specified key is found;
        /// otherwise, <see langword="null" />.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// <see langword="true" />, if the specified key is found;
        /// otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// key is <see langword="null" />.
        /// </exception>
        public bool TryGetItem(DrillDownKey key, out ColumnDrillDown item)
        {
            // The inner collection does the lookup; this wrapper only forwards the call and adds
            // no state of its own.
            return Items.TryGetItem(key, out item);
        }

        /// <summary>
        /// Gets the item associated with the specified key.
        /// </summary>
        /// <param name="key">
        /// The <see cref="DrillDownKey" />, containing the column id, the drill-down type and the window size,
        /// of the target <typeparamref name="T" /> object.
        /// </param>
        /// <param name="item">
        /// When this method returns, <paramref name="item" /> contains the target <typeparamref name="T" /> object
        /// if the specified key is found;
        /// otherwise, <see langword="null" />.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// <see langword="true" />, if the specified key is found;
        /// otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// key is <see langword="null" />.
        /// </exception>
        public bool TryGetItem<T>(DrillDownKey key, out T item)
            where T : ColumnDrillDown
        {
            // The generic form lets the caller ask for a derived drill-down type in one call.
            return Items.TryGetItem(key, out item);
        }

        /// <summary>
        /// Gets the item associated with the specified dimension id.
        /// </summary>
        /// <param name="dimensionId">
        /// The identifier of dimension (a property or a scope) of the target <see cref="ColumnScopeDrillDown" />
        /// object.
        /// </param>
        /// <param name="item">
        /// When this method returns, <paramref name="item" /> contains the target <see cref="ColumnScopeDrillDown" /> object
        /// if the specified key is found;
        /// otherwise, <see langword="null" />.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// <see langword="true" />, if the specified <paramref name="dimensionId" /> is found;
        /// otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dimensionId" /> is <see langword="null" />.
        /// </exception>
        public bool TryGetItem(string dimensionId, out ColumnScopeDrillDown item)
        {
            // The out item is typed as a scope drill-down, so the inner collection decides which
            // items count as a match by dimension id.
            return Items.TryGetItem(dimensionId, out item);
        }

        /// <summary>
        /// Gets the item associated with the specified frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="Frequency" /> value defining the frequency of the target
        /// <see cref="ColumnTimeDrillDown" />  to return from this list.
        /// </param>
        /// <param name="item">
        /// When this method returns, <paramref name="item" /> contains the target <see cref="ColumnTimeDrillDown" /> object
        /// if the specified key is found;
        /// otherwise, <see langword="null" />.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// <see langword="true" />, if the specified <paramref name="frequency" /> is found;
        /// otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="Frequency" /> enumeration.
        /// </exception>
        public bool TryGetItem(Frequency frequency, out ColumnTimeDrillDown item)
        {
            // Forwards to the inner collection; on a miss item is left as null, as documented
            // above.
            return Items.TryGetItem(frequency, out item);
        }

        /// <summary>
        /// Gets the item associated with the specified frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="ETimeInterval" /> value defining the frequency of the target
        /// <see cref="ColumnTimeDrillDown" />  to return from this list.
        /// </param>
        /// <param name="item">
        /// When this method returns, <paramref name="item" /> contains the target <see cref="ColumnTimeDrillDown" /> object
        /// if the specified key is found;
        /// otherwise, <see langword="null" />.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// <see langword="true" />, if the specified <paramref name="frequency" /> is found;
        /// otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="ETimeInterval" /> enumeration.
        /// </exception>
        public bool TryGetItem(ETimeInterval frequency, out ColumnTimeDrillDown item)
        {
            // Forwards to the inner collection with the ETimeInterval key.
            return Items.TryGetItem(frequency, out item);
        }

        /// <summary>
        /// Gets the item associated with the specified key.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item requested.
        /// </typeparam>
        /// <param name="key">
        /// The <see cref="DrillDownKey" />, containing the column id, the drill-down type and the window size,
        /// of the target <typeparamref name="T" /> object.
        /// </param>
        /// <param name="default">
        /// A <typeparamref name="T" /> object containing the default value to be returned
        /// if the specified key is not found.
        /// </param>
        /// <returns>
        /// A <typeparamref name="T" /> object if the specified key is found;
        /// otherwise, the <paramref name="default" /> value.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="key" /> is <see langword="null" />.
        /// </exception>
        public T GetItemOrDefault<T>(DrillDownKey key, T @default = null)
            where T : ColumnDrillDown
        {
            // The explicit type argument keeps this call bound to the generic overload instead of
            // the non-generic ColumnDrillDown one.
            return Items.GetItemOrDefault<T>(key, @default);
        }

        /// <summary>
        /// Gets the item associated with the specified key.
        /// </summary>
        /// <param name="key">
        /// The <see cref="DrillDownKey" />, containing the column id, the drill-down type and the window size,
        /// of the target <see cref="ColumnDrillDown" />.
        /// </param>
        /// <param name="default">
        /// A <see cref="ColumnDrillDown" /> object containing the default value to be returned
        /// if the specified key is not found.
        /// </param>
        /// <returns>
        /// A <see cref="ColumnDrillDown" /> object if the specified key is found;
        /// otherwise, the <paramref name="default" /> value.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="key" /> is <see langword="null" />.
        /// </exception>
        public ColumnDrillDown GetItemOrDefault(DrillDownKey key, ColumnDrillDown @default = null)
        {
            // The default is returned as given, so a caller passing null gets null on a miss.
            return Items.GetItemOrDefault(key, @default);
        }

        /// <summary>
        /// Gets the item associated with the specified dimension identifier.
        /// </summary>
        /// <param name="dimensionId">
        /// The identifier of dimension (a property or a scope) of the target <see cref="ColumnScopeDrillDown" />
        /// object.
        /// </param>
        /// <param name="default">
        /// A <see cref="ColumnScopeDrillDown" /> object containing the default value to be returned
        /// if the specified <paramref name="dimensionId" /> is not found.
        /// </param>
        /// <returns>
        /// A <see cref="ColumnScopeDrillDown" /> object if the specified <paramref name="dimensionId" /> is found;
        /// otherwise, the <paramref name="default" /> value.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dimensionId" /> is <see langword="null" />.
        /// </exception>
        public ColumnScopeDrillDown GetItemOrDefault(string dimensionId, ColumnScopeDrillDown @default = null)
        {
            // The lookup is by dimension id and returns the default on a miss.
            return Items.GetItemOrDefault(dimensionId, @default);
        }

        /// <summary>
        /// Gets the item associated with the specified frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="Frequency" /> value defining the frequency of the target
        /// <see cref="ColumnTimeDrillDown" />  to return from this list.
        /// </param>
        /// <param name="default">
        /// A <see cref="ColumnTimeDrillDown" /> object containing the default value to be returned
        /// if the specified <paramref name="frequency" /> is not found.
        /// </param>
        /// <returns>
        /// A <see cref="ColumnTimeDrillDown" /> object if the specified <paramref name="frequency" /> is found;
        /// otherwise, the <paramref name="default" /> value.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="Frequency" /> enumeration.
        /// </exception>
        public ColumnTimeDrillDown GetItemOrDefault(Frequency frequency, ColumnTimeDrillDown @default = null)
        {
            // The lookup is by Frequency and returns the default on a miss.
            return Items.GetItemOrDefault(frequency, @default);
        }

        /// <summary>
        /// Gets the item associated with the specified frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="ETimeInterval" /> value defining the frequency of the target
        /// <see cref="ColumnTimeDrillDown" />  to return from this list.
        /// </param>
        /// <param name="default">
        /// A <see cref="ColumnTimeDrillDown" /> object containing the default value to be returned
        /// if the specified <paramref name="frequency" /> is not found.
        /// </param>
        /// <returns>
        /// A <see cref="ColumnTimeDrillDown" /> object if the specified <paramref name="frequency" /> is found;
        /// otherwise, the <paramref name="default" /> value.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="ETimeInterval" /> enumeration.
        /// </exception>
        public ColumnTimeDrillDown GetItemOrDefault(ETimeInterval frequency, ColumnTimeDrillDown @default = null)
        {
            // The lookup is by ETimeInterval and returns the default on a miss.
            return Items.GetItemOrDefault(frequency, @default);
        }

        /// <summary>
        /// A single shared empty instance; because the wrapper is read-only, handing it to every
        /// caller cannot let one caller change what another sees.
        /// </summary>
        public static DrillDownReadOnlyCollection Empty { get; } = new DrillDownReadOnlyCollection(new DrillDownCollection());
    }
}
