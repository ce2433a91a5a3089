/*
 * Scans a project's stored records, metrics, metric pools, processes and translation tables to
 * suggest cheaper storage for their data. StartAnalysis runs two phases on the caller's thread.
 * First it streams each allowed document-dimension query's rows into one type-specific analyzer
 * per dimension key. Then it hands each remaining document to a DocumentAnalyzer. Status and the
 * two counters are the state that GetStatusInfo reports as progress, and results are exposed only
 * once Status reaches Finished; otherwise a run ends as Canceled or Failed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore.SqlLayer;
namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	internal sealed class StorageOptimizationAnalyzer
	{
		public int MaxDictionarySize { get; } = 65535;

		public bool IsActive => Status == OptimizationAnalyzerStatus.Started;

		private Project Project { get; }
		/// <summary>
		/// One analyzer per dimension key, filled lazily by GetAnalyzer and read by GetResult.
		/// </summary>
		private IDictionary<string, IDimensionAnalyzer> Analyzers { get; } = new Dictionary<string, IDimensionAnalyzer>();
		/// <summary>
		/// Names removed from the requested dimensions before the dimension phase, so they never
		/// get a dimension analyzer.
		/// </summary>
		private IList<string> IgnoredDimensions { get; } = new List<string> { "Item Id", "Start date", "End date" };
		/// <summary>
		/// Planned work units (document-dimension pairs plus documents) and completed ones,
		/// reported by GetStatusInfo as progress.
		/// </summary>
		private int AnalysisCount { get; set; } = 0;
		private int AnalyzedCount { get; set; } = 0;
		private string ErrorMessage { get; set; }
		private DocumentAnalyzer DocumentAnalyzer { get; set; }
		private OptimizationExecutor QueryExecutor { get; }
		private OptimizationAnalyzerStatus Status { get; set; }

		public StorageOptimizationAnalyzer(Project project, AnalyzerConfig config)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			if (config == null)
			{
				throw new ArgumentNullException(nameof(config));
			}

			Project = project;

			// The configured timeout is truncated to whole seconds, so 2.9 s becomes 2.
			QueryExecutor = new OptimizationExecutor(project, (int)config.QueryTimeout.TotalSeconds);
		}

		public void StartAnalysis(
			IEnumerable<string> dimensions,
			IEnumerable<Guid> filterObjects,
			IEnumerable<Guid> analyzedObjects,
			DateTimeRange? interval = default(DateTimeRange?),
			CancellationToken cancellationToken = default(CancellationToken),
			LogWriter log = null)
		{
			if (dimensions == null)
			{
				throw new ArgumentNullException(nameof(dimensions));
			}

			if (analyzedObjects == null)
			{
				throw new ArgumentNullException(nameof(analyzedObjects));
			}

			try
			{
				using (log.Begin("Suggesting dimension optimization"))
				{
					Status = OptimizationAnalyzerStatus.Started;

					// A null or empty filter means every analyzable object is included.
					HashSet<Guid> objectSet = new HashSet<Guid>(filterObjects ?? Enumerable.Empty<Guid>());
					HashSet<string> dimensionsSet = new HashSet<string>(dimensions.Except(IgnoredDimensions));
					// Documents listed here are skipped in the document phase; an empty list skips
					// none.
					HashSet<Guid> analyzedSet = new HashSet<Guid>(analyzedObjects);

					List<IDimensionItemsHolder> analyzableObjects = GetAnalyzableObjects()
						.Where(document => objectSet.Count == 0 ||
										   objectSet.Contains(document.Id))
						.ToList();

					// Pairs every non-translation-table document with each of its dimensions whose
					// key was requested, so a dimension shared by three documents yields three
					// queries.
					var allowedDocumentDimensions = analyzableObjects.Select(document => new { document, objectId = ObjectId.Create(document) })
						.Where(a => a.objectId.ObjectType != ObjectType.TranslationTable)
						.SelectMany(a => a.document.Dimensions(), (a, dimensionMetadata) => new { a, dimensionMetadata })
						.Where(a => dimensionsSet.Contains(a.dimensionMetadata.Key))
						.Select(a => new { a.a.document, a.dimensionMetadata })
						.ToList();
					var documentsToAnalyze = analyzableObjects
						.Where(document => analyzedSet.Count == 0 || !analyzedSet.Contains(document.Id))
						.ToList();

					// Example: 3 documents with 2 allowed dimensions each, 1 of them already
					// analyzed, gives 3*2 + 2 = 8 units.
					AnalysisCount = allowedDocumentDimensions.Count + documentsToAnalyze.Count;

					foreach (var dimension in allowedDocumentDimensions)
					{
						// Cancellation is checked before each pair, each row and each document,
						// and returns with AnalyzedCount left at its partial value.
						if (cancellationToken.IsCancellationRequested)
						{
							Status = OptimizationAnalyzerStatus.Canceled;
							return;
						}

						// Rows from every document sharing this dimension key accumulate in the
						// same analyzer.
						var analyzer = GetAnalyzer(dimension.dimensionMetadata);

						var p = dimension.document;
						// Processes are queried in their step database instead of DBName.
						var dbName = p is Process process ? process.StepDBName : p.DBName;
						var query = AnalyzerQueryBuilder.GetDimensionAnalysisQuery(p,
							dbName,
							dimension.dimensionMetadata,
							interval);

						foreach (var record in QueryExecutor.GetRows(query, log))
						{
							if (cancellationToken.IsCancellationRequested)
							{
								Status = OptimizationAnalyzerStatus.Canceled;
								return;
							}

							analyzer.AnalyzeRow(record);
						}

						AnalyzedCount++;
					}

					// Created only after the dimension phase, so it is still unset if that phase
					// is canceled or throws; GetStatusInfo reads it only when Finished.
					DocumentAnalyzer = new DocumentAnalyzer(Project, QueryExecutor);

					foreach (var document in documentsToAnalyze)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							Status = OptimizationAnalyzerStatus.Canceled;
							return;
						}

						DocumentAnalyzer.Analyze(document, log);

						AnalyzedCount++;
					}

					Status = OptimizationAnalyzerStatus.Finished;
				}

				// Logging runs after Finished is set but inside the try, so an exception here
				// turns the status into Failed.
				if (log.IsVerboseEnabled())
				{
					var dimensionOptimizations = GetResult();
					var objectOptimizations = DocumentAnalyzer.GetResult();
					LogResults(dimensionOptimizations.Values.AsReadOnly(), objectOptimizations, log);
				}
			}
			catch (Exception exception)
			{
				// Only the message is kept; GetStatusInfo exposes it only while Status is Failed.
				ErrorMessage = exception.Message;
				Status = OptimizationAnalyzerStatus.Failed;

				log.PrintException(exception);
			}
		}

		/// <summary>
		/// Builds one text block listing each dimension suggestion and each object plan, sorted by
		/// name and padded to a common width, and prints it once.
		/// </summary>
		private void LogResults(
			IReadOnlyCollection<SuggestedOptimization> dimensionOptimizations,
			IReadOnlyCollection<ObjectPlanOptimization> objectOptimizations,
			LogWriter log)
		{
			Func<SuggestedOptimization, string> getNameWithType = (dimension) => $"{dimension.DimensionId} ({dimension.SourceType}):";

			var sb = new System.Text.StringBuilder();

			sb.AppendLine($"Optimization analysis results of project \"{Project.Name} ({Project.Id})\":");

			if (dimensionOptimizations != null && dimensionOptimizations.Any())
			{
				sb.AppendLine();
				sb.AppendLine($"Dimensions({dimensionOptimizations.Count}):");

				// Width is the longest "Id (Type):" label plus one, so every label gets at least
				// one trailing dot; labels of 12 and 16 characters are both padded to 17.
				int longestNameWithType = dimensionOptimizations.Max(dimension => getNameWithType(dimension).Length) + 1;

				var sortedDimensions = dimensionOptimizations.OrderBy(d => d.DimensionId);

				foreach (var dimension in sortedDimensions)
				{
					string nameString = getNameWithType(dimension).PadRight(longestNameWithType, '.');
					// A positive dictionary size is listed as an extra conversion, such as
					// Dictionary[40].
					var hasDictionary = dimension.DictionarySize > 0 ? new[] { $"Dictionary[{dimension.DictionarySize}]" } : Enumerable.Empty<string>();

					var possibleConversions = string.Join(", ", dimension.DimensionTypes.Select(type => type.ToString()).Concat(hasDictionary));

					var logString = $"{nameString} Values = {dimension.DistinctValuesCount}, AvgLength = {dimension.AverageFieldLength}," +
										$"{(dimension.IsNotNullable ? "" : " NULLABLE,")}" +
										$" PossibleConversions = {{ {possibleConversions} }}";

					sb.AppendLine(logString);
				}
			}
			else
			{
				sb.AppendLine("No dimensions were analyzed.");
			}

			if (objectOptimizations != null && objectOptimizations.Any())
			{
				sb.AppendLine();
				sb.AppendLine($"Objects({objectOptimizations.Count}):");

				// Plus one for the colon appended before padding with spaces.
				int longestObjectName = objectOptimizations.Max(optimization => optimization.DocumentReference.DocumentName.Length) + 1;

				var sortedObjects = objectOptimizations.OrderBy(o => o.DocumentReference.DocumentName);
				foreach (var objectPlan in sortedObjects)
				{
					var logString = $"{(objectPlan.DocumentReference.DocumentName + ":").PadRight(longestObjectName)} RowCount = {objectPlan.RowsCount}";
					sb.AppendLine(logString);

					foreach (var ranges in objectPlan.DateRanges)
					{
						sb.AppendLine($"  {ranges.DimensionId} = [{ranges.MinDate} - {ranges.MaxDate}]");
					}
				}
			}
			else
			{
				sb.AppendLine("No objects were analyzed.");
			}

			log.Print(sb.ToString());
		}

		public Dictionary<string, SuggestedOptimization> GetResult()
		{
			// Analyzers that return null offer no suggestion and are left out; ToDictionary throws
			// if two analyzers report the same dimension key.
			var conversions = Analyzers.Values
				.	Select(value => new { value, conversions = value.GetSuggestedOptimization() })
				.Where(a => a.conversions != null)
				.Select(a => Pair.Create(a.value.Dimension.Key, a.conversions));

			return conversions.ToDictionary(g => g.Key, g => g.Value);
		}

		public OptimizationAnalysisStatusInfo GetStatusInfo()
		{
			// Status is read once, so the error message and both result sets are chosen from the
			// same value even if the analysis changes it meanwhile.
			var status = Status;

			var statusInfo = new OptimizationAnalysisStatusInfo
			{
				Status = status,
				AllCount = AnalysisCount,
				AnalyzedCount = AnalyzedCount,
				ErrorMessage = status == OptimizationAnalyzerStatus.Failed ? ErrorMessage : string.Empty
			};

			Sequence.Add(statusInfo.Optimizations,
				status == OptimizationAnalyzerStatus.Finished
					? GetResult()
					: Enumerable.Empty<KeyValuePair<string, SuggestedOptimization>>());

			statusInfo.ObjectPlans = status == OptimizationAnalyzerStatus.Finished
				? DocumentAnalyzer.GetResult()
				: Array.Empty<ObjectPlanOptimization>();

			return statusInfo;
		}

		/// <summary>
		/// Collects every object kind that holds dimensions. Metrics whose parent is a metric pool
		/// are left out while the pools themselves are included, and anything whose
		/// StoreDataToDatabase is false is dropped.
		/// </summary>
		private IEnumerable<IDimensionItemsHolder> GetAnalyzableObjects()
		{
			var records = Project.Records.GetAll();
			var metricPools = Project.MetricPools.GetAll();
			HashSet<Guid> poolsIds = metricPools.Select(pool => pool.Id).ToHashSet();
			var metrics = Project.Metrics.GetAll().Where(metric => !poolsIds.Contains(metric.ParentId));
			var processes = Project.Processes.GetAll();
			var translationTables = Project.TranslationTables.GetAll();

			return records.Cast<IDimensionItemsHolder>()
				.Concat(metrics)
				.Concat(metricPools)
				.Concat(processes)
				.Concat(translationTables)
				.Where(holder => holder.StoreDataToDatabase);
		}

		/// <summary>
		/// Returns the cached analyzer for the key or creates and caches one, so the first
		/// document's metadata decides the analyzer type for that key.
		/// </summary>
		private IDimensionAnalyzer GetAnalyzer(DimensionMetadata dimension)
		{
			if (dimension == null)
			{
				throw new ArgumentNullException(nameof(dimension));
			}

			if (!Analyzers.TryGetValue(dimension.Key, out var analyzer))
			{
				analyzer = CreateAnalyzer(dimension);

				Analyzers.Add(dimension.Key, analyzer);
			}

			return analyzer;
		}

		private IDimensionAnalyzer CreateAnalyzer(DimensionMetadata dimension)
		{
			if (dimension == null)
			{
				throw new ArgumentNullException(nameof(dimension));
			}

			// EnumString shares the string analyzer; any other unlisted kind gets a
			// FakeDimensionAnalyzer, which is not given this analyzer.
			switch (dimension.Type.Kind)
			{
				case ETypeKind.Int:
					return new IntDimensionAnalyzer(dimension, this);
				case ETypeKind.Float:
					return new DoubleDimensionAnalyzer(dimension, this);
				case ETypeKind.String:
				case ETypeKind.EnumString:
					return new StringDimensionAnalyzer(dimension, this);
				case ETypeKind.Bool:
					return new BooleanDimensionAnalyzer(dimension, this);
				case ETypeKind.DateTime:
					return new DateTimeDimensionAnalyzer(dimension, this);
				case ETypeKind.Guid:
					return new GuidDimensionAnalyzer(dimension, this);
				case ETypeKind.Binary:
					return new BinaryDimensionAnalyzer(dimension, this);
				default:
					return new FakeDimensionAnalyzer(dimension);
			}
		}
	}
}
