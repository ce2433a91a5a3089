/*
 * Keeps process instances and their steps in two row containers, links each instance to its steps,
 * and hands both containers to result builders for charts, grids, filters and metric tables. Full
 * loads read steps first, then instances, and only then join them by instance id. Updates delete a
 * range from both containers and reload steps for the range. They then reload instances over a
 * range widened by those steps' creation dates, and relink the instances that were read. One
 * accessor built over both containers supplies ids and dates; each query gets a translated copy of
 * it when any translations exist.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Ixbedor.Insight.Node.ModelBuilder;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services.Processes
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Can't be breaked.")]
	internal sealed class ProcessObjectContainer<TInstanceModel, TStepModel> : ObjectContainer<TInstanceModel>, IProcessObjectContainer, IMetricsMartObjectContainer
		where TInstanceModel : class
	{
		/// <summary>
		/// The base container gets the instance plans and the step plans come from the same plan.
		/// The accessor has to be built after StepRows because it wraps both containers.
		/// </summary>
		public ProcessObjectContainer(ObjectPlan plan, LogWriter log = null)
			: base(plan, objectPlan => NodeModelDescriptorBuilder.CreateProcessInstancesObjectPlans(objectPlan), log)
		{
			var stepPlans = NodeModelDescriptorBuilder.CreateProcessStepsObjectPlans(plan);
			StepRows = new RowContainer<TStepModel>(stepPlans, log);
			DataAccessor = new ProcessAccessor<TInstanceModel, TStepModel>(Rows, StepRows);
		}

		private RowContainer<TStepModel> StepRows { get; set; }
		private ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; set; }

		#region Data loading

		/// <summary>
		/// Each input is turned into a collection once, and that same collection is both loaded and
		/// linked. No cancellation token is passed.
		/// </summary>
		public void Load(IEnumerable<TInstanceModel> instances, IEnumerable<TStepModel> steps)
		{
			var actualSteps = steps.AsCollection();
			StepRows.Load(actualSteps, default(CancellationToken));

			var actualInstances = instances.AsCollection();
			Rows.Load(actualInstances, default(CancellationToken));

			UpdateInstanceStepLinks(actualInstances, actualSteps);
		}

		/// <summary>
		/// ReadRows is lazy, so the collectors fill only while each Load enumerates its rows; their
		/// items are linked only after both loads.
		/// </summary>
		protected override void Load(CancellationToken cancellationToken = default(CancellationToken))
		{
			var actualStepCollector = new ItemCollector<TStepModel>();
			var actualSteps = ReadRows(StepRows, StepRows.DefaultPlan.DateRange, actualStepCollector, cancellationToken);
			StepRows.Load(actualSteps, cancellationToken);

			var actualInstanceCollector = new ItemCollector<TInstanceModel>();
			var actualInstances = ReadRows(Rows, Rows.DefaultPlan.DateRange, actualInstanceCollector, cancellationToken);
			Rows.Load(actualInstances, cancellationToken);

			UpdateInstanceStepLinks(actualInstanceCollector.GetItems(), actualStepCollector.GetItems());
		}

		protected override void Update(ObjectUpdate update, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (update == null)
				throw new ArgumentNullException("update");

			// Steps and instances are deleted over the same range before any reload.
			if (update.DeleteRange != null)
			{
				StepRows.Delete(update.DeleteRange.Value, cancellationToken);
				Rows.Delete(update.DeleteRange.Value, cancellationToken);
			}

			if (update.LoadRange != null)
			{
				var updateRange = update.LoadRange.Value;

				// Both getters are GetStepCreated, so the collector spans the earliest to the
				// latest step creation date.
				var stepCreationRange = new DateRangeCollector<TStepModel>(DataAccessor.GetStepCreated, DataAccessor.GetStepCreated);
				var actualSteps = ReadRows(StepRows, updateRange, stepCreationRange, cancellationToken);
				StepRows.Update(updateRange, actualSteps, cancellationToken);

				// Поиск потенциально измнённых Instances
				var readRange = stepCreationRange.GetRange().Union(updateRange);

				// Instances are read over the update range combined with the step creation span,
				// so an instance whose steps changed is reloaded even when it lies outside the
				// update range.
				var instanceCreationRange = new DateRangeCollector<TInstanceModel>(DataAccessor.GetInstanceCreated,
					DataAccessor.GetInstanceChanged);
				var instanceCollector = new ItemCollector<TInstanceModel>();
				// A single pass feeds both the item list and the created-to-changed date span.
				var actualInstances = ReadRows(Rows, readRange, new ICollector<TInstanceModel>[] { instanceCollector, instanceCreationRange }, cancellationToken);

				Rows.Update(readRange, actualInstances, cancellationToken);

				var changedInstances = instanceCollector.GetItems();
				var changedRange = instanceCreationRange.GetRange();
				// Steps are selected from the already updated StepRows over the span from the
				// earliest instance creation to the latest change.
				if (changedInstances.Any() && !changedRange.IsEmpty)
				{
					var actualChangedSteps = StepRows.Select(changedRange, RowContainerFilters<TStepModel>.Empty, log: Log, cancellationToken: cancellationToken);

					UpdateInstanceStepLinks(changedInstances, actualChangedSteps);
				}
			}
		}

		/// <summary>
		/// GroupJoin yields every instance once, with an empty step sequence when no step matches
		/// its id. Steps without a matching instance are dropped.
		/// </summary>
		private void UpdateInstanceStepLinks(IEnumerable<TInstanceModel> instances, IEnumerable<TStepModel> steps)
		{
			using (Log.StartStopwatch("Update instance-step link."))
			{
				foreach (var group in instances.GroupJoin(steps,
					instance => DataAccessor.GetInstanceId(instance),
					step => DataAccessor.GetStepInstanceId(step),
					(instance, instanceSteps) => new { Instance = instance, Steps = instanceSteps }))
				{
					DataAccessor.UpdateStepList(group.Instance, group.Steps);
				}
			}
		}
		#endregion

		#region Model reading and resulting

		/// <summary>
		/// Wraps a single collector for the list overload.
		/// </summary>
		private IEnumerable<T> ReadRows<T>(RowContainer<T> container, DateTimeRange range, ICollector<T> colector, CancellationToken cancellationToken = default(CancellationToken))
		{
			return ReadRows(container, range, new[] { colector }, cancellationToken);
		}

		/// <summary>
		/// This is an iterator, so the null check runs when enumeration starts, not at the call.
		/// Each row reaches every collector before it is yielded, so enumerating the result twice
		/// collects it twice.
		/// </summary>
		private IEnumerable<T> ReadRows<T>(RowContainer<T> container, DateTimeRange range, IReadOnlyList<ICollector<T>> colectors, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (colectors == null)
				throw new ArgumentNullException("colectors");

			var items = base.ReadRows(container, range, cancellationToken);

			foreach (var item in items)
			{
				for (var i = 0; i < colectors.Count; i++)
					colectors[i].Collect(item);

				yield return item;
			}
		}

		/// <summary>
		/// Each Calculate method picks the accessor for the query and delegates to the shared
		/// builder.
		/// </summary>
		public TrellisSwimlaneChartData CalculateSwimlane(ModelContainers containers, ProcessReaderParameters parameters, LogWriter log = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			var actualAccessor = GetDataAccessor(containers, parameters);
			return ProcessResultBuilder<TInstanceModel, TStepModel>.CalculateSwimlane(containers, actualAccessor, parameters, log, cancellationToken);
		}

		public TrellisProcessChartData CalculateProcessChart(ModelContainers containers, ProcessReaderParameters parameters, LogWriter log = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			var actualAccessor = GetDataAccessor(containers, parameters);
			return ProcessResultBuilder<TInstanceModel, TStepModel>.CalculateProcessChart(containers, actualAccessor, parameters, log, cancellationToken);
		}

		public ComponentData CalculateProcessGrid(ModelContainers containers, ProcessReaderParameters parameters, LogWriter log = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			var actualAccessor = GetDataAccessor(containers, parameters);
			return ProcessResultBuilder<TInstanceModel, TStepModel>.CalculateProcessGrid(containers, actualAccessor, parameters, log, cancellationToken);
		}

		public ProcessFilterValues CalculateProcessFilters(ModelContainers containers, ProcessReaderParameters parameters, LogWriter log = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			var actualAccessor = GetDataAccessor(containers, parameters);
			return ProcessResultBuilder<TInstanceModel, TStepModel>.CalculateProcessFilters(containers, actualAccessor, parameters, log, cancellationToken);
		}

		public ResultTable Calculate(ModelContainers containers, ObjectQueryParameters parameters, LogWriter log = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			var actualAccessor = GetDataAccessor(containers, parameters);
			var builder = new ProcessMetricResultBuilder<TInstanceModel, TStepModel>(containers, parameters, actualAccessor, log);
			return builder.Calculate(cancellationToken);
		}

		/// <summary>
		/// When there are no translations, the shared accessor itself is returned.
		/// </summary>
		private ProcessAccessor<TInstanceModel, TStepModel> GetDataAccessor(ModelContainers containers, IQueryParameters parameters)
		{
			var translations = ProcessTranslationBuilder.GetTranslations(containers, parameters);

			return Sequence.Any(translations) ? DataAccessor.WithTranslations(translations) : DataAccessor;
		}

		private interface ICollector<in TModel>
		{
			void Collect(TModel item);
		}

		/// <summary>
		/// Gathers every row it is given. GetItems returns the live list, so it keeps growing if
		/// more rows are collected.
		/// </summary>
		private sealed class ItemCollector<T> : ICollector<T>
		{
			public ItemCollector()
			{
				Items = new ChunkedList<T>();
			}

			private ChunkedList<T> Items { get; set; }

			public void Collect(T item)
			{
				Items.Add(item);
			}

			public IList<T> GetItems()
			{
				return Items;
			}
		}

		/// <summary>
		/// Tracks the earliest left date and the latest right date over all rows it is given.
		/// </summary>
		private sealed class DateRangeCollector<T> : ICollector<T>
		{
			public DateRangeCollector(Func<T, DateTime> getLeftDate, Func<T, DateTime> getRightDate)
			{
				if (getLeftDate == null)
					throw new ArgumentNullException("getLeftDate");

				if (getRightDate == null)
					throw new ArgumentNullException("getRightDate");

				GetLeftDate = getLeftDate;
				// When both getters are the same delegate, only one is kept, so Collect calls it
				// once per row.
				GetRightDate = getRightDate == getLeftDate ? null : getRightDate;

				// The bounds start inverted so that the first row sets both of them.
				MinLeftDate = DateTime.MaxValue;
				MaxRightDate = DateTime.MinValue;
			}

			public Func<T, DateTime> GetLeftDate { get; set; }

			public Func<T, DateTime> GetRightDate { get; set; }

			private DateTime MinLeftDate { get; set; }

			private DateTime MaxRightDate { get; set; }

			public void Collect(T item)
			{
				var leftDate = GetLeftDate(item);
				if (MinLeftDate > leftDate)
					MinLeftDate = leftDate;

				var rightDate = GetRightDate != null ? GetRightDate(item) : leftDate;
				if (MaxRightDate < rightDate)
					MaxRightDate = rightDate;
			}

			/// <summary>
			/// With no rows, the minimum is still above the maximum and a zero-length range at
			/// DateTime.MinValue is returned. Otherwise the end is moved one tick past the latest
			/// date; left dates 09:30 and 10:00 with right date 10:15 give 09:30 to 10:15 plus one
			/// tick.
			/// </summary>
			public DateTimeRange GetRange()
			{
				if (MinLeftDate > MaxRightDate)
					return new DateTimeRange(DateTime.MinValue, DateTime.MinValue);

				return new DateTimeRange(MinLeftDate, MaxRightDate.AddTicks(1));
			}
		}

		#endregion
	}
}
