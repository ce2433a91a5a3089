/*
 * Keeps the row indexes of a RowContainer. The editor maps each row's model-key values to the
 * row's position. IndexManager owns a default index built from the container's default plan, plus
 * any indexes added later. Create must run first because it registers the default index. After
 * that, UpdateIndexesData copies the default index's rows into the other indexes, and
 * RebuildDimensionIndexes rebuilds each index's per-dimension data through its delegates.
 * ResultGrouping exposes a key with its collection as a read-only grouping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Ixbedor.Insight.Node.Model;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
	internal sealed partial class RowContainer<TModel>
	{
		private partial class IndexedContainerEditor
		{
			/// <summary>
			/// Position of one row: SetIndex is the row set's position in RowSets and Index is the
			/// row's position within that set's Rows.
			/// </summary>
			private class RowIndex
			{
				public RowIndex(int setIndex, int index)
				{
					SetIndex = setIndex;
					Index = index;
				}

				public int SetIndex { get; }

				public int Index { get; }
			}
			/// <summary>
			/// Holds a row's key values in the order of ModelKeys. The shared collection comparer
			/// supplies both the hash and the equality, so the two stay consistent when a ModelKey
			/// is used as a dictionary key.
			/// </summary>
			private class ModelKey : IEquatable<ModelKey>
			{
				private EqualityComparer<IReadOnlyCollection<object>> Comparer { get; } = Comparers.CollectionReadOnly<object>();

				public ModelKey(IEnumerable<object> values)
				{
					if (values == null)
					{
						throw new ArgumentNullException(nameof(values));
					}
					Values = values.AsReadOnlyCollection();
				}

				private IReadOnlyCollection<object> Values { get; }

				public override int GetHashCode()
				{
					return Comparer.GetHashCode(Values);
				}

				public override bool Equals(object obj)
				{
					var key = obj as ModelKey;
					return Equals(key);
				}

				public bool Equals(ModelKey other)
				{
					return other != null && Comparer.Equals(Values, other.Values);
				}
			}

			/// <summary>
			/// Walks every row set and every row in it, paired with their positions, and maps each
			/// row's ModelKey to a RowIndex. For example, the second row of the first set maps to
			/// RowIndex(0, 1). The catch treats an ArgumentException as a duplicate key. In that
			/// case ModelKeysIndexes keeps its previous value and the non-empty DisableReason lists
			/// the key names. An empty DisableReason marks a successful build.
			/// </summary>
			public void RebuildModelKeyIndex(LogWriter log)
			{
				try
				{
					ModelKeysIndexes = RowSets
						.Indexed()
						.SelectMany(rowSet => rowSet.Key.Rows.Indexed(), (rowSet, row) => new { rowSet, row })
						.Select(b => new { b, key = GetModelKey(b.row.Key) })
						.Select(b => Pair.Create(b.key, new RowIndex(b.b.rowSet.Value, b.b.row.Value)))
						.ToDictionary();
					DisableReason = String.Empty;
				}
				catch (ArgumentException)
				{
					var keysString = String.Join(", ", ModelKeys.Select(key => String.Format("[{0}]", key)));
					DisableReason = String.Format("Editor index was not calculated. Key ({0}) is not unique.", keysString);
					log.Print(DisableReason);
				}
			}

			/// <summary>
			/// For each ModelKeys entry, the value is taken from the edit row's Keys first and then
			/// from its Values. A null stays null, and anything else is converted with
			/// Convert.ChangeType to the entry's Value. For example, an entry Id mapped to Int32
			/// with Values {Id: "5"} gives [5]. This must follow the same entry order as the TModel
			/// overload so that edited rows and model rows produce equal keys.
			/// </summary>
			private ModelKey GetModelKey(EditRow editRow)
			{
				if (editRow == null)
				{
					throw new ArgumentNullException(nameof(editRow));
				}
				return new ModelKey(ModelKeys.Select(item => new { item, value = editRow.Keys.GetValueOrDefault(item.Key) ?? editRow.Values.GetValueOrDefault(item.Key) }).Select(b => b.value == null ? null : Convert.ChangeType(b.value, b.item.Value)));
			}

			/// <summary>
			/// Reads each key dimension from the model row through ObjectAccessor, in ModelKeys
			/// order.
			/// </summary>
			private ModelKey GetModelKey(TModel modelRow)
			{
				if (modelRow == null)
				{
					throw new ArgumentNullException(nameof(modelRow));
				}
				return new ModelKey(ModelKeys.Select(item => ObjectAccessor.GetDimension(modelRow, item.Key)));
			}
		}

		private class UpdateItem
		{
			public int? RowSetIndex { get; set; }
			public int? Index { get; set; }
			public EditRowAction Action { get; set; }
			public TModel Row { get; set; }
		}

		/// <summary>
		/// Wraps the given collection by reference, so it reflects later changes made to that
		/// collection. Reads are delegated to it, while Add, Clear and Remove throw
		/// NotSupportedException, matching IsReadOnly.
		/// </summary>
		private sealed class ResultGrouping : IGrouping<TModel, TModel>, ICollection<TModel>
		{
			private readonly ICollection<TModel> Elements;

			public ResultGrouping(TModel key, ICollection<TModel> elements)
			{
				if (key == null)
				{
					throw new ArgumentNullException(nameof(key));
				}
				if (elements == null)
				{
					throw new ArgumentNullException(nameof(elements));
				}

				Key = key;
				Elements = elements;
			}

			public TModel Key { get; private set; }

			public IEnumerator<TModel> GetEnumerator() { return Elements.GetEnumerator(); }
			IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

			void ICollection<TModel>.Add(TModel item)
			{
				throw new NotSupportedException();
			}
			void ICollection<TModel>.Clear()
			{
				throw new NotSupportedException();
			}
			public bool Contains(TModel item) { return Elements.Contains(item); }
			public void CopyTo(TModel[] array, int arrayIndex) { Elements.CopyTo(array, arrayIndex); }
			public Int32 Count { get { return Elements.Count; } }
			public bool IsReadOnly { get { return true; } }
			bool ICollection<TModel>.Remove(TModel item)
			{
				throw new NotSupportedException();
			}
		}

		private sealed class IndexManager
		{
			/// <summary>
			/// The constructor is private, so Create is the only entry point and DefaultIndex is
			/// always set.
			/// </summary>
			private IndexManager(RowContainer<TModel> container)
			{
				if (container == null)
				{
					throw new ArgumentNullException("container");
				}

				Container = container;
				Indexes = new List<RowContainerIndex>();
				// Only dimensions with a nonzero capacity are stored. The lookup methods fall back
				// to 1000 for all the others.
				TimeDimensionIndexDictionaryCapacities = container.DefaultPlan.Dimensions
					.Where(dimension => dimension.TimeIndexDictionaryCapacity != 0)
					.Select(dimension => Pair.Create(dimension.Key, (int)dimension.TimeIndexDictionaryCapacity))
					.ToDictionary();
				ValueDimensionIndexDictionaryCapacities = container.DefaultPlan.Dimensions
					.Where(dimension => dimension.ValueIndexDictionaryCapacity != 0)
					.Select(dimension => Pair.Create(dimension.Key, (int)dimension.ValueIndexDictionaryCapacity))
					.ToDictionary();
			}

			public RowContainer<TModel> Container { get; private set; }

			private IList<RowContainerIndex> Indexes { get; set; }

			public RowContainerIndex DefaultIndex { get; private set; }

			private IDictionary<string, int> TimeDimensionIndexDictionaryCapacities { get; set; }

			private IDictionary<string, int> ValueDimensionIndexDictionaryCapacities { get; set; }

			public static IndexManager Create(RowContainer<TModel> container)
			{
				var manager = new IndexManager(container);
				manager.AddDefaultIndex(container.DefaultPlan);
				return manager;
			}

			/// <summary>
			/// The time-dictionary capacity comes from the per-dimension table for
			/// rowTimeDimensionKey, or 1000 when that key is absent.
			/// </summary>
			public void AddIndex(string planKey, string rowTimeDimensionKey, Frequency frequency, IEnumerable<string> dimensions)
			{
				var timeDimentionIndexCapacity = GetTimeDimensionIndexDictionaryCapacity(rowTimeDimensionKey);
				var index = new RowContainerIndex(this, planKey, rowTimeDimensionKey, frequency, dimensions, timeDimentionIndexCapacity);
				Indexes.Add(index);
			}

			/// <summary>
			/// The default index is the source of rows. Its row sets are flattened and loaded into
			/// every non-default index, so the default index must be filled first.
			/// </summary>
			public void UpdateIndexesData(System.Threading.CancellationToken cancellationToken)
			{
				foreach (var index in Indexes.Where(index => !index.IsDefault))
				{
					index.LoadRows(DefaultIndex.IndexedContainer.RowSets.SelectMany(rowSet => rowSet.Rows), cancellationToken);
				}
			}

			/// <summary>
			/// Cancellation returns silently between indexes, which leaves later indexes unrebuilt.
			/// A failure is logged and rethrown.
			/// </summary>
			public void RebuildDimensionIndexes(System.Threading.CancellationToken cancellationToken)
			{
				try
				{
					foreach (var rowContainerIndex in Indexes)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							return;
						}

						rowContainerIndex.RebuildDimensionIndex(cancellationToken);
					}
				}
				catch (Exception ex)
				{
					Container.Log.PrintException(ex, "Error on rebuilding index");
					throw;
				}
			}

			private void AddDefaultIndex(ObjectPlan plan)
			{
				if (plan == null)
				{
					throw new ArgumentNullException(nameof(plan));
				}

				// Uses the first IndexingDepth dimensions of the plan. For example, depth 2 over
				// A, B, C indexes A and B.
				var dimensions = plan.Dimensions.Take(plan.IndexingDepth).Select(item => item.Key);
				// The key is null when the metadata has no row-time dimension, and the capacity
				// lookup then yields 1000.
				var rowTimeDimensionId = Container.Metadata.RowTime != null ? Container.Metadata.RowTime.Metadata.Key : null;
				// A positive plan-level capacity overrides the per-dimension lookup.
				var timeDimentionIndexCapacity = plan.IndexDictionaryCapacity > 0 ? (int)plan.IndexDictionaryCapacity : GetTimeDimensionIndexDictionaryCapacity(rowTimeDimensionId);
				var index = new RowContainerIndex(this, plan.Key, rowTimeDimensionId, plan.Frequency, dimensions, timeDimentionIndexCapacity, true);
				Indexes.Add(index);
				DefaultIndex = index;
			}

			internal IndexedContainer GetMatchedIndexedContainer(string planKey)
			{
				if (String.IsNullOrEmpty(planKey))
				{
					throw new ArgumentException("String.IsNullOrEmpty(planKey)", nameof(planKey));
				}
				// The default index is added first, so it wins when a later index shares its plan
				// key.
				var index = Indexes.FirstOrDefault(item => item.PlanKey == planKey);
				if (index == null)
				{
					return null;
				}

				return index.IndexedContainer;
			}

			internal IndexedContainer GetMatchedIndexedContainer(string planKey, string rowTimeDimensionId)
			{
				if (String.IsNullOrEmpty(planKey))
				{
					throw new ArgumentException("String.IsNullOrEmpty(planKey)", nameof(planKey));
				}

				// Both keys must match. A null rowTimeDimensionId matches only indexes whose time
				// key is null.
				var index = Indexes.FirstOrDefault(item => item.PlanKey == planKey && item.RowTimeDimensionKey == rowTimeDimensionId);
				if (index == null)
				{
					return null;
				}

				return index.IndexedContainer;
			}

			internal int GetTimeDimensionIndexDictionaryCapacity(string dimensionId)
			{
				// A null or empty id returns the fallback without touching the dictionary.
				if (String.IsNullOrEmpty(dimensionId))
				{
					return 1000;
				}

				return TimeDimensionIndexDictionaryCapacities.GetValueOrDefault(dimensionId, 1000);
			}

			internal int GetValueDimensionIndexDictionaryCapacity(string dimensionId)
			{
				if (String.IsNullOrEmpty(dimensionId))
				{
					return 1000;
				}

				return ValueDimensionIndexDictionaryCapacities.GetValueOrDefault(dimensionId, 1000);
			}
		}

		private sealed partial class RowContainerIndex
		{
			public RowContainerIndex(IndexManager manager, string planKey, string rowTimeDimensionKey, Frequency frequency, IEnumerable<string> dimensions, int timeDimensionIndexDictionaryCapacity, bool isDefault = false)
			{
				if (manager == null)
				{
					throw new ArgumentNullException(nameof(manager));
				}
				// The manager is assigned first because the lines below read
				// IndexManager.Container.
				this.IndexManager = manager;
				TimeDimensionIndexDictionaryCapacity = timeDimensionIndexDictionaryCapacity;
				IndexCollectionCapacity = this.IndexManager.Container.DataCollectionCapacity;
				IsDefault = isDefault;
				PlanKey = planKey;
				RowSets = new List<RowSet>();
				IndexInterval = DateTimeExtensions.ToTimeInterval(frequency);
				IndexedContainer = new IndexedContainer(RowSets, new Dictionary<string, IndexInfo<int>[]>(), new Dictionary<string, object>(), this.IndexManager.Container.ObjectAccessor, rowTimeDimensionKey, IndexInterval);
				RowTimeDimensionKey = rowTimeDimensionKey;
				Frequency = frequency;
				Log = manager.Container.Log;
				// IndexedDimensions must be set before the comparer is built from it on the
				// following lines.
				IndexedDimensions = dimensions.ToList();
				RebuildIndexDelegates = GenerateRebuildIndexDelegates();
				ModelComparer = CreateComparerBuilder().ToComparer();
			}

			public IndexManager IndexManager { get; set; }
			public string PlanKey { get; private set; }
			public string RowTimeDimensionKey { get; private set; }
			public Frequency Frequency { get; private set; }
			public IReadOnlyList<string> IndexedDimensions { get; private set; }
			/// <summary>
			/// Null until RebuildDimensionIndex runs, and replaced with a new dictionary on each
			/// rebuild.
			/// </summary>
			public IDictionary<string, int> IndexedDimensionsValuesCount { get; private set; }
			public IndexedContainer IndexedContainer { get; private set; }
			public bool IsDefault { get; private set; }

			private IList<RowSet> RowSets { get; }
			private IxbeDor.Insight.Common.TypeUtils.ETimeInterval IndexInterval { get; }
			private IList<Tuple<Action<RowContainerIndex, string>, string>> RebuildIndexDelegates { get; set; }

			public Comparer<TModel> ModelComparer { get; set; }
			private int TimeDimensionIndexDictionaryCapacity { get; set; }
			private int IndexCollectionCapacity { get; set; }
			private LogWriter Log { get; set; }

			/// <summary>
			/// Builds an ordered comparer over the indexed dimensions, in IndexedDimensions order.
			/// For each dimension it reads the model property's type, picks an equality comparer
			/// and an ordering comparer (falling back to RowContainer.CustomComparers by type), and
			/// adds a lambda that reads that property. A missing comparer is passed as null rather
			/// than as a constant.
			/// </summary>
			private ComparerBuilder<TModel> CreateComparerBuilder()
			{
				var model = System.Linq.Expressions.Expression.Parameter(typeof(TModel));
				return IndexedDimensions.Select(key => new { key, dimension = IndexManager.Container.Metadata.Dimensions[key] }).Select(b => new { b.key, b.dimension, type = b.dimension.PropertyInfo.PropertyType })
					.Select(b => new { b.key, b.dimension, b.type, isString = b.dimension.Metadata.Type.IsStringOrText() }).Select(b => new { b.key, b.dimension, b.type, b.isString, equality = ValueComparers.GetEqualityComparer(b.type, b.isString) })
					.Select(b => new { b.key, b.dimension, b.type, b.isString, b.equality, comparison = ValueComparers.GetComparer(b.type, b.isString) ?? RowContainer.CustomComparers.GetValueOrDefault(b.type) })
					.Select(b => new { b.key, b.dimension, b.type, b.isString, b.equality, b.comparison, expression = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.Property(model, b.dimension.PropertyInfo), model) })
					.Aggregate(new ComparerBuilder<TModel>(), (builder, item) => builder.Add(item.expression, item.equality == null ? null : System.Linq.Expressions.Expression.Constant(item.equality), item.comparison == null ? null : System.Linq.Expressions.Expression.Constant(item.comparison)));
			}

			/// <summary>
			/// Each delegate receives this index and its dimension name. Cancellation returns early
			/// and leaves the counts partly filled. A failure is logged with the plan and
			/// dimension, then rethrown, so RebuildDimensionIndexes logs it a second time.
			/// </summary>
			public void RebuildDimensionIndex(System.Threading.CancellationToken cancellationToken)
			{
				IndexedDimensionsValuesCount = new Dictionary<string, int>(IndexedDimensions.Count);
				foreach (var rebuildIndexDelegate in RebuildIndexDelegates)
				{
					if (cancellationToken.IsCancellationRequested)
					{
						return;
					}
					try
					{
						rebuildIndexDelegate.Item1(this, rebuildIndexDelegate.Item2);
					}
					catch (Exception ex)
					{
						Log.PrintException(ex, "Error on rebuilding index: plan {0}, dimension {1}", PlanKey, rebuildIndexDelegate.Item2);
						throw;
					}
				}
			}
		}
	}
}
