namespace IxbeDor.Insight.DataProcessing
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;

    /// <summary>
    /// Represents a ordered, read-only dictionary, keyed by <see cref="ColumnDrillDown"/>, or its
    /// derivative.
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of the objects associated with the keys of this <see cref="DrillDownReadOnlyDictionary{TValue}"/>.
    /// </typeparam>
    [System.Serializable]
    public class DrillDownReadOnlyDictionary<TValue> : ReadOnlyOrderedDictionary<ColumnDrillDown, TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrillDownReadOnlyDictionary{TValue}"/> class,
        /// wrapping a specified dictionary.
        /// </summary>
        /// <param name="items">
        /// The dictionary to wrap.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="items"/> is <see langword="null"/>.
        /// </exception>
        [DebuggerStepThrough]
        public DrillDownReadOnlyDictionary(DrillDownDictionary<TValue> items) : base(items)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrillDownReadOnlyDictionary{TValue}"/> class,
        /// containing items from a specified sequence of key-value pairs.
        /// </summary>
        /// <param name="items">
        /// The sequence of the <see cref="KeyValuePair{K,V}"/> objects, used to populate the new instance.
        /// </param>
        /// <param name="capacity">
        /// The maximum number of elements that the dictionary can initially store.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="items"/> is <see langword="null"/>.
        /// </exception>
        [DebuggerStepThrough]
        public DrillDownReadOnlyDictionary(IEnumerable<KeyValuePair<ColumnDrillDown, TValue>> items, int capacity = 0)
            : this(new DrillDownDictionary<TValue>(items, capacity))
        {
        }

        /// <summary>
        /// The base stores the wrapped dictionary as its general type; this cast restores the
        /// DrillDownDictionary type so the lookups by key, dimension id and frequency below can be
        /// reached. It only holds because both constructors pass a DrillDownDictionary.
        /// </summary>
        protected DrillDownDictionary<TValue> Dictionary => (DrillDownDictionary<TValue>) base.Dictionary;

        /// <summary>
        /// Gets the key-value pair for the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of item to get.
        /// </param>
        /// <returns>
        /// A <see cref="KeyValuePair{ColumnDrillDown,TValue}"/> object, containing the key-value pair for the specified index,
        /// and representing the <paramref name="index"/>-th element of this
        /// <see cref="DrillDownReadOnlyDictionary{TValue}"/>
        /// </returns>
        public new KeyValuePair<ColumnDrillDown, TValue> this[int index] => Dictionary[index];

        /// <summary>
        /// Gets the value for the specified <see cref="DrillDownKey"/> key.
        /// </summary>
        /// <param name="key">
        /// A <see cref="DrillDownKey"/> specifying the column id, the drill-down type and the window size.
        /// </param>
        /// <returns>
        /// A <typeparamref name="TValue"/> object, containing the associated value for the specified drill-down key.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="key"/> is <see langword="null"/>.
        /// </exception>
        public TValue this[DrillDownKey key] => Dictionary[key];

        /// <summary>
        /// Gets the value for the specified <see cref="ColumnScopeDrillDown"/> key.
        /// </summary>
        /// <param name="dimensionId">
        /// The identifier of dimension (a property or a scope) of the target object.
        /// </param>
        /// <returns>
        /// A <typeparamref name="TValue"/> object, containing the associated value for the specified drill-down value
        /// at identifier.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dimensionId"/> is <see langword="null"/>.
        /// </exception>
        public TValue this[string dimensionId] => Dictionary[dimensionId];

        /// <summary>
        /// Gets the value for the specified <see cref="ColumnTimeDrillDown"/> key.
        /// </summary>
        /// <param name="frequency">
        /// The frequency (as defined in the <see cref="Frequency"/> enumeration) of the target object.
        /// </param>
        /// <returns>
        /// A <typeparamref name="TValue"/> object, containing the associated value for the specified drill-down value
        /// at identifier.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency"/> is outside the bounds of the <see cref="Frequency"/> enumeration.
        /// </exception>
        public TValue this[Frequency frequency] => Dictionary[frequency];

        /// <summary>
        /// Gets the value for the specified <see cref="ColumnTimeDrillDown"/> key.
        /// </summary>
        /// <param name="frequency">
        /// The frequency (as defined in the <see cref="ETimeInterval"/> enumeration) of the target object.
        /// </param>
        /// <returns>
        /// A <typeparamref name="TValue"/> object, containing the associated value for the specified drill-down value
        /// at identifier.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency"/> is outside the bounds of the <see cref="ETimeInterval"/> enumeration.
        /// </exception>
        public TValue this[ETimeInterval frequency] => Dictionary[frequency];

        /// <summary>
        /// Determines whether this dictionary contains an element with the specified <see cref="DrillDownKey"/> key.
        /// </summary>
        /// <param name="key">
        /// A <see cref="DrillDownKey"/> specifying the column id, the drill-down type and the window size.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if this dictionary contains an element with the specified drill-down key;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="key"/> is <see langword="null"/>.
        /// </exception>
        public bool ContainsKey(DrillDownKey key)
        {
            // A plain ColumnDrillDown key is not needed; the DrillDownKey alone identifies the
            // entry.
            return Dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether this dictionary contains an element with the specified identifier.
        /// </summary>
        /// <param name="dimensionId">
        /// The identifier of dimension (a property or a scope) to seek.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if this dictionary contains an element with the specified drill-down identifier;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dimensionId"/> is <see langword="null"/>.
        /// </exception>
        public bool ContainsKey(string dimensionId)
        {
            // Only scope drill-down keys carry a dimension id, so this answers for those keys
            // only.
            return Dictionary.ContainsKey(dimensionId);
        }

        /// <summary>
        /// Determines whether this dictionary contains an element with the specified frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="Frequency"/> value defining the type (time scope or a dimension) of objects to seek.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if this dictionary contains an element with the specified drill-down window size;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency"/> is outside the bounds of the <see cref="Frequency"/> enumeration.
        /// </exception>
        public bool ContainsKey(Frequency frequency)
        {
            // Matching by frequency finds time drill-down keys only.
            return Dictionary.ContainsKey(frequency);
        }

        /// <summary>
        /// Determines whether this dictionary contains an element with the specified frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="ETimeInterval"/> value defining the type (time scope or a dimension) of objects to seek.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if this dictionary contains an element with the specified drill-down window size;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency"/> is outside the bounds of the <see cref="ETimeInterval"/> enumeration.
        /// </exception>
        public bool ContainsKey(ETimeInterval frequency)
        {
            // Same as the Frequency overload, using the ETimeInterval form.
            return Dictionary.ContainsKey(frequency);
        }

        /// <summary>
        /// Attempts to get the value associated with the specified key from this dictionary.
        /// </summary>
        /// <param name="key">
        /// A <see cref="DrillDownKey"/> specifying the column id, the drill-down type and the window size of the target object.
        /// </param>
        /// <param name="value">
        /// When this method returns, <paramref name="value"/> contains the target object if the specified key is found;
        /// otherwise, the default value of the <typeparamref name="TValue"/> type.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if this dictionary contains an element with the specified key;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="key"/> is <see langword="null"/>.
        /// </exception>
        public bool TryGetValue(DrillDownKey key, out TValue value)
        {
            // On a miss, value is default(TValue), which for value types cannot be told apart from
            // a stored default; use the return value instead.
            return Dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Attempts to get the value associated with the specified key from this dictionary.
        /// </summary>
        /// <param name="dimensionId">
        /// The identifier of dimension (a property or a scope) of the target object.
        /// </param>
        /// <param name="value">
        /// When this method returns, <paramref name="value"/> contains the target object if the specified key is found;
        /// otherwise, the default value of the <typeparamref name="TValue"/> type.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if this dictionary contains an element with the specified key (column id / drill-down type);
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dimensionId"/> is <see langword="null"/>.
        /// </exception>
        public bool TryGetValue(string dimensionId, out TValue value)
        {
            // The lookup runs by dimension id against the inner dictionary.
            return Dictionary.TryGetValue(dimensionId, out value);
        }

        /// <summary>
        /// Attempts to get the value associated with the specified frequency from this dictionary.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="Frequency"/> value defining the type (bucketized metric or a dimension) of the target object.
        /// </param>
        /// <param name="value">
        /// When this method returns, <paramref name="value"/> contains the target object if the specified key is found;
        /// otherwise, the default value of the <typeparamref name="TValue"/> type.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if this dictionary contains an element with the specified key (column id / bucketized metric);
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency"/> is outside the bounds of the <see cref="Frequency"/> enumeration.
        /// </exception>
        public bool TryGetValue(Frequency frequency, out TValue value)
        {
            // The lookup runs by Frequency against the inner dictionary.
            return Dictionary.TryGetValue(frequency, out value);
        }

        /// <summary>
        /// Attempts to get the value associated with the specified frequency from this dictionary.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="ETimeInterval"/> value defining the type (time scope or a dimension) of the target object.
        /// </param>
        /// <param name="value">
        /// When this method returns, <paramref name="value"/> contains the target object if the specified key is found;
        /// otherwise, the default value of the <typeparamref name="TValue"/> type.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if this dictionary contains an element with the specified key (column id / time scope);
        /// otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency"/> is outside the bounds of the <see cref="ETimeInterval"/> enumeration.
        /// </exception>
        public bool TryGetValue(ETimeInterval frequency, out TValue value)
        {
            // The lookup runs by ETimeInterval against the inner dictionary.
            return Dictionary.TryGetValue(frequency, out value);
        }

        /// <summary>
        /// Gets the value associated with the specified column drill-down key.
        /// </summary>
        /// <param name="key">
        /// The <see cref="DrillDownKey" />, containing the column id, the drill-down type and the window size,
        /// of the target <typeparamref name="TValue"/> object.
        /// </param>
        /// <param name="default">
        /// A <typeparamref name="TValue"/> object containing the default value to be returned
        /// if the specified key is not found.
        /// </param>
        /// <returns>
        /// A <typeparamref name="TValue"/> object if the specified key is found;
        /// otherwise, the <paramref name="default" /> value.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="key"/> is <see langword="null" />.
        /// </exception>
        public TValue GetValueOrDefault(DrillDownKey key, TValue @default = default(TValue))
        {
            // With no default passed, a miss returns default(TValue).
            return Dictionary.GetValueOrDefault(key, @default);
        }

        /// <summary>
        /// Gets the value associated with the specified column identifier.
        /// </summary>
        /// <param name="dimensionId">
        /// The identifier of dimension (a property or a scope) of the target object.
        /// </param>
        /// <param name="default">
        /// A <typeparamref name="TValue"/> object containing the default value to be returned
        /// if the specified <paramref name="dimensionId"/> is not found.
        /// </param>
        /// <returns>
        /// A <typeparamref name="TValue"/> object if the specified <paramref name="dimensionId"/> is found;
        /// otherwise, the <paramref name="default" /> value.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dimensionId" /> is <see langword="null" />.
        /// </exception>
        public TValue GetValueOrDefault(string dimensionId, TValue @default = default(TValue))
        {
            // The lookup is by dimension id, with the default returned on a miss.
            return Dictionary.GetValueOrDefault(dimensionId, @default);
        }

        /// <summary>
        /// Gets the value associated with the specified frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="Frequency" /> value defining the frequency of the target value to be returned.
        /// </param>
        /// <param name="default">
        /// A <typeparamref name="TValue"/> object containing the default value to be returned
        /// if the specified <paramref name="frequency" /> is not found.
        /// </param>
        /// <returns>
        /// A <typeparamref name="TValue"/> object if the specified <paramref name="frequency" /> is found;
        /// otherwise, the <paramref name="default" /> value.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="Frequency" /> enumeration.
        /// </exception>
        public TValue GetValueOrDefault(Frequency frequency, TValue @default = default(TValue))
        {
            // The lookup is by Frequency, with the default returned on a miss.
            return Dictionary.GetValueOrDefault(frequency, @default);
        }

        /// <summary>
        /// Gets the value associated with the specified frequency.
        /// </summary>
        /// <param name="frequency">
        /// A <see cref="ETimeInterval" /> value defining the frequency of the target value to be returned.
        /// </param>
        /// <param name="default">
        /// A <typeparamref name="TValue"/> object containing the default value to be returned
        /// if the specified <paramref name="frequency" /> is not found.
        /// </param>
        /// <returns>
        /// A <typeparamref name="TValue"/> object if the specified <paramref name="frequency" /> is found;
        /// otherwise, the <paramref name="default" /> value.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="frequency" /> is outside the bounds of the <see cref="ETimeInterval" /> enumeration.
        /// </exception>
        public TValue GetValueOrDefault(ETimeInterval frequency, TValue @default = default(TValue))
        {
            // The lookup is by ETimeInterval, with the default returned on a miss.
            return Dictionary.GetValueOrDefault(frequency, @default);
        }

        /// <summary>
        /// Returns a new instance of the class representing an ordered, read-only dictionary
        /// containing items from a specified sequence of key-value pairs, where the key is
        /// a derivative class of the <see cref="ColumnDrillDown"/> class.
        /// </summary>
        /// <typeparam name="TDrillDown">
        /// The actual type of the dictionary key.
        /// </typeparam>
        /// <typeparam name="TSource">
        /// The actual type of the source dictionary value.
        /// </typeparam>
        /// <param name="source">
        /// A sequence of <see cref="KeyValuePair{TDrillDown,TSource}"/> objects used to create a new
        /// <see cref="DrillDownReadOnlyDictionary{TValue}"/> object that is returned from this method.
        /// </param>
        /// <param name="capacity">
        /// The maximum number of elements that the dictionary can initially store.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="DrillDownReadOnlyDictionary{TValue}"/> class,
        /// containing items from the specified <paramref name="source"/> sequence,
        /// or an empty dictionary if <paramref name="source"/> is <see langword="null"/>.
        /// </returns>
        public static DrillDownReadOnlyDictionary<TValue> Create<TDrillDown, TSource>(IEnumerable<KeyValuePair<TDrillDown, TSource>> source, int capacity = 0)
            where TDrillDown : ColumnDrillDown
            where TSource : TValue
        {
            // A null source gives the shared Empty instance instead of throwing, which differs
            // from the constructors.
            if (source == null)
            {
                return Empty;
            }
            // An empty collection also maps to Empty, so no new dictionary is allocated. Lazy
            // sequences cannot be checked this way and go through the copy path below even when
            // empty.
            if (source is IReadOnlyCollection<KeyValuePair<TDrillDown, TSource>> items && items.Count == 0)
            {
                return Empty;
            }
            // A source that is already this read-only type is returned as is, with no copy, so the
            // result and the source are the same object.
            if (source is DrillDownReadOnlyDictionary<TValue> result)
            {
                return result;
            }

            // An existing DrillDownDictionary is wrapped directly instead of being copied, so
            // later changes to that dictionary show through the returned read-only view.
            if (!(source is DrillDownDictionary<TValue> dic))
            {
                // Re-types each pair to the base key and value types that DrillDownDictionary
                // stores; the TSource : TValue constraint makes the value conversion valid. The
                // sequence is lazy and is enumerated once, by the constructor.
                IEnumerable<KeyValuePair<ColumnDrillDown, TValue>> stage = source.Select(item => new KeyValuePair<ColumnDrillDown, TValue>(item.Key, item.Value));
                // A known source count is preferred over the capacity hint. For example, a List of
                // 12 pairs with capacity 0 gives a capacity of 12.
                int count = (source as ICollection<KeyValuePair<TDrillDown, TSource>>)?.Count ?? capacity;
                dic = new DrillDownDictionary<TValue>(stage, count);
            }

            return dic.AsReadOnly();
        }

        /// <summary>
        /// The dictionary is allocated with capacity 1; it is never filled, because the read-only
        /// wrapper exposes no way to add items.
        /// </summary>
        public static DrillDownReadOnlyDictionary<TValue> Empty { get; }
            = new DrillDownReadOnlyDictionary<TValue>(new DrillDownDictionary<TValue>(1));
    }
}
