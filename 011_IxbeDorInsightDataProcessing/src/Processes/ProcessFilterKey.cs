using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	#region (class) ProcessFilterKey

	/// <summary>
	///		Represents a key of the <em>record processing source instance</em> (process instance) to which <em>record processing results</em>
	///		(the result of processing of accessibly <em>records</em> from <em>record sources</em> by a <em>record processing script</em> in the <em>record
	///		processing source instance</em>) of a specified <em>record processing process</em> (process) are related in optionally specified scope defined by
	///		optionally specified <em>process filter definition</em> (process filter) and optionally specified <em>record processing parameters</em>
	///		(filter values) that are applied to a description of the <em>record processing source instance</em>.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public struct ProcessFilterKey: IEquatable<ProcessFilterKey>
	{
		#region Fields

		[DataMember(Name = "ProcessId")]
		private readonly ObjectId processId;

		[DataMember(Name = "InstanceFilterId", EmitDefaultValue = false)]
		private readonly ObjectId? instanceFilterId;

		/// <summary>
		/// Only non-empty collections are ever stored, so with EmitDefaultValue = false a missing
		/// element and an empty collection both come back as a null field.
		/// </summary>
		[DataMember(Name = "Filters", EmitDefaultValue = false)]
		private readonly ItemMultiDictionary<DrillDownKey, FilterValue> filters;

		[DataMember(Name = "ProcessFilters", EmitDefaultValue = false)]
		private readonly ItemCollection<ProcessReaderParameters> processFilters;

		#endregion (fields)

		#region Construction

		/// <summary>
		///		Creates a key with the specified <paramref name="processId" />
		///		as an identifier of a <em>record processing process</em> (process detail object).
		/// </summary>
		/// <param name="processId">An identifier of the <em>record processing process</em> (process detail object).</param>
		/// <param name="instanceFilterId">
		///		An optional identifier of the <em>process filter definition</em> (filter definition object)
		///		that defines specification of parameters to be applied, or <see langword="null"/> (by default)
		///		if <em>record processing source instance</em>s shall be accessed without any filters applied (regardless of a configuration of each
		///		<em>record processing source instance</em>).
		///	</param>
		public ProcessFilterKey(ObjectId processId, ObjectId? instanceFilterId = null)
			: this(processId, instanceFilterId, null, null) { }

		/// <summary>Constructs a key.</summary>
		/// <param name="processId">An identifier of the <em>record processing process</em> (process detail object).</param>
		/// <param name="instanceFilterId">An optional identifier of the <em>process filter definition</em> (filter definition object).</param>
		/// <param name="filters">
		///		An optional collection of the <em>record processing parameters</em> (filter values).
		/// </param>
		/// <param name="processFilters">
		///		An optional collection of the <em>record processing parameters</em>.
		/// </param>
		[SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
		private ProcessFilterKey(
			ObjectId processId,
			ObjectId? instanceFilterId,
			ItemMultiDictionary<DrillDownKey, FilterValue> filters,
			ItemCollection<ProcessReaderParameters> processFilters)
		{
			// Validation runs before any field is set, so an invalid combination throws
			// ArgumentException naming the offending parameter.
			var error = ValidateValue(processId, instanceFilterId, filters, processFilters);
			if (error != null)
				throw new ArgumentException(error.Item1, error.Item2);
			this.processId = processId;

			this.instanceFilterId = instanceFilterId;
			// Empty collections are stored as null, so a key built with an empty collection and
			// one built with null compare, hash and serialize alike.
			this.filters          = HasItems(filters) ? filters : null;
			// GetReadOnlyItems returns the shared empty instance for null or empty input, so the
			// public views are never null.
			Filters               = GetReadOnlyItems(filters);
			this.processFilters   = HasItems(processFilters) ? processFilters : null;
			ProcessFilters        = GetReadOnlyItems(processFilters);
			// A struct constructor may not pass this until every member is assigned, so the hash
			// is first set to zero and then computed from the finished fields.
			HashCode              = 0;
			HashCode              = CalculateHashCode(this);
		}
		#endregion (construction)

		#region Properties
		#region Implementation

		/// <summary>
		/// Equals and CalculateHashCode use the same comparers, which keeps equal keys hashing
		/// alike. Both receive null for an absent collection.
		/// </summary>
		private static IEqualityComparer<IReadOnlyDictionary<DrillDownKey, ItemCollection<FilterValue>>> FiltersEqualityComparer
			=> ReaderParametersComparers.CustomFilters;

		private static IEqualityComparer<IReadOnlyCollection<ProcessReaderParameters>> ProcessFiltersEqualityComparer
			=> ReaderParametersComparers.ProcessFilters;

		/// <summary>
		/// Shared empty views are handed out whenever a key has no filters of that kind.
		/// </summary>
		internal static IReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> EmptyReadOnlyFilters { get; }
			= Sequence.EmptyReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>();

		internal static IReadOnlyList<ProcessReaderParameters> EmptyReadOnlyProcessFilters { get; }
			= Sequence.EmptyReadOnlyList<ProcessReaderParameters>();

		#endregion (implementation)

		/// <summary>
		///		The identifier of the <em>record processing process</em> (process detail object).
		/// </summary>
		public ObjectId ProcessId => processId;

		/// <summary>
		///		An optional identifier of the <em>process filter definition</em> (filter definition object).
		/// </summary>
		public ObjectId? InstanceFilterId => instanceFilterId;

		/// <summary>
		///		A value indicating whether one of <see cref="Filters" /> or <see cref="ProcessFilters" /> properties
		///		specifies a collection with one or more items.
		///	</summary>
		public bool HasFilters => HasItems(FiltersCore) || HasItems(ProcessFiltersCore);

		/// <summary>Gets an optional collection of the custom <em>record processing parameters</em>.</summary>
		private ItemMultiDictionary<DrillDownKey, FilterValue> FiltersCore => filters;

		/// <summary>
		///		A read-only multi dictionary (that allows multple keys of the same value) of the <em>record processing parameters</em> (filters) or
		///		a read-only dictionary that provides read-only key access for a multi-dictionary of the custom <em>record processing parameters</em> (filters), if specified;
		///		or an empty read-only dictionary (an empty read-only multi dictionary), otherwise.
		///	</summary>
		public IReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> Filters { get; private set; }

		/// <summary>Gets an optional collection of the standard <em>record processing parameters</em>.</summary>
		private ItemCollection<ProcessReaderParameters> ProcessFiltersCore => processFilters;

		/// <summary>
		///		A read-only collection of the standard <em>record processing parameters</em>, if specified; or an empty read-only collection, otherwise.
		///	</summary>
		public IReadOnlyList<ProcessReaderParameters> ProcessFilters { get; private set; }

		/// <summary>A combined hash code of all the properties.</summary>
		private int HashCode { get; set; }

		#endregion (properties)

		#region Factory methods

		/// <summary>
		/// Returns the message and parameter name instead of throwing, so the constructor can raise
		/// ArgumentException and OnDeserialized InvalidOperationException from the same rules. Null
		/// means the combination is valid.
		/// </summary>
		private static Tuple<string, string> ValidateValue<TCollection>(
			ObjectId processId,
			ObjectId? instanceFilterId,
			IReadOnlyCollection<KeyValuePair<DrillDownKey, TCollection>> filters,
			IReadOnlyCollection<ProcessReaderParameters> processFilters)
		{
			const string paramNameProcessId        = nameof(processId);
			const string paramNameInstanceFilterId = nameof(instanceFilterId);
			const string paramNameFilters          = nameof(filters);
			const string paramNameProcessFilters   = nameof(processFilters);

			if (processId.ObjectType != ObjectType.Process)
			{
				return Tuple.Create(
					$"{processId} should be {ObjectType.Process}.",
					paramNameProcessId);
			}

			// An instance filter is optional, but when present it must identify a process filter
			// definition.
			if (instanceFilterId != null
				&& instanceFilterId.Value.ObjectType != ObjectType.ProcessFilterDefinition)
			{
				return Tuple.Create(
					$"{instanceFilterId} should be {ObjectType.ProcessFilterDefinition}.",
					paramNameInstanceFilterId);
			}

			// A saved filter definition and ad-hoc filter values exclude each other. A key with
			// InstanceFilterId set is rejected as soon as either collection has an item.
			if (filters != null && filters.Any())
			{
				if (instanceFilterId != null)
				{
					return Tuple.Create(
						$"Both {nameof(InstanceFilterId)} and {nameof(Filters)}"
						+ $" should not be specified for {nameof(ProcessFilterKey)}.",
						paramNameFilters);
				}

				// Every drilldown must belong to this key's own process. The first one that does
				// not is reported.
				foreach (var item in filters)
				{
					if (!item.Key.IsProcess)
					{
						return Tuple.Create(
							$"Specified drilldown {item.Key} is not a process drilldown."
							+ $" Only process drilldowns allowed in {nameof(ProcessFilterKey)}.{nameof(Filters)}.",
							paramNameFilters);
					}
					if (item.Key.ProcessId != processId)
					{
						return Tuple.Create(
							$"Specified drilldown {item.Key} from outer process {item.Key.ProcessId},"
							+ $" but only drilldowns for process {processId} allowed in {nameof(ProcessFilterKey)}.{nameof(Filters)}.",
							paramNameFilters);
					}
				}
			}
			else if (processFilters != null && processFilters.Any())
			{
				if (instanceFilterId != null)
				{
					return Tuple.Create(
						$"Both {nameof(InstanceFilterId)} and {nameof(ProcessFilters)}"
						+ $" should not be specified for {nameof(ProcessFilterKey)}.",
						paramNameProcessFilters);
				}

				// Each standard parameter set must be bound to this key's own process.
				foreach (var filter in processFilters)
				{
					if (filter.ObjectId != processId)
					{
						return Tuple.Create(
							$"Specified process filter from outer process {filter.ObjectId},"
							+ $" but only process filters for process {processId} allowed in {nameof(ProcessFilterKey)}.{nameof(ProcessFilters)}.",
							paramNameProcessFilters);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Null and empty are treated alike throughout the key.
		/// </summary>
		private static bool HasItems<T>(IReadOnlyCollection<T> items)
			=> items != null && items.Count > 0;

		/// <summary>
		/// Unlike ValidateValue, this drops drilldowns that are not process drilldowns of processId
		/// instead of rejecting them, so Create does not fail on them. If none remain, the result
		/// is empty and the constructor stores null. The capacity is the input count, an upper
		/// bound.
		/// </summary>
		private static ItemMultiDictionary<DrillDownKey, FilterValue> WrapAndFilterItems<TCollection>(
			ObjectId processId,
			IReadOnlyCollection<KeyValuePair<DrillDownKey, TCollection>> filters)
			where TCollection: IEnumerable<FilterValue>
		{
			if (!HasItems(filters))
				return null;

			var result = new ItemMultiDictionary<DrillDownKey, FilterValue>(filters.Count);
			result.Add(
				from item in filters
				where item.Key.IsProcess && item.Key.ProcessId == processId
				select Pair.Create(item.Key, item.Value.ToItemCollection()));
			return result;
		}

		private static IReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> GetReadOnlyItems(
			ItemMultiDictionary<DrillDownKey, FilterValue> items)
		{
			if (!HasItems(items))
				return EmptyReadOnlyFilters;

			return new ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>, ItemCollection<FilterValue>>(items);
		}

		/// <summary>
		/// As with the custom filters, parameters bound to another process are dropped rather than
		/// rejected.
		/// </summary>
		private static ItemCollection<ProcessReaderParameters> WrapAndFilterItems(
			ObjectId processId,
			IReadOnlyCollection<ProcessReaderParameters> items)
		{
			if (!HasItems(items))
				return null;

			return new ItemCollection<ProcessReaderParameters>(items.Count)
			{
				from item in items
				where item.ObjectId == processId
				select item,
			};
		}

		private static IReadOnlyList<ProcessReaderParameters> GetReadOnlyItems(ItemCollection<ProcessReaderParameters> items)
		{
			if (!HasItems(items))
				return EmptyReadOnlyProcessFilters;

			return items.AsReadOnly();
		}

		/// <summary>
		/// The parts are combined by XOR. An absent instance filter contributes 0, so a key with
		/// only ProcessId hashes as ProcessId's hash XOR the comparers' hashes of the two null
		/// collections.
		/// </summary>
		private static int CalculateHashCode(ProcessFilterKey item)
		{
			var result = item.ProcessId.GetHashCode();
			result ^= item.InstanceFilterId?.GetHashCode() ?? 0;
			result ^= FiltersEqualityComparer.GetHashCode(item.FiltersCore);
			result ^= ProcessFiltersEqualityComparer.GetHashCode(item.ProcessFiltersCore);
			return result;
		}

		/// <summary>
		///		Creates a new key with the specified <paramref name="processId" />
		///		as an identifier of a <em>record processing process</em> (process detail object).
		/// </summary>
		/// <param name="processId">An identifier of the <em>record processing process</em> (process detail object).</param>
		/// <param name="instanceFilterId">
		///		An optional identifier of the <em>process filter definition</em> (filter definition object)
		///		that defines specification of parameters to be applied, or <see langword="null"/> (by default)
		///		if <em>record processing source instance</em>s shall be accessed without any filters applied (regardless of a configuration of each
		///		<em>record processing source instance</em>).
		///	</param>
		/// <returns>Initialized key value.</returns>
		/// <exception cref="ArgumentException">
		///		Conflict of specified key values.
		/// </exception>
		public static ProcessFilterKey Create(ObjectId processId, ObjectId? instanceFilterId = null)
			=> new ProcessFilterKey(processId, instanceFilterId);

		/// <summary>Creates a key from the specified parameters.</summary>
		/// <param name="processId">An identifier of the <em>record processing process</em> (process detail object).</param>
		/// <param name="filters">
		///		An optional collection of the <em>process filter</em> items of custom filters.
		///		Each item in the collection specifies key for a <em>data definition object</em> that is
		///		identified by its <see cref="KeyValuePair{TKey, TValue}.Key" /> property, and a collection
		///		of optional <em>filter value</em>s (compared by equality of  <see cref="FilterValue.FilterValueId" />)
		///		in its <see cref="KeyValuePair{TKey, TValue}.Value" /> property, or <see langword="null" />
		///		(by default) if no custom parameters used.
		///	</param>
		/// <param name="processFilters">
		///		An optional collection of zero or more standard <em>reader parameters</em>,
		///		or <see langword="null"/> (by default) if no standard parameters shall be applied.
		///	</param>
		/// <returns>Initialized key value.</returns>
		/// <exception cref="ArgumentException">
		///		Conflict of specified key values.
		///	</exception>
		public static ProcessFilterKey Create<TCollection>(
			ObjectId processId,
			IReadOnlyCollection<KeyValuePair<DrillDownKey, TCollection>> filters,
			params ProcessReaderParameters[] processFilters)
			where TCollection: IEnumerable<FilterValue>
			=> Create(processId, filters, processFilters.AsReadOnlyCollection());

		/// <summary>Creates a key from the specified parameters.</summary>
		/// <param name="processId">An identifier of the <em>record processing process</em> (process detail object).</param>
		/// <param name="filters">
		///		An optional collection of custom filter items.
		///		Each item in the collection specifies key for a <em>data definition object</em> that is
		///		identified by its <see cref="KeyValuePair{TKey, TValue}.Key" /> property, and a collection
		///		of optional <em>filter value</em>s (compared by equality of  <see cref="FilterValue.FilterValueId" />)
		///		in its <see cref="KeyValuePair{TKey, TValue}.Value" /> property, or <see langword="null" />
		///		(by default) if no custom parameters used.
		///	</param>
		/// <param name="processFilters">
		///		An optional collection of zero or more standard <em>reader parameters</em>,
		///		or <see langword="null"/> (by default) if no standard parameters shall be applied.
		///	</param>
		/// <returns>Initialized key value.</returns>
		/// <exception cref="ArgumentException">
		///		Conflict of specified key values.
		/// </exception>
		public static ProcessFilterKey Create<TCollection>(
			ObjectId processId,
			IReadOnlyCollection<KeyValuePair<DrillDownKey, TCollection>> filters,
			IReadOnlyCollection<ProcessReaderParameters> processFilters)
			where TCollection: IEnumerable<FilterValue>
			=> new ProcessFilterKey(
				processId,
				null,
				WrapAndFilterItems(processId, filters),
				WrapAndFilterItems(processId, processFilters));

		/// <summary>
		///		Creates a new instance of the same key as in this instance
		///		but with either all <see cref="Filters"/> and <see cref="ProcessFilters" /> specifications
		///		or with <see cref="InstanceFilterId" />, whichever had been specified.
		///	</summary>
		/// <returns>
		///		The same instance of this instance if neither <see cref="Filters"/> nor
		///		<see cref="ProcessFilters"/> properties specify a collection with one or more items
		///		(see <see cref="HasFilters" /> property), or a new instance of <see cref="ProcessFilterKey"/>
		///		initialized with properties of this instance without a collection in the <see cref="Filters"/>
		///		and <see cref="ProcessFilters" /> properties.
		///	</returns>
		public ProcessFilterKey WithoutFilters()
		{
			// A key without filter collections is returned as it is.
			if (!this.HasFilters)
				return this;

			// ValidateValue forbids InstanceFilterId next to any filters, so here it is always
			// null and the result keys the process alone.
			return new ProcessFilterKey(this.ProcessId, this.InstanceFilterId);
		}

		#endregion (factory methods)

		#region Overrides

		/// <summary>
		///		Restores initialization after deserialization.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// The serializer bypasses the constructor, so the readonly fields arrive unchecked and
			// Filters, ProcessFilters and HashCode are left at their defaults. Validate first,
			// then rebuild them.
			var error = ValidateValue(ProcessId, InstanceFilterId, FiltersCore, ProcessFiltersCore);
			if (error != null)
				throw new InvalidOperationException(error.Item1);

			Filters        = GetReadOnlyItems(this.FiltersCore);
			ProcessFilters = GetReadOnlyItems(this.ProcessFiltersCore);
			// Without this the hash stays zero, and Equals, which compares hashes first, would
			// never match a deserialized key against a constructed one.
			HashCode       = CalculateHashCode(this);
		}

		/// <summary>Determines whether two objects are equal.</summary>
		/// <param name="obj">An instance of <see cref="ProcessFilterKey" /> to compare with.</param>
		/// <returns>
		///		<see langword="true" /> if this instance equals to the <paramref name="obj" />;
		///		otherwise, <see langword="false" />.
		///	</returns>
		/// <remarks>Only instances of <see cref="ProcessFilterKey" /> are considered to be equal.</remarks>
		public override bool Equals(object obj)
			=> obj is ProcessFilterKey key && this.Equals(key);

		/// <summary>Returns a hash code of this instance.</summary>
		public override int GetHashCode()
			=> HashCode;

		/// <summary>Returns a string representation of this object.</summary>
		/// <returns>A string representation of this object.</returns>
		public override string ToString()
		{
			string instanceFilter = InstanceFilterId != null ? $", InstanceFilterId: ({InstanceFilterId})" : string.Empty;
			// Only the drilldown keys are listed, not their filter values.
			string customFilters = HasItems(FiltersCore)
				? $", FilterKeys: [{string.Join(", ", FiltersCore.Keys)}]"
				: string.Empty;
			string processFilters = HasItems(ProcessFiltersCore) ? $", ProcessFilters: {ProcessFiltersCore.Count} item(s)" : string.Empty;
			return $"ProcessFilterKey: {{ProcessId: ({ProcessId}){instanceFilter}{customFilters}{processFilters}}}";
		}

		/// <summary>Indicates whether the specified instance equals to this one.</summary>
		/// <param name="other">A instance to compare to this one.</param>
		/// <returns><see langword="true" /> if equals to this instance, or otherwise<see langword="false" />.</returns>
		/// <remarks>
		///		Two instances are assumed to be equal when the hash code, key fields and collections items
		///		are equal in each instance.
		///	</remarks>
		public bool Equals(ProcessFilterKey other)
		{
			// The cached hash gives a cheap early rejection. The collection comparisons run only
			// when all simpler parts match.
			if (other.HashCode == HashCode
				&& other.ProcessId == ProcessId
				&& other.InstanceFilterId == InstanceFilterId
				&& FiltersEqualityComparer.Equals(other.FiltersCore, FiltersCore)
				&& ProcessFiltersEqualityComparer.Equals(other.ProcessFiltersCore, ProcessFiltersCore))
			{
				return true;
			}
			return false;
		}

		#endregion

		#region Operators

		/// <summary>
		/// Value equality, the same as Equals(ProcessFilterKey).
		/// </summary>
		public static bool operator ==(ProcessFilterKey left, ProcessFilterKey right)
			=> left.Equals(right);

		public static bool operator !=(ProcessFilterKey left, ProcessFilterKey right)
			=> !(left == right);

		#endregion
	}

	#endregion (class ProcessFilterKey)
}
