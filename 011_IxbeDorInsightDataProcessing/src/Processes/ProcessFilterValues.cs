/*
 * Holds the filter values for a process: a key, the sets of properties its steps fill from
 * records, ordered lists of property names and drill-down keys, and rows whose Properties lists
 * are read by each name's position in Properties. Static helpers derive property sets from a
 * Process and narrow them to chosen dimensions. CreateView takes a View that reads distinct column
 * values from the rows as PropertiesSlice or RowView items. A private version counter rises with
 * each change to Properties or DrillDowns, and a View taken before such a change refuses further
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;
using Process = IxbeDor.Insight.DataDefs.Process.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	[DebuggerDisplay("Rows = {Rows.Count}, Properties = {{{String.Join(\", \", Properties), nq}}}, DrillDowns = {{{String.Join(\", \", DrillDowns), nq}}}")]
	public sealed class ProcessFilterValues
	{
		static ProcessFilterValues()
		{
			PropertiesSetComparer = Comparers.Set<string>();
			// One comparer instance serves both properties; the assignment compiles because
			// IEqualityComparer is contravariant, so a comparer of IEnumerable<string> also
			// accepts ItemHashSet<string>.
			PropertiesHashSetComparer = PropertiesSetComparer;

			// Equality covers Key, Properties, DrillDowns and Rows; PropertiesSets, IsSteps and
			// the version counter play no part in it.
			EqualityComparer = new ComparerBuilder<ProcessFilterValues>()
				.AddEquality(item => item.Key)
				.AddEqualityUnordered(item => item.Properties)
				.AddEqualityUnordered(item => item.DrillDowns)
				.AddEqualityUnordered(item => item.Rows, ProcessFilterRow.EqualityComparer)
				.ToEqualityComparer();
		}

		public ProcessFilterValues(ObjectId processId, IEnumerable<IEnumerable<string>> propertiesSets = null, IEnumerable<string> properties = null, IEnumerable<DrillDownKey> drilldowns = null,
			ItemCollection<ProcessFilterRow> rows = null, bool isSteps = false)
			: this(ProcessFilterKey.Create(processId), propertiesSets, properties, drilldowns, rows, isSteps) { }

		public ProcessFilterValues(ProcessFilterKey key, IEnumerable<IEnumerable<string>> propertiesSets = null, IEnumerable<string> properties = null, IEnumerable<DrillDownKey> drilldowns = null,
			ItemCollection<ProcessFilterRow> rows = null, bool isSteps = false)
		{
			// Properties and DrillDowns are created with this instance as owner before anything is
			// added, so every add below already bumps Version.
			Key = key;

			if (propertiesSets != null)
			{
				var hashSets = propertiesSets.Select(item => new ItemHashSet<string>(item));
				PropertiesSets.Add(hashSets);
			}

			VersionedProperties = new VersionedItemCollection<string>(this);

			if (properties != null)
				VersionedProperties.Add(properties);

			VersionedDrillDowns = new VersionedItemCollection<DrillDownKey>(this);

			if (drilldowns != null)
				VersionedDrillDowns.Add(drilldowns);

			// The given rows collection is stored by reference, not copied, so later changes by
			// the caller show through here and in any View.
			Rows = rows ?? new ItemCollection<ProcessFilterRow>();
			IsSteps = isSteps;

			// Resets the count that the adds above raised, so a freshly built instance starts at
			// version 0.
			Version = 0;
		}

		public static IEqualityComparer<IEnumerable<string>> PropertiesSetComparer { get; }

		public static IEqualityComparer<ItemHashSet<string>> PropertiesHashSetComparer { get; }

		public static EqualityComparer<ProcessFilterValues> EqualityComparer { get; }

		/// <summary>
		/// Not a data member, so a deserialized instance starts at 0; OnDeserialized does not
		/// restore it.
		/// </summary>
		private int Version { get; set; }


		[DataMember]
		public ProcessFilterKey Key { get; private set; }

		[DataMember]
		public ItemCollection<ItemHashSet<string>> PropertiesSets { get; private set; } = new ItemCollection<ItemHashSet<string>>();

		[DataMember(Name = "Properties")]
		private VersionedItemCollection<string> VersionedProperties { get; set; }

		public ItemCollection<string> Properties => VersionedProperties;

		[DataMember(Name = "DrillDowns")]
		private VersionedItemCollection<DrillDownKey> VersionedDrillDowns { get; set; }

		public ItemCollection<DrillDownKey> DrillDowns => VersionedDrillDowns;

		[DataMember]
		public ItemCollection<ProcessFilterRow> Rows { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public bool IsSteps { get; private set; }


		public View CreateView()
		{
			return new View(this);
		}


		public string ToLogString()
		{
			var builder = LogBuilder.Create(new DataProcessingLogContext(null));

			return ToLogStringCore(builder);
		}

		public string ToLogString<TContext>(LogBuilder<TContext> parent) where TContext : DataProcessingLogContext
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			var builder = parent.CreateChild();

			return ToLogStringCore(builder);
		}

		private string ToLogStringCore<TContext>(LogBuilder<TContext> builder) where TContext : DataProcessingLogContext
		{
			if (builder == null)
				throw new ArgumentNullException(nameof(builder));

			return builder.Value("Key", Key)
				.Collection("PropertiesSets", PropertiesSets, item => "[" + String.Join(", ", item) + "]", true)
				.Collection("Properties", Properties, null, false)
				.Collection("DrillDowns", DrillDowns, null, false)
				.Value("Row Count", Rows.Count)
				.ToString();
		}

		public static HashSet<string> GetProperties(Process process)
		{
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			// Collects the property ids of every step mapping whose direction includes
			// FromRecordToProcess; the HashSet drops ids mapped by several steps.
			return process.Steps.SelectMany(step => step.VariableMapping, (step, mapping) => new { step, mapping })
				.Where(item => item.mapping.Direction.HasFlag(ELinkDirection.FromRecordToProcess))
				.Select(item => item.mapping.ProcessPropertyId)
				.ToHashSet();
		}

		public static ItemCollection<ItemHashSet<string>> GetPropertiesSets(Process process)
		{
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			// Builds one set per step from its FromRecordToProcess mappings, skips steps with no
			// such mapping, and keeps one of any sets PropertiesHashSetComparer judges equal.
			return process.Steps.Select(step => new { step, group = step.VariableMapping.Where(mapping => mapping.Direction.HasFlag(ELinkDirection.FromRecordToProcess)).Select(mapping => mapping.ProcessPropertyId) })
				.Select(item => new { item, hashSet = new ItemHashSet<string>(item.group) })
				.Where(item => item.hashSet.Any())
				.Select(item => item.hashSet)
				.Distinct(PropertiesHashSetComparer)
				.AsItemCollection();
		}

		public static ItemCollection<ItemHashSet<string>> FilterSets(IEnumerable<IEnumerable<string>> propertiesSets, IEnumerable<string> dimensions)
		{
			if (propertiesSets == null)
				throw new ArgumentNullException(nameof(propertiesSets));

			if (dimensions == null)
				throw new ArgumentNullException(nameof(dimensions));

			// An existing HashSet is used as is, with whatever comparer it already has.
			HashSet<string> filterSet = dimensions as HashSet<string>
				?? new HashSet<string>(dimensions);

			// Each set keeps only members found in dimensions, in its own order; empty results are
			// dropped and duplicates collapse. Example: sets [a, b], [b, c], [d] with dimensions
			// {b} give [b], [b] and nothing, so one set [b] remains.
			return propertiesSets.Select(dimensionSet => new { dimensionSet, newSet = dimensionSet.Where(filterSet.Contains) })
				.Where(item => item.newSet.Any())
				.Select(item => new ItemHashSet<string>(item.newSet))
				.Distinct(PropertiesHashSetComparer)
				.AsItemCollection();
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// The serializer fills both collections without an owner, so version counting stays
			// off until they are reattached here; SetOwner throws if an owner is already set.
			VersionedProperties.SetOwner(this);
			VersionedDrillDowns.SetOwner(this);
		}


		public sealed class View
		{
			internal View(ProcessFilterValues values)
			{
				if (values == null)
					throw new ArgumentNullException(nameof(values));

				Values = values;
				// Snapshots the version so CheckVersion can detect a later change to Properties or
				// DrillDowns.
				Version = Values.Version;
				// Maps each name to its position; GetProperties uses these positions as indexes
				// into every row's Properties list.
				Properties = Values.Properties.Select(Pair.Create).ToDictionary().AsReadOnly();
				DrillDowns = Values.DrillDowns.Select(Pair.Create).ToDictionary().AsReadOnly();
			}

			private ProcessFilterValues Values { get; }

			private int Version { get; }

			private IReadOnlyDictionary<string, int> Properties { get; }

			private IReadOnlyDictionary<DrillDownKey, int> DrillDowns { get; }

			private void CheckVersion()
			{
				if (Values.Version != Version)
					throw new InvalidOperationException();
			}

			public IEnumerable<object> GetProperties(string dimension)
			{
				CheckVersion();

				// A dimension not present in Properties fails this lookup instead of yielding an
				// empty result.
				int index = Properties[dimension];

				// Yields each distinct value in that column, in the order rows first present it.
				return Values.Rows.Select(row => row.Properties[index]).Distinct();
			}

			public IEnumerable<PropertiesSlice> GetProperties(IReadOnlyList<string> dimensions)
			{
				return GetPropertiesCore(dimensions).Distinct();
			}

			/// <summary>
			/// Not an iterator, so the null check, version check and index lookups run at call
			/// time; the rows themselves are read lazily, and the version is not checked again
			/// while enumerating.
			/// </summary>
			private IEnumerable<PropertiesSlice> GetPropertiesCore(IReadOnlyList<string> dimensions)
			{
				if (dimensions == null)
					throw new ArgumentNullException(nameof(dimensions));

				CheckVersion();

				int[] indexes = new int[dimensions.Count];

				for (int c = 0; c < dimensions.Count; ++c)
				{
					string d = dimensions[c];
					indexes[c] = Properties[d];
				}

				return Values.Rows.Select(row => new PropertiesSlice(row, indexes));
			}

			public IEnumerable<RowView> GetPropertiesAndDrillDowns(IReadOnlyList<string> dimensions)
			{
				var enumeration = GetPropertiesCore(dimensions);

				// Outside steps mode, duplicates are removed on property values alone, so rows
				// that differ only in drill-downs collapse into the first one's RowView.
				if (!Values.IsSteps)
				{
					return enumeration.Distinct()
						.Select(item => new RowView(item));
				}

				// In steps mode distinctness also compares drill-downs, so rows with equal
				// properties but different drill-downs each remain.
				return enumeration.Select(item => new RowView(item)).Distinct();
			}
		}

		/// <summary>
		/// Reads values lazily from the row through the index list, so two slices over different
		/// rows are equal when their selected values are equal.
		/// </summary>
		public readonly struct PropertiesSlice : IReadOnlyList<object>, IEquatable<PropertiesSlice>
		{
			internal PropertiesSlice(ProcessFilterRow row, IReadOnlyList<int> indexes)
			{
				if (row == null)
					throw new ArgumentNullException(nameof(row));
				
				if (indexes == null)
					throw new ArgumentNullException(nameof(indexes));

				Row = row;
				Indexes = indexes;
			}


			internal ProcessFilterRow Row { get; }

			private IReadOnlyList<int> Indexes { get; }


			private object GetValue(int index)
			{
				return Row.Properties[Indexes[index]];
			}


			public override bool Equals(object obj) => obj is PropertiesSlice objSlice && Equals(objSlice);

			public override int GetHashCode()
			{
				// One value hashes like the value itself; longer slices start from Count and mix
				// in each value's hash with its position c, so order affects the result.
				switch (Count)
				{
					case 0:
						return 0;

					case 1:
						var value = GetValue(0);
						return EqualityComparer<object>.Default.GetHashCode(value);

					default:
					{
						unchecked
						{
							int hashCode = Count;

							for (int c = 0; c < Indexes.Count; ++c)
							{
								var d = GetValue(c);
								int e = EqualityComparer<object>.Default.GetHashCode(d);
								hashCode ^= Comparers.RotateRight(e, c);
							}

							return hashCode;
						}
					}
				}
			}

			public bool Equals(PropertiesSlice other)
			{
				// A default slice has null Indexes and equals only another default slice.
				if (Indexes == null)
					return other.Indexes == null;

				if (other.Indexes == null || Indexes.Count != other.Indexes.Count)
					return false;

				for (int c = 0; c < Indexes.Count; ++c)
				{
					var a = GetValue(c);
					var b = other.GetValue(c);

					// Default object equality compares boxed values by their own Equals, so a
					// boxed 3 from one row matches a boxed 3 from another.
					if (!EqualityComparer<object>.Default.Equals(a, b))
						return false;
				}

				return true;
			}


			public int Count => Indexes?.Count ?? 0;

			public object this[int index]
			{
				get
				{
					// A default slice has no row, so any index is out of range.
					if (Row == null)
						throw new ArgumentOutOfRangeException(nameof(index), index, String.Empty);

					return GetValue(index);
				}
			}

			public IEnumerator<object> GetEnumerator()
			{
				for (int index = 0; index < Count; ++index)
					yield return GetValue(index);
			}

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();


			public static bool operator ==(PropertiesSlice left, PropertiesSlice right) => left.Equals(right);

			public static bool operator !=(PropertiesSlice left, PropertiesSlice right) => !(left == right);
		}

		public readonly struct RowView : IEquatable<RowView>
		{
			internal RowView(PropertiesSlice properties)
			{
				Properties = properties;
			}


			public PropertiesSlice Properties { get; }

			/// <summary>
			/// A default RowView has no row and reports an empty drill-down list instead of null.
			/// </summary>
			public IReadOnlyList<object> DrillDowns => (IReadOnlyList<object>)Properties.Row?.DrillDowns ?? Sequence.EmptyReadOnlyList<object>();

			private static IEqualityComparer<IReadOnlyCollection<object>> DrillDownsComparer { get; } = Comparers.CollectionReadOnly<object>();


			public override bool Equals(object obj) => obj is RowView objRowView && Equals(objRowView);

			public override int GetHashCode()
			{
				return Properties.GetHashCode() ^ DrillDownsComparer.GetHashCode(DrillDowns);
			}

			public bool Equals(RowView other)
			{
				// Both the selected property values and the row's drill-down lists must match.
				return Properties == other.Properties
					&& DrillDownsComparer.Equals(DrillDowns, other.DrillDowns);
			}

			public static bool operator ==(RowView left, RowView right) => left.Equals(right);

			public static bool operator !=(RowView left, RowView right) => !(left == right);
		}


		[Serializable]
		[CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
		private sealed class VersionedItemCollection<T> : ItemCollection<T>
		{
			/// <summary>
			/// Used by the serializer; such an instance has no owner until SetOwner attaches one.
			/// </summary>
			private VersionedItemCollection()
			{
			}

			public VersionedItemCollection(ProcessFilterValues owner)
			{
				Owner = owner;
			}


			private ProcessFilterValues Owner { get; set; }


			public void SetOwner(ProcessFilterValues owner)
			{
				if (owner == null)
					throw new ArgumentNullException(nameof(owner));

				if (Owner != null)
					throw new InvalidOperationException("Owner != null");

				Owner = owner;
			}

			/// <summary>
			/// Without an owner, changes leave no trace, as while the serializer fills the
			/// collection.
			/// </summary>
			private void IncrementVersion()
			{
				if (Owner != null)
					Owner.Version++;
			}

			/// <summary>
			/// Each mutating override bumps the owner's version after the base change succeeds, so
			/// a failed change leaves the version as it was.
			/// </summary>
			protected override void InsertItem(int index, T item)
			{
				base.InsertItem(index, item);
				IncrementVersion();
			}

			protected override void SetItem(int index, T item)
			{
				base.SetItem(index, item);
				IncrementVersion();
			}

			protected override void RemoveItem(int index)
			{
				base.RemoveItem(index);
				IncrementVersion();
			}

			protected override void ClearItems()
			{
				base.ClearItems();
				IncrementVersion();
			}
		}
	}
}
