/*
 * Runs a query's series tasks and translation tasks at the same time, then merges the translation
 * results into the main result table. After that it applies a fixed chain of steps: percentile
 * rank, ordering, final filter, mandatory filter, sub-aggregations and paging. Unless
 * SkipPostProcessing is set, it ends with general result processing. The static helpers build one
 * translation query per translation table that the query refers to. The translation tasks are
 * stored in Translations, and their order must match the order of their results during the join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;


namespace Ixbedor.Insight.Node
{
	internal abstract class NodeFinalTask : NodeMultiTask
	{
		protected IReadOnlyList<INodeTask> Serieses { get; }


		protected IReadOnlyList<INodeTask> Translations { get; }


		protected bool SkipPostProcessing { get; }


		/// <summary>
		/// Without explicit children the task runs its series tasks followed by its translation
		/// tasks.
		/// </summary>
		protected NodeFinalTask(NodeCalculation calculation, ObjectQueryParameters parameters, IReadOnlyCollection<INodeTask> serieses, IEnumerable<ResultSeriesMapping> mappings, IReadOnlyCollection<INodeTask> translations, IReadOnlyCollection<INodeTask> children, bool skipPostProcessing)
			: base(calculation, parameters, children ?? serieses.Concat(translations).ToList(), mappings)
		{
			// ToList copies both collections, so later changes to the caller's collections do not
			// reach this task.
			Serieses = serieses.ToList().AsReadOnly();
			Translations = translations.ToList().AsReadOnly();
			SkipPostProcessing = skipPostProcessing;
		}


		/// <summary>
		/// Builds one simple task per translation table that the query references, or no tasks at
		/// all when the query itself targets a translation table.
		/// </summary>
		protected static IReadOnlyList<INodeTask> GetTranslationTasks(NodeCalculation calculation, ObjectQueryParameters parameters)
		{
			if (calculation == null)
			{
				throw new ArgumentNullException(nameof(calculation));
			}

			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			// A query whose ObjectId is a translation table gets no translation tasks of its own,
			// and neither does a query with no ObjectId.
			if (!parameters.ObjectId.HasValue || parameters.ObjectId.Value.ObjectType != ObjectType.TranslationTable)
			{
				return GetTranslations(parameters).Select(item => calculation.CreateSimpleTask(item)).ToList().AsReadOnly();
			}

			return NodeCalculation.EmptyTasks;
		}


		private static IEnumerable<ObjectQueryParameters> GetTranslations(ObjectQueryParameters parameters)
		{
			// References are grouped by table, so they produce one query per table. For example,
			// drill-downs on columns A and B of table T plus a series on column A of T give a
			// single query on T whose columns come from A, B and A.
			return GetTranslationReferences(parameters).GroupBy(item => item.ObjectId, item => item.Name).Select(translations => CreateTranslationParameters(parameters, translations.Key, translations));
		}


		private static IEnumerable<ObjectReference> GetTranslationReferences(ObjectQueryParameters parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			// Drill-downs that already carry TranslationValues are left out, since their
			// translations come inline. Series are always included. Only columns with a
			// Translation reference contribute.
			return parameters.DrillDowns.Where(item => !item.TranslationValues.Any()).Cast<IQueryColumn>().Concat(parameters.Serieses).Where(item => item.Translation.HasValue).Select(item => item.Translation.Value);
		}


		private static ObjectQueryParameters CreateTranslationParameters(ObjectQueryParameters parameters, ObjectId translationId, IEnumerable<string> dimensions)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var resultParameters = new ObjectQueryParameters(parameters)
				{
					ObjectId = translationId
				};

			// Each name is passed through Or("Name") and then deduplicated, so a column referenced
			// several times becomes a single series named after its reference.
			resultParameters.AllSerieses.Add(dimensions.Select(item => item.Or("Name")).Distinct().Select(item => new { column = item, reference = new ObjectReference(translationId, item) }).Select(a => new QuerySeries(a.reference, a.reference.ToString())));
			resultParameters.UserFilters.Add(parameters.UserFilters);
			return resultParameters;
		}


		private ResultTable ApplyFinalFilter(ResultTable input)
		{
			using (var logger = Calculation.Log.StartStopwatch("FinalFilter"))
			{
				ResultTable result = input.WithFinalFilter(Parameters, Calculation.Log);
				// The counts are nullable, so a change between null and a number is also logged.
				int? oldCount = input.CalculateTotalRowsCount();
				int? newCount = result.CalculateTotalRowsCount();

				if (newCount != oldCount)
				{
					Calculation.Log.Print("/* FinalFilter: {0} row(s) -> {1} row(s) */", oldCount, newCount);
				}

				return result;
			}
		}


		private ResultTable ApplyMandatoryFilter(Project project, ResultTable input)
		{
			using (var logger = Calculation.Log.StartStopwatch("Mandatory"))
			{
				ResultTable result = input.WithMandatoryFilter(project, Parameters, Calculation.Log);
				int? oldCount = input.CalculateTotalRowsCount();
				int? newCount = result.CalculateTotalRowsCount();

				if (newCount != oldCount)
				{
					Calculation.Log.Print("/* Mandatory: {0} row(s) -> {1} row(s) */", oldCount, newCount);
				}

				return result;
			}
		}


		private ResultTable ApplyPercentileRank(Project project, ResultTable input)
		{
			if (Parameters.Serieses.Any(series => series.IsPercentileRank))
			{
				using (var logger = Calculation.Log.StartStopwatch("Percentile rank"))
				{
					RankCalculation calculation = RankCalculation.Create(Parameters, project);
					IEnumerable<ResultRow> newRows = calculation.CalculateResultRows(input.Rows);
					// The rank step's total cells are thrown away, and the new table keeps the
					// input's TotalCells.
					var dummyTotalCells = new ItemCollection<ResultCell>();
					IEnumerable<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>> newPartialRows = calculation.CalculatePartialRows(input.PartialRows, ref dummyTotalCells);

					return new ResultTable(newRows, input.TotalCells, input.OtherCells, input.ColumnIntervals, input.TotalRowCount)
						{
							PartialRows = {newPartialRows}
						};
				}
			}

			return input;
		}


		private ResultTable ApplySubAggregations(Project project, ResultTable input)
		{
			if (Parameters.Serieses.Any(series => series.SubAggregations.Any()))
			{
				using (var logger = Calculation.Log.StartStopwatch("SubAggregations"))
				{
					SubAggregationCalculation calculation = SubAggregationCalculation.Create(Parameters, project);
					// When the input has no totals, one empty cell per series is created so the
					// sub-aggregation can fill them through the ref parameter.
					ItemCollection<ResultCell> totalCells = input.TotalCells.Any() ? input.TotalCells : Parameters.Serieses.Select(item => new ResultCell()).ToItemCollection();
					IEnumerable<ResultRow> newRows = calculation.CalculateResultRows(input.Rows);
					IEnumerable<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>> newPartialRows = calculation.CalculatePartialRows(input.PartialRows, ref totalCells);

					return new ResultTable(newRows, totalCells, input.OtherCells, input.ColumnIntervals, input.TotalRowCount)
						{
							PartialRows = {newPartialRows}
						};
				}
			}

			return input;
		}


		private ResultTable ApplyOrderBy(Project project, ResultTable input)
		{
			using (var logger = Calculation.Log.StartStopwatch("OrderBy"))
			{
				return input.WithOrderBy(project, Parameters, Calculation.Log);
			}
		}


		protected ResultTable ApplyPaging(ResultTable input)
		{
			using (var logger = Calculation.Log.StartStopwatch("Paging"))
			{
				return input.WithPaging(Parameters, Calculation.Log);
			}
		}


		protected async Task<ResultTable> CalculateFinalAsync(IReadOnlyCollection<INodeTask> tasks, CancellationToken cancellationToken = default(CancellationToken))
		{
			// The main calculation and every translation task start before anything is awaited, so
			// they run concurrently. If any of them fails, WhenAll fails and no result is
			// returned.
			Task<ResultTable> multiTask = CalculateMultiAsync(tasks, cancellationToken);
			IEnumerable<Task<ResultTable>> translationTasks = Translations.Select(item => item.CalculateAsync(cancellationToken));
			ResultTable[] results = await Task.WhenAll(Sequence.Single(multiTask).Concat(translationTasks)).ConfigureAwait(false);
			// WhenAll keeps input order, so index 0 holds the main result and the remaining
			// entries follow Translations.
			ResultTable result = results.First();
			Project project = Calculation.GetProject(Parameters.SourceId);

			// The join also runs with no translation tasks when drill-downs carry inline
			// TranslationValues. In that case translationResults stays null.
			if (Translations.Any() || Parameters.DrillDowns.Any(item => item.TranslationValues.Any()))
			{
				IEnumerable<Tuple<ObjectQueryParameters, ResultTable>> translationResults = null;

				if (Translations.Any())
				{
					translationResults = Translations.Zip(results.Skip(1), (first, second) => new Tuple<ObjectQueryParameters, ResultTable>(first.Parameters, second));
				}

				var joiner = new ResultTablePartsJoiner(Parameters);
				joiner.ApplyTranslations(result, project, translationResults);
			}

			// Paging comes last, so the page is cut from rows that are already ranked, ordered and
			// filtered. Sub-aggregations run after both filters and before paging, so they see
			// every filtered row rather than only one page.
			result = ApplyPercentileRank(project, result);
			result = ApplyOrderBy(project, result);
			result = ApplyFinalFilter(result);
			result = ApplyMandatoryFilter(project, result);
			result = ApplySubAggregations(project, result);
			result = ApplyPaging(result);

			if (!SkipPostProcessing)
			{
				var resultParameters = new ResultProcessingParameters(Parameters, project);
				result = ResultProcessing.Process(result, resultParameters);
			}

			return result;
		}


		/// <summary>
		/// The default entry point computes over Serieses. Subclasses can call CalculateFinalAsync
		/// with a different task set.
		/// </summary>
		protected override Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			return CalculateFinalAsync(Serieses, cancellationToken);
		}
	}
}
