using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	/// <summary>
	/// 	A collection of items each containing a key with a unique combination of filter
	/// 	definition and optional process filter values.
	/// </summary>
	[Serializable]
	[CollectionDataContract(ItemName = "Item", Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class ProcessFilterValuesCollection: ItemKeyedCollection<ProcessFilterKey, ProcessFilterValues>
	{
		/// <summary>Initializes a new instance of the <see cref="ProcessFilterValuesCollection"/> class.</summary>
		public ProcessFilterValuesCollection() { }

		/// <summary>Initializes a new instance of the <see cref="ProcessFilterValuesCollection"/> class.</summary>
		/// <param name="dictionaryCreationThreshold">
		///     The threshold of the number of items in the collection
		///     before an internal dictionary is created for faster operation.
		/// </param>
		/// <remarks>
		///     Use value <c>1</c> by default to reduce memory allocation for small collections, or <c>0</c>
		///     to indicate that dictionary shall not be used.
		/// </remarks>
		public ProcessFilterValuesCollection(int dictionaryCreationThreshold)
			: base(null, dictionaryCreationThreshold) { }

		/// <summary>Gets a collection item that is associated with the specified key values.</summary>
		/// <value>A collection item that is associated with the specified key values.</value>
		/// <param name="processId">The identifier of the process detail object associated with the item to retrieve.</param>
		/// <param name="instanceFilterId">
		///     The identifier of the process filter detail object associated with the item to retrieve.
		/// </param>
		public ProcessFilterValues this[ObjectId processId, ObjectId? instanceFilterId = null]
			=> this[new ProcessFilterKey(processId, instanceFilterId)];

		/// <summary>Gets a value indicating whether the key collection contains a key of the specified value.</summary>
		/// <param name="processId">The identifier of the process detail object associated with the item to locate.</param>
		/// <param name="instanceFilterId">
		///     The identifier of the process filter detail object associated with the item to locate.
		/// </param>
		/// <returns>A value indicating whether the key collection contains a key of the specified value.</returns>
		public bool Contains(ObjectId processId, ObjectId? instanceFilterId = null)
			=> Contains(new ProcessFilterKey(processId, instanceFilterId));

		/// <summary>Tries to get item value for the specified key.</summary>
		/// <param name="processId">The identifier of the process detail object associated with the item to locate.</param>
		/// <param name="item">The item if found, or <c>null</c> if not found.</param>
		/// <returns>A value indicating whether specified key is found in this collection.</returns>
		public bool TryGetItem(ObjectId processId, out ProcessFilterValues item)
			=> TryGetItem(new ProcessFilterKey(processId), out item);

		/// <summary>Tries to get item value for the specified key.</summary>
		/// <param name="processId">The identifier of the process detail object associated with the item to locate.</param>
		/// <param name="instanceFilterId">
		///     The identifier of the process filter detail object associated with the item to locate.
		/// </param>
		/// <param name="item">The item if found, or <c>null</c> if not found.</param>
		/// <returns>A value indicating whether specified key is found in this collection.</returns>
		public bool TryGetItem(ObjectId processId, ObjectId? instanceFilterId, out ProcessFilterValues item)
			=> TryGetItem(new ProcessFilterKey(processId, instanceFilterId), out item);

		/// <summary>Tries to get item value for the specified key.</summary>
		/// <param name="processId">The identifier of the process detail object associated with the item to locate.</param>
		/// <param name="default">
		///     The value that should be returned by the method if the item is not found,
		///     or <c>null</c> (by default).
		/// </param>
		/// <returns>The value for the key, or the specified default value if value is not found.</returns>
		public ProcessFilterValues GetItemOrDefault(ObjectId processId, ProcessFilterValues @default = null)
			=> GetItemOrDefault(new ProcessFilterKey(processId), @default);

		/// <summary>Tries to get item value for the specified key.</summary>
		/// <param name="processId">The identifier of the process detail object associated with the item to locate.</param>
		/// <param name="instanceFilterId">
		///     The identifier of the process filter detail object associated with the item to locate.
		/// </param>
		/// <param name="default">
		///     The value that should be returned by the method if the item is not found,
		///     or <c>null</c> (by default).
		/// </param>
		/// <returns>The value for the key, or the specified default value if value is not found.</returns>
		public ProcessFilterValues GetItemOrDefault(
			ObjectId processId,
			ObjectId? instanceFilterId,
			ProcessFilterValues @default = null)
			=> GetItemOrDefault(new ProcessFilterKey(processId, instanceFilterId), @default);

		/// <inheritdoc />
		protected override ProcessFilterKey GetKeyForItem(ProcessFilterValues item)
		{
			// A null item has no key to index, so it is rejected here with ArgumentNullException
			// before the collection can store it.
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			// Lookups made through the convenience members above build keys with no filter values.
			// They match only items whose Key has neither Filters nor ProcessFilters, so items
			// keyed with ad-hoc filters must be found with a full ProcessFilterKey. Those members
			// also throw ArgumentException from the key constructor, instead of reporting a miss,
			// when processId is not a process identifier or instanceFilterId is not a filter
			// definition identifier. CreateClone below uses the default constructor, so a
			// dictionaryCreationThreshold given to this instance is not carried into its clone.
			return item.Key;
		}

		/// <inheritdoc />
		protected override ItemKeyedCollection<ProcessFilterKey, ProcessFilterValues> CreateClone()
			=> new ProcessFilterValuesCollection();
	}
}
