/*
 * Builds the result data for one process of one project: swimlane and process charts, grid rows,
 * filter values and items for dashboard metrics. Each public static entry point creates a fresh
 * builder from the model containers, the data accessor and the reader parameters. The constructor
 * resolves the project and process, the drill-down flags, the shared calculation context and the
 * swimlane path map. SelectInstances is the common core: it filters instance rows, attaches their
 * filtered steps and computes drill-down values. Its output goes either to the chart calculations,
 * together with the selectors, or through ProcessItemBuilder into sorted, paged grid items, or
 * into filter rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services.Processes
{
	/// <summary>
	/// Класс для построения данных для промеса.
	/// </summary>
	/// <typeparam name="TStepModel">Тип записей этапов.</typeparam>
	/// <typeparam name="TInstanceModel">Тип записей проецессов.</typeparam>
	sealed class ProcessResultBuilder<TInstanceModel, TStepModel>
	{
		/// <summary>
		/// One shared empty list, used as the step list of every instance when steps are not
		/// loaded, so no new list is allocated per instance.
		/// </summary>
		static readonly ReadOnlyCollection<TStepModel> EmptySteps = Sequence.EmptyReadOnlyList<TStepModel>();

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessResultBuilder{TInstanceModel,TStepModel}"/>.
		/// </summary>
		/// <param name="containers">Данные моделей для расчета.</param>
		/// <param name="dataAccessor">Параметры доступа к данным.</param>
		/// <param name="parameters">Параметры запроса процесса.</param>
		/// <param name="timeDimensionKey">Идентификатор измерения для timeLine.</param>
		/// <param name="drillDownManager">Объект, управляющий операциями с drill down.</param>
		/// <param name="log">Запись лога.</param>
		ProcessResultBuilder(ModelContainers containers, ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, ProcessReaderParameters parameters, string timeDimensionKey = null, ProcessDrillDownManager drillDownManager = null, LogWriter log = null)
		{
			// Only these three arguments are required; the time dimension key, the drill-down
			// manager and the log may be null.
			if (containers == null) throw new ArgumentNullException(nameof(containers));
			if (dataAccessor == null) throw new ArgumentNullException(nameof(dataAccessor));
			if (parameters == null) throw new ArgumentNullException(nameof(parameters));
			Containers = containers;
			DataAccessor = dataAccessor;
			Parameters = parameters;
			// When no manager is passed, one is built from the same parameters.
			// CalculateProcessFilters passes its own manager so it can read the drill-down list
			// back after the rows are built.
			DrillDownManager = drillDownManager ?? ProcessDrillDownManager.Create(parameters);
			Log = log;
			// Rows and StepRows are captured from the accessor once. Later reads go through these
			// properties, not back to the accessor.
			Rows = dataAccessor.Instances;
			StepRows = dataAccessor.Steps;
			// The project is looked up by SourceId and the process inside it by ObjectId through
			// the container indexers, so a missing id fails here, before any row is read.
			Project = Containers.Projects[parameters.SourceId];
			Process = Project.Processes[parameters.ObjectId];
			// Steps are loaded and filtered for every item kind except Instances. With Instances,
			// SelectInstances pairs each instance with EmptySteps, unless a transition drill-down
			// forces the step branch.
			GetStepsFromContainer = parameters.ItemKind != ProcessItemKind.Instances;
			// A transition drill-down makes SelectInstances emit one result per distinct step
			// transition instead of one per instance.
			HasProcessStepDrillDown = parameters.DrillDowns.Any(item => item.Key.Kind == DrillDownKind.ProcessTransition);
			// True for any process drill-down other than a transition, whichever process it
			// targets. When false, getDrillDowns in SelectInstances yields null for every
			// instance.
			HasProcessInstanceDrillDown = parameters.DrillDowns.Any(item => item.Key.IsProcess && item.Key.Kind != DrillDownKind.ProcessTransition);
			// The context is built once and shared by the filters in SelectInstances and by the
			// selectors returned from GetSelectors. Both therefore see the same interval, filters,
			// excluded steps and graph.
			Context = ProcessCalculationContext<TInstanceModel, TStepModel>.Create(parameters, Project, Process, dataAccessor, GetStepsFromContainer, timeDimensionKey);
			// Flattens the swimlane groups of this process into a map from each group path to the
			// group's id. For example, a group with paths "a" and "b" yields two entries that
			// point to the same id. Groups of other processes are skipped.
			SwimlaneGroups = parameters.SwimlaneGroups
				.Where(item => item.ProcessId == Parameters.ObjectId)
				.SelectMany(swimlaneGroup => swimlaneGroup.Paths, (swimlaneGroup, path) => Pair.Create(path, swimlaneGroup.ObjectId.Id))
				.ToDictionary()
				.AsReadOnly();
			// The joiner is created only when at least one process drill-down targets a process
			// other than ObjectId. Otherwise it stays null, and GetOtherProcessDrillDownValue must
			// not be reached.
			if (Parameters.DrillDowns.Any(drillDown => drillDown.Key.IsProcess && drillDown.Key.ProcessId != Parameters.ObjectId))
			{
				ProcessFilterContext<TInstanceModel> filterContext = RowContainerProcessFilterContext<TInstanceModel>.Create(Rows);
				OtherProcessDrillDownJoiner = ProcessDrillDownJoiner<TInstanceModel>.Create(Parameters, filterContext);
			}
		}

		/// <summary>
		/// The calculation context created in the constructor. It holds the filters and the time
		/// settings that SelectInstances and the selectors depend on.
		/// </summary>
		ProcessCalculationContext<TInstanceModel, TStepModel> Context { get; }

		#region Свойства

		/// <summary>
		/// Возвращает данные моделей для расчета.
		/// </summary>
		public ModelContainers Containers { get; }
		/// <summary>
		/// Возвращает параметры доступа к данным.
		/// </summary>
		public ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; }
		/// <summary>
		/// Возвращает параметры запроса процесса.
		/// </summary>
		public ProcessReaderParameters Parameters { get; }
		/// <summary>
		/// Возвращает объект, управляющий операциями с drill down.
		/// </summary>
		public ProcessDrillDownManager DrillDownManager { get; }
		/// <summary>
		/// Возвращает запись лога.
		/// </summary>
		public LogWriter Log { get; }
		/// <summary>
		/// Возвращает все записи всех процессов.
		/// </summary>
		public RowContainer<TInstanceModel> Rows { get; }
		/// <summary>
		/// Возвращает все записи процесса.
		/// </summary>
		public RowContainer<TStepModel> StepRows { get; private set; }
		/// <summary>
		/// Возвращает информацию о проекте.
		/// </summary>
		Project Project { get; }
		/// <summary>
		/// Возвращает информацию о процессе.
		/// </summary>
		public Process Process { get; set; }
		/// <summary>
		/// Возвращает признак необходимости получения этапов из контейнера.
		/// </summary>
		bool GetStepsFromContainer { get; }
		/// <summary>
		/// Возвращает признак nеобходимости получать проекции своих экземпляров на других процессах.
		/// По задумке нам нужно это получить из первичных товров для этого процесса если в параметр будет указано получения фильтров из других процессов (например выбрав в дешборде экземпляры процесса конвейера (выполняя процессы менеджер делает кучу молотков) получить список молотков которые делал менеджер.
		/// </summary>
		bool HasProcessInstanceDrillDown { get; }
		/// <summary>
		/// Возвращает признак наличия drill down по переходам между этапами процесса.
		/// </summary>
		bool HasProcessStepDrillDown { get; }
		/// <summary>
		/// Возвращает группы разделения.
		/// </summary>
		ReadOnlyDictionary<string, Guid> SwimlaneGroups { get; }
		/// <summary>
		/// Возвращает объект для обработки! drill down их других процессов!
		/// </summary>
		ProcessDrillDownJoiner<TInstanceModel> OtherProcessDrillDownJoiner { get; }

		#endregion

		#region Calculations

		/// <summary>
		/// Выполняет расчет для swimlane.
		/// </summary>
		/// <param name="containers">Данные моделей для расчета.</param>
		/// <param name="dataAccessor">Параметры доступа к данным.</param>
		/// <param name="parameters">Параметры расчета.</param>
		/// <param name="log">Запись лога.</param>
		/// <param name="cancellationToken">Токен отмены.</param>
		/// <returns></returns>
		public static TrellisSwimlaneChartData CalculateSwimlane(ModelContainers containers, ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, ProcessReaderParameters parameters, LogWriter log = null, CancellationToken cancellationToken = default)
		{
			// Builds the instances first and then the selectors over the same context. Both are
			// handed to the shared chart calculation together with the resolved process.
			var builder = CreateBuilder(containers, dataAccessor, parameters, log: log);
			var data = builder.SelectInstances(cancellationToken);
			var selectors = builder.GetSelectors();
			return ProcessChartCalculation.CalculateSwimlane(parameters, builder.Process, data, selectors, log);
		}
		/// <summary>
		/// Выполняет расчет для process chart.
		/// </summary>
		/// <param name="containers">Данные моделей для расчета.</param>
		/// <param name="dataAccessor">Параметры доступа к данным.</param>
		/// <param name="parameters">Параметры расчета.</param>
		/// <param name="log">Запись лога.</param>
		/// <param name="cancellationToken">Токен отмены.</param>
		/// <returns></returns>
		public static TrellisProcessChartData CalculateProcessChart(ModelContainers containers, ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, ProcessReaderParameters parameters, LogWriter log = null, CancellationToken cancellationToken = default)
		{
			// Same flow as CalculateSwimlane; only the final chart calculation differs.
			var builder = CreateBuilder(containers, dataAccessor, parameters, log: log);
			var data = builder.SelectInstances(cancellationToken);
			var selectors = builder.GetSelectors();
			return ProcessChartCalculation.CalculateProcessChart(parameters, builder.Process, data, selectors, log);
		}
		/// <summary>
		/// Выполняет расчет для process grid.
		/// </summary>
		/// <param name="containers">Данные моделей для расчета.</param>
		/// <param name="dataAccessor">Параметры доступа к данным.</param>
		/// <param name="parameters">Параметры расчета.</param>
		/// <param name="log">Запись лога.</param>
		/// <param name="cancellationToken">Токен отмены.</param>
		/// <returns></returns>
		public static ComponentData CalculateProcessGrid(ModelContainers containers, ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, ProcessReaderParameters parameters, LogWriter log = null, CancellationToken cancellationToken = default)
		{
			// totalCount is assigned while GetItems runs, because the underlying selection is
			// materialized with ToList before the count is taken. The item objects themselves are
			// still built lazily.
			var builder = CreateBuilder(containers, dataAccessor, parameters, log: log);
			var data = builder.GetItems<ProcessItem>(out var totalCount, cancellationToken);
			// The total is reported only for paged requests. Without Paging the lazy value is
			// null, so the grid gets no total count.
			var totalCountFunc = Lazy.Create(() => parameters.Paging != null ? (int?)totalCount : null);

			return ProcessChartCalculation.CalculateProcessGrid(parameters, data, totalCountFunc, log);
		}
		/// <summary>
		/// Выполняет расчет для process filters.
		/// </summary>
		/// <param name="containers">Данные моделей для расчета.</param>
		/// <param name="dataAccessor">Параметры доступа к данным.</param>
		/// <param name="parameters">Параметры расчета.</param>
		/// <param name="log">Запись лога.</param>
		/// <param name="cancellationToken">Токен отмены.</param>
		/// <returns></returns>
		public static ProcessFilterValues CalculateProcessFilters(ModelContainers containers, ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, ProcessReaderParameters parameters, LogWriter log = null, CancellationToken cancellationToken = default)
		{
			// These checks run before the constructor's own checks because the drill-down manager
			// is created from parameters before the builder exists.
			if (dataAccessor == null) throw new ArgumentNullException(nameof(dataAccessor));
			if (parameters == null) throw new ArgumentNullException(nameof(parameters));
			// This manager is created here rather than inside the builder so that its DrillDowns
			// can be passed to ProcessFilterValues after the rows are built.
			var drillDownManager = ProcessDrillDownManager.Create(parameters);
			var builder = CreateBuilder(containers, dataAccessor, parameters, drillDownManager: drillDownManager, log: log);
			var properties = ProcessFilterValues.GetPropertiesSets(builder.Process);
			// Dimension drill-downs add their dimension ids to the requested properties, so each
			// filter row also carries the values those drill-downs filter on.
			var drillDownIds = parameters.DrillDowns.Where(item => item.Key.Kind == DrillDownKind.Dimension).Select(item => item.Key.DimensionId);
			// Materialized because the key list is enumerated again for every instance below.
			var propertyKeys = parameters.Properties.Concat(drillDownIds).ToList();

			// For each selected instance, every property key is turned into the translated value
			// of the instance's dimension accessor for that key. The instance's drill-down values
			// are kept next to them in a ProcessFilterRow.
			var filterRows = builder
				.SelectInstances(cancellationToken)//цикл по экземплярам TInstanceModel
				.Select(instance => new { instance, properties = propertyKeys.Select(propertyKey => new { propertyKey, accessor = dataAccessor.GetInstanceDimensionAccessor(propertyKey) }).Select(b => b.accessor.GetTranslation(instance.Key)) })//цикл по propertyKeys
				.Select(b => new ProcessFilterRow(b.properties, b.instance.DrillDowns))
				.AsItemCollection();

			// Reports the step-drill-down flag so callers know the rows may hold one entry per
			// transition rather than one per instance.
			return new ProcessFilterValues(parameters.ObjectId, properties, propertyKeys, drillDownManager.DrillDowns, filterRows, builder.HasProcessStepDrillDown);
		}
		/// <summary>
		/// Возвращает данные процесса для меток dashboard.
		/// </summary>
		/// <param name="containers">Данные моделей для расчета.</param>
		/// <param name="dataAccessor">Параметры доступа к данным.</param>
		/// <param name="parameters">Параметры расчета.</param>
		/// <param name="timeDimensionKey">Идентификатор измерения для timeLine.</param>
		/// <param name="drillDownManager">Объект, управляющий операциями с drill down.</param>
		/// <param name="log">Запись лога.</param>
		/// <param name="cancellationToken">Токен отмены.</param>
		/// <returns></returns>
		public static IEnumerable<InstanceWithSteps<TInstanceModel, TStepModel>> GetItemsForProcessMetric(ModelContainers containers, ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, ProcessReaderParameters parameters, string timeDimensionKey, ProcessDrillDownManager drillDownManager = null, LogWriter log = null, CancellationToken cancellationToken = default)
		{
			// Returns the lazy selection directly. Filtering and drill-down evaluation happen only
			// when the caller enumerates it.
			var builder = CreateBuilder(containers, dataAccessor, parameters, timeDimensionKey, drillDownManager, log);
			return builder.SelectInstances(cancellationToken);
		}

		/// <summary>
		/// Возвращает экземпляр <see cref="ProcessResultBuilder{TInstanceModel,TStepModel}"/> для данных параметров.
		/// </summary>
		/// <param name="containers">Данные моделей для расчета.</param>
		/// <param name="dataAccessor">Параметры доступа к данным.</param>
		/// <param name="parameters">Параметры запроса процесса.</param>
		/// <param name="timeDimensionKey">Идентификатор измерения для timeLine.</param>
		/// <param name="drillDownManager">Объект, управляющий операциями с drill down.</param>
		/// <param name="log">Запись лога.</param>
		static ProcessResultBuilder<TInstanceModel, TStepModel> CreateBuilder(ModelContainers containers, ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, ProcessReaderParameters parameters, string timeDimensionKey = null, ProcessDrillDownManager drillDownManager = null, LogWriter log = null)
		{
			return new ProcessResultBuilder<TInstanceModel, TStepModel>(containers, dataAccessor, parameters, timeDimensionKey, drillDownManager, log);
		}

		/// <summary>
		/// Возвращает объект для доступа к данным для расчетов в пересечениях данных.
		/// </summary>
		/// <returns></returns>
		NodeProcessDimensionSelectors GetSelectors()
		{
			// A new selectors object over the builder's shared context, so chart calculations read
			// paths and values with the same excluded steps.
			return new NodeProcessDimensionSelectors(Context);
		}

		/// <summary>
		/// Возвращает данные из моделей доступа для расчетов. 
		/// </summary>
		/// <param name="containers">Данные моделей для расчета.</param>
		/// <param name="dataAccessor">Параметры доступа к данным.</param>
		/// <param name="parameters">Параметры запроса процесса.</param>
		/// <param name="totalCount">Возвращает общее количество записей.</param>
		/// <param name="log">Запись лога.</param>
		/// <param name="cancellationToken">Токен отмены.</param>
		public static IEnumerable<T> GetItems<T>(ModelContainers containers, ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, ProcessReaderParameters parameters, out int totalCount, LogWriter log = null, CancellationToken cancellationToken = default) where T : ProcessItem
		{
			var builder = CreateBuilder(containers, dataAccessor, parameters, log: log);
			return builder.GetItems<T>(out totalCount, cancellationToken);
		}
				
		/// <summary>
		/// Dispatches on ItemKind: Steps yields step items, and every other kind yields instance
		/// items. Either way the result is cast to T.
		/// </summary>
		IEnumerable<T> GetItems<T>(out int totalCount, CancellationToken cancellationToken = default) where T : ProcessItem
		{
			// Under ItemKind Steps the rows are steps, so an instance item type cannot be produced
			// from them.
			if (Parameters.ItemKind == ProcessItemKind.Steps && typeof(T) == typeof(ProcessInstanceItem))
				throw new InvalidOperationException("Can't get ProcessInstanceItem for Parameters.ItemKind = ProcessItemKind.Steps");

			return Parameters.ItemKind != ProcessItemKind.Steps 
				? GetInstanceItems(out totalCount, cancellationToken).Cast<T>() 
				: GetStepItems(out totalCount, cancellationToken).Cast<T>();
		}
		/// <summary>
		/// Возвращает все записи экземпляров.
		/// </summary>
		/// <param name="cancellationToken">Токен отмены.</param>
		IEnumerable<InstanceWithSteps<TInstanceModel, TStepModel>> SelectInstances(CancellationToken cancellationToken = default)
		{
			// Reads the instance rows for the context's interval, row filters and custom time
			// dimension, then applies the context's instance filters. The result is not
			// materialized here.
			var instances = Rows.Select(Context.ContainerInterval, Context.RowContainerFilters, null, Context.CustomTimeDimensionKey, Log, cancellationToken)
								.WithInstanceFilters(Context);
			// The `is var` pattern always matches. It only binds the first drill-down collection
			// of the other process, which may be null. For each key of this process the value
			// comes from GetProcessDrillDownValue; for keys of other processes it comes from
			// GetOtherProcessDrillDownValue.
			Func<TInstanceModel, ProcessDrillDownReadOnlyCollection> getDrillDowns = instance => HasProcessInstanceDrillDown ? OtherProcessDrillDownJoiner?.GetDrillDowns(instance).FirstOrDefault() is var otherProcessDrillDowns ? DrillDownManager.GetDrillDowns(key => key.ProcessId == Parameters.ObjectId ? GetProcessDrillDownValue(instance, key) : GetOtherProcessDrillDownValue(otherProcessDrillDowns, key)) : null : null;
			// This branch is checked before GetStepsFromContainer, so a transition drill-down
			// loads steps even when ItemKind is Instances.
			if (HasProcessStepDrillDown)
			{
				// Deduplicates the steps by their (previous step, step) pair. For example,
				// transitions null→1, 1→2, 2→1 and 1→2 give three distinct transitions, so the
				// instance is emitted three times. Each copy carries all filtered steps but a
				// different transition value.
				var transitionComparer = new StepTransitionEqualityComparer(DataAccessor);
				// Instance drill-downs are computed once per instance and reused for every
				// transition. The transition key is answered from the step, and every other key is
				// copied from the instance's values.
				return from instance in instances
					   let instanceDrillDowns = getDrillDowns(instance)
					   let steps = DataAccessor.GetInstanceSteps(instance)
					   let filteredSteps = steps.WithStepsFilters(Context).ToList()
					   where filteredSteps.Any()
					   from step in filteredSteps.Distinct(transitionComparer)
					   let drillDowns = DrillDownManager.GetDrillDowns(key => key.Kind == DrillDownKind.ProcessTransition ? GetProcessProcessTransition(step) : DrillDownManager.GetValueOrDefault(instanceDrillDowns, key))
					   select new InstanceWithSteps<TInstanceModel, TStepModel>(instance, filteredSteps, drillDowns);
			}
			// Instances whose steps are all removed by the step filters are dropped, so an
			// instance with no matching step does not appear in the result.
			if (GetStepsFromContainer)
			{
				return from instance in instances
					   let steps = DataAccessor.GetInstanceSteps(instance)
					   let filteredSteps = steps.WithStepsFilters(Context).ToList()
					   where filteredSteps.Any()
					   let drillDowns = getDrillDowns(instance)
					   select new InstanceWithSteps<TInstanceModel, TStepModel>(instance, filteredSteps, drillDowns);
			}
			// No step loading or step filtering: each instance passes through with EmptySteps and
			// its drill-down values.
			return from instance in instances
				   select new InstanceWithSteps<TInstanceModel, TStepModel>(instance, EmptySteps, getDrillDowns(instance));
		}

		/// <summary>
		/// Returns the drill-down value of one instance for a key of this process. Swimlane keys
		/// give a group id, filter definitions give whether the instance satisfies them, and step
		/// keys give the instance's step.
		/// </summary>
		object GetProcessDrillDownValue(TInstanceModel instance, DrillDownKey key)
		{
			switch(key.Kind)
			{
				// An instance whose full path is not in any swimlane group of this process falls
				// into SwimlaneGroup.OtherGroupId.
				case DrillDownKind.SwimlaneGroup:
					return SwimlaneGroups.GetValueOrDefault(DataAccessor.GetInstanceFullPath(instance), SwimlaneGroup.OtherGroupId);
				case DrillDownKind.ProcessFilterDefinition:
					return Context.IsStisfyDrillDownProcessInstanceFilters(key, instance);
				case DrillDownKind.ProcessStep:
					return DataAccessor.GetInstanceStep(instance);
				// Transition values are per step, so SelectInstances fills them in its step
				// branch. At instance level this case returns null.
				case DrillDownKind.ProcessTransition:
					return null; // не должно быть
				// Dimension keys and any unlisted kind throw through DrillDownKey.UnsupportedKind.
				case DrillDownKind.Dimension:
				default:
					throw DrillDownKey.UnsupportedKind(key);
			}
		}

		/// <summary>
		/// Maps a drill-down value computed for another process onto the key. When
		/// otherProcessDrillDowns is null, dd is null and the defaults below apply.
		/// </summary>
		object GetOtherProcessDrillDownValue(ProcessDrillDownReadOnlyCollection otherProcessDrillDowns, DrillDownKey key)
		{
			// Reached only through getDrillDowns for keys of another process. The joiner exists
			// only when the constructor found such a key.
			if(OtherProcessDrillDownJoiner == null) throw new InvalidOperationException(nameof(OtherProcessDrillDownJoiner) + " == null");
			var dd = otherProcessDrillDowns != null ? OtherProcessDrillDownJoiner.DrillDownManager.GetValueOrDefault(otherProcessDrillDowns, key) : null;
			switch(key.Kind)
			{
				case DrillDownKind.SwimlaneGroup:
					// A missing swimlane value from the other process maps to the "other" group,
					// the same default GetProcessDrillDownValue uses.
					return (Guid?) dd ?? SwimlaneGroup.OtherGroupId;
				case DrillDownKind.ProcessFilterDefinition:
					// A filter-definition value stays null when the other process gave none, so
					// the result is true, false or null.
					return (bool?) dd;
				case DrillDownKind.ProcessStep:
				case DrillDownKind.ProcessTransition:
				case DrillDownKind.Dimension:
				default:
					throw DrillDownKey.UnsupportedKind(key);
			}
		}

		/// <summary>
		/// Builds the transition drill-down value of one step from its previous step id, which may
		/// be null, and its own step id.
		/// </summary>
		object GetProcessProcessTransition(TStepModel step)
		{
			var previousId = DataAccessor.GetStepPreviousStep(step);
			var currentId = DataAccessor.GetStepId(step);
			return MetricByProcessChartCalculation.GetTransitionString(previousId, currentId);
		}
				
		/// <summary>
		/// Flattens the filtered steps of all selected instances, sorts them with the step
		/// dimension accessors, then applies paging.
		/// </summary>
		IEnumerable<TStepModel> SelectSteps(out int totalCount, CancellationToken cancellationToken = default)
		{
			var data = SelectInstances(cancellationToken).ToList();
			// The total is the sum of the step counts of all selected rows, taken before paging.
			// For example, rows with 3 and 2 filtered steps give 5.
			totalCount = data.Aggregate(0, (seed, item) => seed + item.Count);
			// Ordering runs before paging, so a page holds the sorted steps at that position in
			// the full list.
			return data.SelectMany(item => item).WithOrderBy(Parameters, item => item, DataAccessor.GetStepDimensionAccessor, Log).WithPaging(Parameters.Paging, Log);
		}

		/// <summary>
		/// Materializes the instances so the count can be taken and the rows then sorted by their
		/// instance keys and paged.
		/// </summary>
		IEnumerable<ProcessInstanceItem> GetInstanceItems(out int totalCount, CancellationToken cancellationToken = default)
		{
			var itemBuilder = new ProcessItemBuilder(Parameters, DataAccessor, Process);
			var data = SelectInstances(cancellationToken).ToList();
			// The total is the number of selected rows before paging. Under a transition
			// drill-down this counts each transition copy.
			totalCount = data.Count;
			// Sorting uses the instance dimension accessors on item.Key, the instance model, not
			// on its steps.
			var result = data.WithOrderBy(Parameters, item => item.Key, DataAccessor.GetInstanceDimensionAccessor, Log).WithPaging(Parameters.Paging, Log);
			return itemBuilder.CreateInstanceItems(result);
		}
		/// <summary>
		/// Same paging and counting as SelectSteps; only the conversion into ProcessStepItem
		/// objects is added.
		/// </summary>
		IEnumerable<ProcessStepItem> GetStepItems(out int totalCount, CancellationToken cancellationToken = default)
		{
			var itemBuilder = new ProcessItemBuilder(Parameters, DataAccessor, Process);
			var data = SelectSteps(out totalCount, cancellationToken);
			
			return itemBuilder.CreateStepItems(data);
		}
		#endregion
		#region NodeProcessDimensionSelectors class
		/// <summary>
		/// Представляет объект для доступа к данным моделей доступа для расчетов в пересечениях данных.
		/// </summary>
		sealed class NodeProcessDimensionSelectors : IProcessDimensionSelectors<TInstanceModel, TStepModel>
		{
			/// <summary>
			/// Every getter below checks its argument for null and then reads the value through the
			/// accessor taken from this context.
			/// </summary>
			public NodeProcessDimensionSelectors(ProcessCalculationContext<TInstanceModel, TStepModel> context)
			{
				if(context == null) throw new ArgumentNullException(nameof(context));
				Context = context;
				DataAccessor = context.DataAccessor;
				Graph = context.Graph;
				// A missing exclusion set becomes an empty set, so GetFilteredPath never has to
				// check for null.
				ExcludeSteps = Context.ExcludeSteps ?? Sequence.EmptyReadOnlyHashSet<int>();
			}

			public ProcessCalculationContext<TInstanceModel, TStepModel> Context { get; }
			ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; }
			ProcessGraph Graph { get; }
			/// <summary>
			/// Возвращает коллекцию этапов, исключаемых из пути экземпляра.
			/// </summary>
			ReadOnlyHashSet<int> ExcludeSteps { get; }

			public Guid GetInstanceId(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				return DataAccessor.GetInstanceId(instance);
			}

			public int GetOrdinal(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				return DataAccessor.GetInstanceOrdinal(instance);
			}

			public bool GetIsReopened(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				return DataAccessor.GetInstanceIsReopened(instance);
			}

			public IReadOnlyList<int> GetInstancePath(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				return GetFilteredPath(instance);
			}

			public bool GetIsViolator(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				return DataAccessor.GetInstanceViolator(instance);
			}

			public bool GetIsFinished(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				return DataAccessor.GetInstanceIsFinished(instance);
			}

			public DateTime GetCreated(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				return DataAccessor.GetInstanceCreated(instance);
			}

			public DateTime GetChanged(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				return DataAccessor.GetInstanceChanged(instance);
			}

			/// <summary>
			/// The current step is derived by the graph from the filtered path, so excluded steps
			/// can never be returned. A path with no current step throws ArgumentException.
			/// </summary>
			public int GetCurrentStep(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				var path = GetFilteredPath(instance);
				var result = Graph.CurrentStep(path);
				if(result == null) throw new ArgumentException("instance don't have current step");
				return result.Value;
			}

			/// <summary>
			/// Property and attribute lookups both read the raw value through the same instance
			/// dimension accessor. A key with no accessor returns false with a null value.
			/// </summary>
			public bool TryGetProperty(TInstanceModel instance, string key, out object value)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				var result = DataAccessor.TryGetInstanceDimensionAccessor(key, out var accessor);
				value = result ? accessor.GetValue(instance) : null;
				return result;
			}

			public bool TryGetAttribute(TInstanceModel instance, string key, out object value)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				var result = DataAccessor.TryGetInstanceDimensionAccessor(key, out var accessor);
				value = result ? accessor.GetValue(instance) : null;
				return result;
			}

			/// <summary>
			/// Same lookup as TryGetProperty, but it returns the accessor's translated value
			/// instead of the raw one.
			/// </summary>
			public bool TryGetTranslation(TInstanceModel instance, string key, out object value)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				var result = DataAccessor.TryGetInstanceDimensionAccessor(key, out var accessor);
				value = result ? accessor.GetTranslation(instance) : null;
				return result;
			}

			/// <summary>
			/// Overloads on TStepModel mirror the instance getters and read from the step accessor
			/// methods.
			/// </summary>
			public Guid GetInstanceId(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepInstanceId(step);
			}

			public string GetStepName(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepName(step);
			}

			public string GetKey(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetKey(step);
			}

			public int? GetPreviousStep(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepPreviousStep(step);
			}

			public int GetOrdinal(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepOrdinal(step);
			}

			public DateTime? GetPreviousTime(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepPreviousTime(step);
			}

			public bool GetIsViolator(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepIsViolator(step);
			}

			public bool GetIsFinished(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepIsFinished(step);
			}

			public DateTime GetCreated(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepCreated(step);
			}

			public DateTime GetChanged(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepChanged(step);
			}

			/// <summary>
			/// For a step, the current step is simply the step's own id; no graph lookup is made.
			/// </summary>
			public int GetCurrentStep(TStepModel step)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				return DataAccessor.GetStepId(step);
			}

			/// <summary>
			/// Removes excluded step ids from the instance path and keeps the order. For example,
			/// path [1,4,2,4,3] with excluded {4} gives [1,2,3].
			/// </summary>
			IReadOnlyList<int> GetFilteredPath(TInstanceModel instance)
			{
				if(instance == null) throw new ArgumentNullException(nameof(instance));
				// With nothing to exclude, the accessor's path is returned as is, with no copy
				// made.
				if(ExcludeSteps.Any())
					return DataAccessor.GetInstancePath(instance).Where(step => !ExcludeSteps.Contains(step)).ToList();
				return DataAccessor.GetInstancePath(instance);
			}

			/// <summary>
			/// Step properties and attributes both read the raw value through the step dimension
			/// accessor, and both return false with a null value when the key is unknown.
			/// </summary>
			public bool TryGetProperty(TStepModel step, string key, out object value)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				var result = DataAccessor.TryGetStepDimensionAccessor(key, out var accessor);
				value = result ? accessor.GetValue(step) : null;
				return result;
			}

			public bool TryGetAttribute(TStepModel step, string key, out object value)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				var result = DataAccessor.TryGetStepDimensionAccessor(key, out var accessor);
				value = result ? accessor.GetValue(step) : null;
				return result;
			}

			public bool TryGetTranslation(TStepModel step, string key, out object value)
			{
				if(step == null) throw new ArgumentNullException(nameof(step));
				var result = DataAccessor.TryGetStepDimensionAccessor(key, out var accessor);
				value = result ? accessor.GetTranslation(step) : null;
				return result;
			}
		}
		#endregion
		#region StepTransitionEqualityComparer class
		/// <summary>
		/// Treats two steps as equal when both their previous step id and their own id match, so
		/// Distinct keeps one step per transition.
		/// </summary>
		sealed class StepTransitionEqualityComparer : IEqualityComparer<TStepModel>
		{
			public StepTransitionEqualityComparer(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor)
			{
				if(dataAccessor == null) throw new ArgumentNullException(nameof(dataAccessor));
				DataAccessor = dataAccessor;
			}

			ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; }
			public bool Equals(TStepModel x, TStepModel y)
			{
				// Two steps with no previous step (null) and the same id are equal, since nullable
				// values compare equal when both are null.
				return DataAccessor.GetStepPreviousStep(x) == DataAccessor.GetStepPreviousStep(y) && DataAccessor.GetStepId(x) == DataAccessor.GetStepId(y);
			}

			public int GetHashCode(TStepModel obj)
			{
				// XOR of the two hashes. A null previous step hashes to 0, and an int hashes to
				// itself, so previous 3 with current 5 gives 3^5 = 6. Equal transitions always
				// produce the same hash.
				return DataAccessor.GetStepPreviousStep(obj).GetHashCode() ^ DataAccessor.GetStepId(obj).GetHashCode();
			}
		}
		#endregion
		#region ProcessItemBuilder class
		/// <summary>
		/// Resolves the dimension accessors for the requested properties, attributes and
		/// translations once, then turns instance or step rows into grid items.
		/// </summary>
		sealed class ProcessItemBuilder
		{
			public ProcessItemBuilder(ProcessReaderParameters parameters, ProcessAccessor<TInstanceModel,TStepModel> dataAccessor, Process process)
			{
				if (parameters == null) throw new ArgumentNullException(nameof(parameters));
				if (dataAccessor == null) throw new ArgumentNullException(nameof(dataAccessor));
				if (process == null) throw new ArgumentNullException(nameof(process));
				Parameters = parameters;
				DataAccessor = dataAccessor;
				// Translations are limited to keys the request lists as properties, plus the step
				// key, and only those the accessor actually has translations for.
				var allTranslations = DataAccessor.Translations.Keys.Where(translation => Parameters.Properties.Contains(translation) || translation == ProcessMetadata.Step.Key).ToReadOnlyList();
				// Every requested property gets an instance accessor and a step accessor, since a
				// row may be either an instance or a step.
				InstanceProperties = Parameters.Properties.Select(property => Pair.Create(property, DataAccessor.GetInstanceDimensionAccessor(property))).ToDictionary().AsReadOnly();
				// Only requested attributes that are known instance attributes are kept; any
				// others are dropped.
				InstanceAttributes = Parameters.Attributes.Where(attribute => ProcessMetadata.InstanceAttributes.Contains(attribute)).Select(attribute => Pair.Create(attribute, DataAccessor.GetInstanceDimensionAccessor(attribute))).ToDictionary().AsReadOnly();
				InstanceTranslations = allTranslations.Select(translation => Pair.Create(translation, DataAccessor.GetInstanceDimensionAccessor(translation))).ToDictionary().AsReadOnly();
				StepProperties = Parameters.Properties.Select(property => Pair.Create(property, DataAccessor.GetStepDimensionAccessor(property))).ToDictionary().AsReadOnly();
				// The ordinal key is always added, so step items carry their ordinal whenever it
				// is a known step attribute. Union also removes duplicates when the request
				// already lists it.
				StepAttributes = Parameters.Attributes.Union(new[] { ProcessMetadata.Ordinal.Key }).Where(attribute => ProcessMetadata.StepAttributes.Contains(attribute)).Select(attribute => Pair.Create(attribute, (IProcessDimensionAccessor<TStepModel>) DataAccessor.GetStepDimensionAccessor(attribute))).ToDictionary().AsReadOnly();
				StepTranslations = allTranslations.Select(translation => Pair.Create(translation, DataAccessor.GetStepDimensionAccessor(translation))).ToDictionary().AsReadOnly();
			}

			ProcessReaderParameters Parameters { get; }
			ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; }
			IReadOnlyDictionary<string, IProcessDimensionAccessor<TInstanceModel>> InstanceProperties { get; }
			IReadOnlyDictionary<string, IProcessDimensionAccessor<TInstanceModel>> InstanceAttributes { get; }
			IReadOnlyDictionary<string, IProcessDimensionAccessor<TInstanceModel>> InstanceTranslations { get; }
			IReadOnlyDictionary<string, IProcessDimensionAccessor<TStepModel>> StepProperties { get; }
			IReadOnlyDictionary<string, IProcessDimensionAccessor<TStepModel>> StepAttributes { get; }
			IReadOnlyDictionary<string, IProcessDimensionAccessor<TStepModel>> StepTranslations { get; }

			/// <summary>
			/// For each instance, takes its id, its steps sorted by step ordinal and turned into
			/// step items, and its properties, attributes and translations. All of these are put
			/// into one ProcessInstanceItem.
			/// </summary>
			public IEnumerable<ProcessInstanceItem> CreateInstanceItems(IEnumerable<InstanceWithSteps<TInstanceModel, TStepModel>> instanceRows)
			{
				if (instanceRows == null) throw new ArgumentNullException(nameof(instanceRows));
				return instanceRows.Select(item => new { item, instanceId = DataAccessor.GetInstanceId(item.Key) }).Select(b => new { b, stepItems = CreateStepItems(b.item.OrderBy(step => DataAccessor.GetStepOrdinal(step))) }).Select(b => new { b, properties = GetInstanceProperties(b.b.item.Key) }).Select(b => new { b, attributes = GetInstanceAttributes(b.b.b.item.Key) }).Select(b => new { b, translations = GetInstanceTranslations(b.b.b.b.item.Key) }).Select(b => new ProcessInstanceItem(b.b.b.b.b.instanceId, b.b.b.properties, b.b.attributes, b.translations, b.b.b.b.stepItems));
			}

			IEnumerable<KeyValuePair<string, object>> GetInstanceProperties(TInstanceModel instance)
			{
				return InstanceProperties.Select(property => new { property, value = property.Value.GetValue(instance) }).Select(b => Pair.Create(b.property.Key, b.value));
			}
			IEnumerable<KeyValuePair<string, object>> GetInstanceAttributes(TInstanceModel instance)
			{
				return InstanceAttributes.Select(attribute => new { attribute, value = attribute.Value.GetValue(instance) }).Select(b => Pair.Create(b.attribute.Key, b.value));
			}
			IEnumerable<KeyValuePair<string, object>> GetInstanceTranslations(TInstanceModel instance)
			{
				// With ApplyTranslations off, items get an empty translation set even though the
				// accessors were resolved in the constructor.
				if (!Parameters.ApplyTranslations) return Enumerable.Empty<KeyValuePair<string, object>>();
				return InstanceTranslations.Select(translation => new { translation, value = translation.Value.GetTranslation(instance) }).Select(b => Pair.Create(b.translation.Key, b.value));
			}

			/// <summary>
			/// Each step becomes a ProcessStepItem keyed by the id of the instance that owns it,
			/// with its properties, attributes and translations. Input order is kept.
			/// </summary>
			public IEnumerable<ProcessStepItem> CreateStepItems(IEnumerable<TStepModel> stepRows)
			{
				if (stepRows == null) throw new ArgumentNullException(nameof(stepRows));
				return stepRows.Select(step => new { step, properties = GetStepProperties(step) }).Select(b => new { b, attributes = GetStepAttributes(b.step)}).Select(b => new {b ,  translations = GetStepTranslations(b.b.step) }).Select(b => new ProcessStepItem(DataAccessor.GetStepInstanceId(b.b.b.step), b.b.b.properties, b.b.attributes, b.translations));
			}

			IEnumerable<KeyValuePair<string, object>> GetStepProperties(TStepModel step)
			{
				return StepProperties.Select(property => new { property, value = property.Value.GetValue(step) }).Select(b => Pair.Create(b.property.Key, b.value));
			}
			IEnumerable<KeyValuePair<string, object>> GetStepAttributes(TStepModel step)
			{
				return StepAttributes.Select(attribute => new { attribute, value = attribute.Value.GetValue(step) }).Select(b => Pair.Create(b.attribute.Key, b.value));
			}
			IEnumerable<KeyValuePair<string, object>> GetStepTranslations(TStepModel step)
			{
				// Same switch as GetInstanceTranslations: no translations are emitted unless
				// ApplyTranslations is set.
				if (!Parameters.ApplyTranslations) return Enumerable.Empty<KeyValuePair<string, object>>();
				return StepTranslations.Select(translation => new { translation, value = translation.Value.GetTranslation(step) }).Select(b => Pair.Create(b.translation.Key, b.value));
			}
		}
		#endregion
	}
}
