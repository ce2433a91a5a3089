/*
 * Estimates how much memory each object plan will need and greedily packs plans onto server nodes
 * by their free memory. The packing produces one group of plans per node key. Sizes come from
 * `GetPlanDescriptorMemory`, and `GroupByNodes` consumes them together with node parameters. The
 * `Grouping` and `GroupingCollection` helpers hold the result as key-to-group collections.
 * `ExpandNodeCalculation` is a node calculation whose tasks cannot run: it records in call order
 * every query parameter object handed to its task factories.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using Ixbedor.Insight.Node.ModelBuilder;

namespace Ixbedor.Insight.Node.Analyzer
{
	/// <summary>
	/// Работа с анализатором запросов.
	/// </summary>
	internal static partial class QueryAnalyzer
	{
		/// <summary>
		/// Weight per filter type: equality, set and prefix filters get 7, range comparisons get 5,
		/// and `IsNotNull`, suffix and `Like` get 3. A filter type not listed here has no entry, so
		/// a lookup must expect it to be missing.
		/// </summary>
		private static readonly ReadOnlyDictionary<EFilterType, int> IndexedFilterWeights = new Dictionary<EFilterType, int>
		{
			{ EFilterType.Equal, 7 },
			{ EFilterType.WhereIn, 7 },
			{ EFilterType.Includes, 7 },
			{ EFilterType.Starts, 7 },
			{ EFilterType.GreaterOrEqual, 5 },
			{ EFilterType.Greater, 5 },
			{ EFilterType.LessOrEqual, 5 },
			{ EFilterType.Less, 5 },
			{ EFilterType.IsNotNull, 3 },
			{ EFilterType.Ends, 3 },
			{ EFilterType.Like, 3 },
		}.AsReadOnly();

		/// <summary>
		/// Shared empty instance, so callers need not allocate a fresh empty sequence of filters.
		/// </summary>
		private static readonly IEnumerable<KeyValuePair<string, FilterValue>> EmptyFiltersSequence = Enumerable.Empty<KeyValuePair<string, FilterValue>>();

		/// <summary>
		/// Shared empty read-only set of dimension names.
		/// </summary>
		private static readonly ReadOnlyHashSet<string> EmptyRequiredDimensions = Sequence.EmptyReadOnlyHashSet<string>();

		/// <summary>
		/// Names of every known process property, collected once into a read-only set of dimension
		/// names.
		/// </summary>
		private static readonly ReadOnlyHashSet<string> ProcessRequiredDimensions = ProcessMetadata.KnownProperties
			.Select(item => item.Key)
			.ToHashSet()
			.AsReadOnly();

		/// <summary>
		/// Опредляет размер представления объекта.
		/// </summary>
		/// <param name="metadata">Метаданные объекта.</param>
		/// <param name="plan">План объекта.</param>
		/// <param name="descriptor">Дескриптор узла.</param>
		/// <param name="dimensionsStore">Хранилище размерностей.</param>
		/// <param name="objectStoreInfo">Информация о хранилище объекта.</param>
		/// <param name="tableName">Имя таблицы в объекте.</param>
		/// <param name="log">Обработчик сообщений.</param>
		/// <returns>Размер представления объекта.</returns>
		private static ulong GetPlanDescriptorMemory
		(
			ObjectMetadata metadata,
			ObjectPlan plan,
			ObjectPlanDescriptor descriptor,
			IReadOnlyDictionary<Tuple<SourceId, string>, DimensionStoreInfo> dimensionsStore,
			ObjectStoreInfo objectStoreInfo,
			string tableName,
			LogWriter log = null)
		{
			// All argument checks run before any work; `descriptor` is not checked here and goes
			// straight to the size calculator.
			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}
			if (plan == null)
			{
				throw new ArgumentNullException("plan");
			}
			if (dimensionsStore == null)
			{
				throw new ArgumentNullException("dimensionsStore");
			}
			if (objectStoreInfo == null)
			{
				throw new ArgumentNullException("objectStoreInfo");
			}
			// Fixed model overhead for the descriptor, added by the calculator on top of
			// per-dimension costs.
			var modelSize = NodeModelSizeCalculator.GetModelSize(descriptor);
			// Builds one `DimensionInfo` per dimension type of the descriptor, keyed by dimension
			// name. Stored statistics are looked up under the pair (plan source, dimension name).
			// When no statistics exist, the default distinct count and default string length are
			// used with a dictionary size of 0.
			var dimensions = NodeModelSizeCalculator.GetDimensionTypes(descriptor)
				.Select(item => new
				{
					item = item,
					storeKey = Tuple.Create(plan.SourceId, item.Key)
				})
				.Select(d => new
				{
					d,
					store = dimensionsStore.ContainsKey(d.storeKey) ? dimensionsStore[d.storeKey] : null
				})
				.Select(d => new
				{
					d,
					info = d.store != null
						? new ObjectPlanSizeCalculator.DimensionInfo(d.d.item.Value, d.store.DistinctValuesCount, d.store.DictionarySizeInBytes, d.store.AverageFieldLength)
						: new ObjectPlanSizeCalculator.DimensionInfo(d.d.item.Value, DefaultDistinctValuesCount, 0, DefaultStringAverageLength)
				})
				.Select(d => Pair.Create(d.d.d.item.Key, d.info))
				.ToDictionary();
			// With no time field in the metadata, or no stored range for it, the default range is
			// passed on, so its `Left` and `Right` reach the calculator as default values.
			DateTimeRange timeRange;
			if (metadata.Time == null || !objectStoreInfo.Ranges.TryGetValue(metadata.Time.Key, out timeRange))
			{
				timeRange = default(DateTimeRange);
			}

			// Для процесса необходимо раздробить план на два. Объект и шаги.
			IReadOnlyList<ObjectPlan> plans;
			// A process is sized as two kinds of plan. An empty or null `tableName` selects the
			// process instance plans, and exactly "ProcessSteps" selects the step plans. Any other
			// name throws. For objects of any other type, `tableName` is ignored and the plan is
			// sized alone.
			if (metadata.ObjectId.ObjectType == ObjectType.Process)
			{
				if (string.IsNullOrEmpty(tableName))
				{
					plans = NodeModelDescriptorBuilder.CreateProcessInstancesObjectPlans(plan);
				}
				else
				{
					if (tableName != "ProcessSteps")
					{
						var message = string.Format("Unsupported name for object {0}.", plan.ObjectId);
						throw new ArgumentOutOfRangeException("tableName", tableName, message);
					}
					plans = NodeModelDescriptorBuilder.CreateProcessStepsObjectPlans(plan);
				}
			}
			else
			{
				plans = new[] { plan };
			}
			// The total comes from the chosen plans, the dimension infos, the stored row count,
			// the model overhead and the time bounds together.
			return ObjectPlanSizeCalculator.GetHypoteticUsedMemory
			(
				plans,
				dimensions,
				objectStoreInfo.RowCount,
				modelSize,
				timeRange.Left,
				timeRange.Right
			);
		}

		/// <summary>
		/// Группирует перечисление объектов по перечислению узлов.
		/// </summary>
		/// <param name="objects">Перечисление информации об узлах.</param>
		/// <param name="nodes">Перечисление описателей узлов.</param>
		/// <param name="log">Интерфейс <see cref="LogWriter"/>, предоставляющий возможность для логгирования информационных сообщений.</param>
		/// <returns>Перечисление объектов, хранящихся на одном узле.</returns>
		/// <exception cref="ArgumentNullException"><para><paramref name="objects"/> – <see langword="null"/>.</para>
		/// <para>– или –</para>
		/// <para><paramref name="nodes"/> – <see langword="null"/>.</para></exception>
		/// <exception cref="ArgumentException">Невозможно определить однозначное отображение вида «ключ-описание узла».</exception>
		private static IEnumerable<IGrouping<string, ObjectPlan>> GroupByNodes
		(
			IEnumerable<Tuple<ObjectPlan, ulong>> objects,
			IEnumerable<NodeParameters> nodes,
			LogWriter log = null)
		{
			if (objects == null)
			{
				throw new ArgumentNullException("objects");
			}
			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			// Objects are sorted by required memory, largest first, so the first object of the
			// list is always the largest and the last is the smallest; the pruning step below
			// depends on this order.
			var objectsList = objects
				.OrderByDescending(item => item.Item2)
				.Select(item => new { ObjectPlan = item.Item1, RequiredMemory = item.Item2 })
				.ToLinkedList();

			// Сохранение для лога
			var objectsSizes = log.IsVerboseEnabled()
				? objectsList.ToDictionary(item => item.ObjectPlan.Key, item => item.RequiredMemory)
				: null;
			// Verbose logging lists each plan's key, object id, dimension names (a null name
			// prints as "<null>") and estimated size in base-1000 units.
			if (log.IsVerboseEnabled())
			{
				var builder = new StringBuilder();
				builder.Append("Estimated sizes:");
				foreach (var plan in objectsList)
				{
					builder.AppendLine().AppendFormat
					(
						FileSizeFormatProvider.Base1000,
						"  \"{0}\" ({1}) : {2} = {3:fs}",
						plan.ObjectPlan.Key,
						plan.ObjectPlan.ObjectId,
						string.Join(", ", plan.ObjectPlan.Dimensions.Select(item => (item.Key ?? "<null>"))),
						plan.RequiredMemory
					);
				}
				log.Print(builder.ToString());
			}

			// With nothing to place, an empty sequence is returned before the nodes are read, so
			// duplicate node keys are not detected in this case.
			if (!objectsList.Any())
			{
				log.Print("There are no objects to group.");
				return Enumerable.Empty<IGrouping<string, ObjectPlan>>();
			}

			// Duplicate `ServerKey` values make `ToDictionary` throw `ArgumentException`, as the
			// method documentation states.
			var nodesDictionary = nodes.ToDictionary(item => item.ServerKey);
			// Nodes with no free memory are dropped; among equal free memory, the node with more
			// processors comes first.
			var availableMemory = nodesDictionary.Values
				.Select(item => new { Description = item, Memory = item.ServerParameters.AvailableMemory })
				.Where(item => item.Memory > 0)
				.OrderByDescending(item => item.Memory)
				.ThenByDescending(item => item.Description.ServerParameters.ProcessorCount)
				.Select(item => new { ServerKey = item.Description.ServerKey, AvailableMemory = item.Memory })
				.ToLinkedList();

			// Сохранение для лога
			var nodeSizes = log.IsVerboseEnabled()
				? nodesDictionary.Values.ToDictionary(item => item.ServerKey, item => item.ServerParameters.AvailableMemory)
				: null;

			// Greedy packing in passes. Each pass visits the nodes in order, and each node takes
			// at most one object: the largest whose size is strictly below the node's remaining
			// memory. Example: objects 8, 5, 3 and nodes A=10, B=6. Node A takes 8 and keeps 2,
			// which is below the smallest object (3), so A is dropped. Node B skips 8, takes 5 and
			// keeps 1, so B is dropped. No nodes remain, and object 3 stays unplaced and is absent
			// from the result.
			var groups = new GroupingCollection<string, ObjectPlan>();
			while (objectsList.Any() && availableMemory.Any())
			{
				var objectsCount = objectsList.Count;
				var availableNode = availableMemory.First;
				while (availableNode != null && objectsList.Any())
				{
					var objectNode = objectsList.First;
					for (; objectNode != null; objectNode = objectNode.Next)
					{
						// A size equal to the remaining memory does not fit, because the
						// comparison is `>=`.
						if (objectNode.Value.RequiredMemory >= availableNode.Value.AvailableMemory)
						{
							continue;
						}
						groups.AddItem(availableNode.Value.ServerKey, objectNode.Value.ObjectPlan);
						// The anonymous type is immutable, so the node's remaining memory is
						// updated by replacing the whole value.
						availableNode.Value = new { ServerKey = availableNode.Value.ServerKey, AvailableMemory = availableNode.Value.AvailableMemory - objectNode.Value.RequiredMemory };
						objectNode.List.Remove(objectNode);
						break;
					}

					// The next node is read before the current one may be removed, because removal
					// detaches it from the list.
					var nextAvailableNode = availableNode.Next;

					// Удаляем узлы, не способные обработать наименьший объект
					var min = objectsList.Last;
					// The smallest remaining object is the last one in the list; a node that
					// cannot hold it can never receive anything, so it leaves the rotation.
					if (min != null && min.Value.RequiredMemory > availableNode.Value.AvailableMemory)
					{
						availableNode.List.Remove(availableNode);
					}

					availableNode = nextAvailableNode;
				}
				// A pass that placed no object ends the loop; without this check, nodes whose
				// memory equals the smallest object's size would be revisited forever.
				if (objectsList.Count == objectsCount)
				{
					break;
				}
			}
			if (log.IsVerboseEnabled())
			{
				// Prints a tree: the root "Groups:", then each node key with its initial free
				// memory, then each plan key with its estimated size. Children come from the
				// grouping collection and from each group.
				var description = IxbeDor.Insight.DataProcessing.Node.BuildString<object>
				(
					groups,
					item =>
					{
						var collection = item as GroupingCollection<string, ObjectPlan>;
						if (collection != null)
						{
							return collection.Cast<object>();
						}
						var group = item as Grouping<string, ObjectPlan>;
						if (group != null)
						{
							return group.Cast<object>();
						}
						return Enumerable.Empty<object>();
					},
					item =>
					{
						var group = item as Grouping<string, ObjectPlan>;
						if (group != null)
						{
							return string.Format(FileSizeFormatProvider.Base1000, "\"{0}\" : {1:fs}", group.Key, nodeSizes[group.Key]);
						}
						var plan = item as ObjectPlan;
						if (plan != null)
						{
							return string.Format(FileSizeFormatProvider.Base1000, "\"{0}\" : {1:fs}", plan.Key, objectsSizes[plan.Key]);
						}
						return "Groups:";
					}
				);
				log.Print(description);
			}
			return groups;
		}

		/// <summary>
		/// Стандартная реализация <see cref="IGrouping{TKey,TElement}"/>.
		/// </summary>
		/// <typeparam name="TKey">Тип ключа.</typeparam>
		/// <typeparam name="TItem">Тип элемента.</typeparam>
		private sealed class Grouping<TKey, TItem> : Collection<TItem>, IGrouping<TKey, TItem>
		{
			/// <summary>
			/// Инициализация нового экземпляра класса <see cref="Grouping{TKey,TItem}"/>.
			/// </summary>
			/// <param name="key">Ключ.</param>
			public Grouping(TKey key)
			{
				Key = key;
			}

			/// <summary>
			/// Инициализация нового экземпляра класса <see cref="Grouping{TKey,TItem}"/>, содержащего указанные элементы.
			/// </summary>
			/// <param name="key">Ключ.</param>
			/// <param name="items">Список элементов.</param>
			/// <exception cref="ArgumentNullException"><paramref name="items"/> равно <see langword="null"/>.</exception>
			public Grouping(TKey key, IList<TItem> items)
				: base(items)
			{
				Key = key;
			}

			/// <summary>
			/// Возвращает ключ.
			/// </summary>
			public TKey Key { get; private set; }
		}

		/// <summary>
		/// Keyed collection of groups, one group per key. Groups appear in the order in which their
		/// keys were first added.
		/// </summary>
		private sealed class GroupingCollection<TKey, TItem> : KeyedItemCollection<TKey, Grouping<TKey, TItem>>
		{
			/// <summary>
			/// Creates an empty group the first time a key is seen, then appends the item, so
			/// repeated keys accumulate into one group.
			/// </summary>
			public void AddItem(TKey key, TItem item)
			{
				Grouping<TKey, TItem> group;
				if (!TryGetItem(key, out group))
				{
					group = new Grouping<TKey, TItem>(key);
					Add(group);
				}
				group.Add(item);
			}

			protected override TKey GetKeyForItem(Grouping<TKey, TItem> item)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}
				return item.Key;
			}
		}

		/// <summary>
		/// Node calculation that only gathers parameters: the task factories record each parameter
		/// object they receive, and the tasks they return cannot be calculated. The base is
		/// constructed with null.
		/// </summary>
		private sealed class ExpandNodeCalculation : NodeCalculation
		{
			public ExpandNodeCalculation(IProjectResolver projectResolver)
				: base(null)
			{
				if (projectResolver == null)
				{
					throw new ArgumentNullException("projectResolver");
				}
				ProjectResolver = projectResolver;
				var parameters = new List<IQueryParameters>();
				// `Parameters` is a read-only view of the same list, so it reflects every later
				// addition made through `ParametersCore`.
				ParametersCore = parameters;
				Parameters = parameters.AsReadOnly();
			}

			private IProjectResolver ProjectResolver { get; set; }

			private IList<IQueryParameters> ParametersCore { get; set; }

			public IReadOnlyList<IQueryParameters> Parameters { get; private set; }

			protected override Project GetProjectCore(SourceId sourceId)
			{
				// Projects are resolved by the project id and name of the source id.
				return ProjectResolver.GetProject(sourceId.ProjectId, sourceId.ProjectName);
			}

			protected override INodeTask CreateSimpleTaskCore(ObjectQueryParameters parameters, IQueryParameters find = null)
			{
				if (parameters == null)
				{
					throw new ArgumentNullException("parameters");
				}
				// The main parameters are recorded before the optional `find` parameters, so the
				// list keeps call order.
				ParametersCore.Add(parameters);
				if (find != null)
				{
					ParametersCore.Add(find);
				}
				return new SimpleTask(parameters);
			}

			protected override INodeTask CreateProcessTaskCore(ProcessReaderParameters parameters)
			{
				if (parameters == null)
				{
					throw new ArgumentNullException("parameters");
				}
				// The parameters are recorded first; creating the actual task is left to the base
				// class.
				ParametersCore.Add(parameters);
				return base.CreateProcessTaskCore(parameters);
			}

			protected override Task<ProcessFilterValues> CalculateProcessFiltersAsyncCore(ProcessReaderParameters parameters, CancellationToken cancellationToken = default(CancellationToken))
			{
				// Process filter values are never computed by this calculation.
				throw new NotSupportedException();
			}

			/// <summary>
			/// Task that only holds its parameters: it has no children, returns itself unchanged
			/// from `UpdateChildren`, and throws on both calculation methods.
			/// </summary>
			private sealed class SimpleTask : INodeTask
			{
				public SimpleTask(ObjectQueryParameters parameters)
				{
					if (parameters == null)
					{
						throw new ArgumentNullException("parameters");
					}
					Parameters = parameters;
				}

				public ObjectQueryParameters Parameters { get; private set; }

				IReadOnlyList<INodeTask> INodeTask.Children
				{
					get { return NodeCalculation.EmptyTasks; }
				}

				INodeTask INodeTask.UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
				{
					return this;
				}

				ResultTable INodeTask.Calculate(CancellationToken cancellationToken)
				{
					throw new NotSupportedException();
				}

				Task<ResultTable> INodeTask.CalculateAsync(CancellationToken cancellationToken)
				{
					throw new NotSupportedException();
				}
			}
		}
	}
}
