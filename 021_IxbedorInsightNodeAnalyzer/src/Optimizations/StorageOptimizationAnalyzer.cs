/*
 * Runs a two-phase storage analysis over a project's stored objects. In the first phase, each
 * selected dimension of each stored document gets its own query, and the rows are streamed into an
 * analyzer that is shared per dimension key. In the second phase, the remaining documents are
 * passed to a DocumentAnalyzer. Status is read and written under a lock so GetStatusInfo can be
 * polled while StartAnalysis runs, and AnalysisCount and AnalyzedCount report progress. Results
 * are exposed only once the run reaches Finished; any exception is caught and recorded as Failed
 * together with its message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.DocumentModels.Nodes;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataProcessing.Nodes;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    using System.Linq.Expressions;

    using IxbeDor.Insight.DataDefs.DocumentModels;

    /// <summary>
    /// A single instance holds the state of one analysis: the cached dimension analyzers, the
    /// progress counters, the status and the DocumentAnalyzer built by the last run.
    /// </summary>
    internal sealed class StorageOptimizationAnalyzer
    {
        private OptimizationAnalyzerStatus _status;
        /// <summary>
        /// Lock object used only by the Status property.
        /// </summary>
        private object SyncObject = new object();

        public StorageOptimizationAnalyzer(Project project, AnalyzerConfig config)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Fixed at construction; every analyzer made by CreateAnalyzer except
            // FakeDimensionAnalyzer receives this instance.
            MaxDictionarySize = 65535;
            Project = project;
            Analyzers = new Dictionary<string, IDimensionAnalyzer>();
            // These keys are subtracted from the requested dimensions in StartAnalysis, so they
            // are never queried even if asked for.
            IgnoredDimensions = new List<string>
                                    {
                                        "Item Id", "Start date",
                                        "End date"
                                    };
            // The cast truncates the timeout to whole seconds, e.g. 90.7 seconds becomes 90.
            QueryExecutor = new OptimizationExecutor(project, (int)config.QueryTimeout.TotalSeconds);
            // Because Status starts as Started, IsActive is already true before StartAnalysis is
            // called.
            Status = OptimizationAnalyzerStatus.Started;
        }

        public int MaxDictionarySize { get; private set; }

        public bool IsActive
        {
            get
            {
                return Status == OptimizationAnalyzerStatus.Started;
            }
        }

        private Project Project { get; set; }

        /// <summary>
        /// Keyed by dimension key and shared across documents, so rows of the same dimension from
        /// several documents accumulate in one analyzer.
        /// </summary>
        private IDictionary<string, IDimensionAnalyzer> Analyzers { get; set; }

        private IList<string> IgnoredDimensions { get; set; }

        /// <summary>
        /// Total work units: one per (document, dimension) pair in phase one plus one per document
        /// in phase two.
        /// </summary>
        private int AnalysisCount { get; set; }

        private int AnalyzedCount { get; set; }

        private string ErrorMessage { get; set; }

        private DocumentAnalyzer DocumentAnalyzer { get; set; }

        private OptimizationExecutor QueryExecutor { get; set; }

        /// <summary>
        /// Both the getter and the setter take SyncObject, so a poller never sees a partly written
        /// value.
        /// </summary>
        private OptimizationAnalyzerStatus Status
        {
            get
            {
                lock (SyncObject)
                {
                    return _status;
                }
            }
            set
            {
                lock (SyncObject)
                {
                    _status = value;
                }
            }
        }

        /// <summary>
        /// A null or empty filterObjects means all stored objects; analyzedObjects lists documents
        /// to skip in phase two, and an empty set skips none. Both dimensions and analyzedObjects
        /// must be non-null.
        /// </summary>
        public void StartAnalysis(
                                  IEnumerable<string> dimensions,
                                  IEnumerable<Guid> filterObjects,
                                  IEnumerable<Guid> analyzedObjects,
                                  DateTimeRange? interval = null,
                                  CancellationToken cancellationToken = default(CancellationToken),
                                  LogWriter log = null)
        {
            if (dimensions == null)
            {
                throw new ArgumentNullException("dimensions");
            }

            if (analyzedObjects == null)
            {
                throw new ArgumentNullException("analyzedObjects");
            }

            try
            {
                using (log.Begin("Suggesting dimension optimization"))
                {
                    // Reset to Started so that a repeated call is reported as running again.
                    Status = OptimizationAnalyzerStatus.Started;
                    var objectSet = new HashSet<Guid>(filterObjects ?? Enumerable.Empty<Guid>());
                    var dimensionsSet = new HashSet<string>(dimensions.Except(this.IgnoredDimensions));
                    var analyzedSet = new HashSet<Guid>(analyzedObjects);

                    // First Analysis Dictionaries.
                    var documents = GetAnalyzableObjects()
                        .Where(document => !objectSet.Any() || objectSet.Contains(document.Id))
                        .ToList();
                    // Objects of type RecordWithSession are dropped here, and each remaining
                    // document is paired with every one of its dimensions whose key survived the
                    // ignore filter. For example, two records that both have "Region" produce two
                    // pairs, and both feed the same analyzer.
                    var allDimensions =
                            documents.Select(document => new { document, objectId = ObjectId.Create(document) })
                                     .Where(d => d.objectId.ObjectType != ObjectType.RecordWithSession)
                                     .SelectMany(
                                                 d => d.document.Dimensions(),
                                                 (d, dimensionMetadata) => new { d, dimensionMetadata })
                                                .Where(d => dimensionsSet.Contains(d.dimensionMetadata.Key))
                                                .Select(d => new { Document = d.d.document, DimensionMetadata = d.dimensionMetadata });
                    // Materialized so its Count can be added to AnalysisCount before any query
                    // runs.
                    var dimensionAnalysis = allDimensions.ToList();

                    // Built from the full filtered list, so RecordWithSession objects excluded
                    // from phase one can still be analyzed here.
                    var allDocuments = documents.Where(
                                                       document => !analyzedSet.Any() || !analyzedSet.Contains(document.Id))
                                              .ToList();

                    // For example, 3 dimension pairs and 2 documents give 5.
                    AnalysisCount = dimensionAnalysis.Count + allDocuments.Count;
                    foreach (var item in dimensionAnalysis)
                    {
                        // Cancellation is checked before each pair, each row and each document. It
                        // returns without setting Finished, so GetStatusInfo then returns empty
                        // results and the verbose log is skipped.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            Status = OptimizationAnalyzerStatus.Canceled;
                            return;
                        }

                        var analyzer = GetAnalyzer(item.DimensionMetadata);
                        var document = item.Document;
                        // Processes supply StepDBName; any other document must implement IDBName,
                        // otherwise the cast throws and the outer catch marks the run Failed.
                        var dbName = document is Process ? ((Process)document).StepDBName : ((IDBName)document).DBName;
                        var query = AnalyzerQueryBuilder.GetDimensionAnalysisQuery(
                                                                                   document,
                                                                                   dbName,
                                                                                   item.DimensionMetadata,
                                                                                   interval);
                        // Rows are streamed into the analyzer one at a time and never collected
                        // into a list.
                        foreach (IDataRecord row in this.QueryExecutor.GetRows(query, log))
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                Status = OptimizationAnalyzerStatus.Canceled;
                                return;
                            }

                            analyzer.AnalyzeRow(row);
                        }

                        // A pair counts as analyzed only after all of its rows have been consumed.
                        AnalyzedCount++;
                    }

                    // Created only after phase one and sharing the same QueryExecutor;
                    // GetStatusInfo reads it only when the run is Finished, which is set after
                    // this point.
                    this.DocumentAnalyzer = new DocumentAnalyzer(Project, this.QueryExecutor);

                    foreach (var document in allDocuments)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            Status = OptimizationAnalyzerStatus.Canceled;
                            return;
                        }

                        this.DocumentAnalyzer.Analyze(document, log);
                        AnalyzedCount++;
                    }

                    // Reached only when both loops complete without cancellation or exception.
                    Status = OptimizationAnalyzerStatus.Finished;
                }

                // Runs after the logging scope has closed and only on a Finished run, since
                // cancellation returns earlier. An exception thrown here is still caught and turns
                // the status into Failed.
                if (log.IsVerboseEnabled())
                {
                    var dimensionOptimizations = GetResult();
                    var objectOptimizations = this.DocumentAnalyzer.GetResult();
                    LogResults(dimensionOptimizations.Values.AsReadOnly(), objectOptimizations, log);
                }
            }
            catch (Exception e)
            {
                // GetStatusInfo exposes this message only while Status is Failed.
                ErrorMessage = e.Message;
                Status = OptimizationAnalyzerStatus.Failed;
                log.PrintException(e);
            }
        }

        /// <summary>
        /// Builds a single text block: a project header, then one line per dimension sorted by
        /// DimensionId, then one line per object sorted by name followed by its date ranges. Each
        /// empty section is replaced by a "No ... were analyzed" line.
        /// </summary>
        private void LogResults(IReadOnlyCollection<SuggestedOptimization> dimensionOptimizations, IReadOnlyCollection<ObjectPlanOptimization> objectOptimizations, LogWriter log)
        {
            Func<SuggestedOptimization, string> getNameWithType = dimension => $"{dimension.DimensionId} ({dimension.SourceType}):";

            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(string.Format("Optimization analysis results of project \"{0} ({1})\":", Project.Name, Project.Id));

            if (dimensionOptimizations != null && dimensionOptimizations.Any())
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(string.Format("Dimensions({0}):", dimensionOptimizations.Count));

                // Column width is the longest label plus one, so every label gets at least one
                // dot. For example, with "Region (Y):" (11 chars) the width is 12, and "A (X):" is
                // padded with six dots.
                var dimensionNameWithTypeLength = dimensionOptimizations.Max(dimension => getNameWithType(dimension).Length) + 1;
                foreach (var dimension in dimensionOptimizations.OrderBy(d => d.DimensionId))
                {
                    var dimensionNameWithType = getNameWithType(dimension).PadRight(dimensionNameWithTypeLength, '.');
                    // A dictionary entry is listed only when DictionarySize is positive, and it is
                    // appended after the type names.
                    var dictionary = dimension.DictionarySize > 0
                                         ? new[] { $"Dictionary[{dimension.DictionarySize}]" }.AsEnumerable()
                                         : Enumerable.Empty<string>();
                    var types = string.Join(", ", dimension.DimensionTypes.Select(type => type.ToString()).Concat(dictionary));
                    // The NULLABLE marker is written only when IsNotNullable is false.
                    var dimensionLine = $"{dimensionNameWithType} Values = {dimension.DistinctValuesCount}, AvgLength = {dimension.AverageFieldLength}," +
                        $"{(dimension.IsNotNullable ? "" : " NULLABLE,")}" +$" PossibleConversions = {{ {types} }}";
                    stringBuilder.AppendLine(dimensionLine);
                }
            }
            else
            {
                stringBuilder.AppendLine("No dimensions were analyzed.");
            }

            if (objectOptimizations != null && objectOptimizations.Any())
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(string.Format("Objects({0}):", objectOptimizations.Count));

                // Width is the longest name plus one for the colon, so the longest label gets no
                // extra padding.
                var objectNameLength = objectOptimizations.Max(obj => obj.DocumentReference.DocumentName.Length) + 1;
                foreach (var objectInfo in objectOptimizations.OrderBy(o => o.DocumentReference.DocumentName))
                {
                    var objectNameWithType = $"{objectInfo.DocumentReference.DocumentName}:".PadRight(objectNameLength, ' ');
                    var objectLine = $"{objectNameWithType} RowCount = {objectInfo.RowsCount}";
                    stringBuilder.AppendLine(objectLine);
                    foreach (var dimensionRange in objectInfo.DateRanges)
                    {
                        stringBuilder.AppendLine($"  {dimensionRange.DimensionId} = [{dimensionRange.MinDate} - {dimensionRange.MaxDate}]");
                    }
                }
            }
            else
            {
                stringBuilder.AppendLine("No objects were analyzed.");
            }

            log.Print(stringBuilder.ToString());
        }

        /// <summary>
        /// Calls GetSuggestedOptimization on every cached analyzer each time and keeps only the
        /// non-null suggestions, keyed by the analyzer's dimension key.
        /// </summary>
        public Dictionary<string, SuggestedOptimization> GetResult()
        {
            return
                Analyzers.Values.Select(value => new { value, conversions = value.GetSuggestedOptimization() })
                         .Where(d => d.conversions != null)
                         .Select(d => Pair.Create(d.value.Dimension.Key, d.conversions))
                         .ToDictionary();
        }

        /// <summary>
        /// Status is read once so that ErrorMessage, Optimizations and ObjectPlans all follow the
        /// same state even if the run changes it meanwhile. The counters are read outside the lock.
        /// </summary>
        public OptimizationAnalysisStatusInfo GetStatusInfo()
        {
            var status = Status;
            return new OptimizationAnalysisStatusInfo
                       {
                           Status = status, 
                           AllCount = AnalysisCount, 
                           AnalyzedCount = AnalyzedCount, 
                           ErrorMessage = status == OptimizationAnalyzerStatus.Failed
                                              ? ErrorMessage
                                              : string.Empty, 
                           Optimizations = status == OptimizationAnalyzerStatus.Finished
                                               ? this.GetResult()
                                               : new Dictionary<string, SuggestedOptimization>(), 
                           ObjectPlans = status == OptimizationAnalyzerStatus.Finished
                                             ? this.DocumentAnalyzer.GetResult()
                                             : new ObjectPlanOptimization[0]
                       };

        }

        /// <summary>
        /// Gathers records, metrics whose ParentId is not a pool id, the pools themselves,
        /// processes and translation tables, then keeps only those with StoreDataToDatabase set.
        /// Metrics inside a pool are therefore represented only by their pool.
        /// </summary>
        private IEnumerable<IDimensionItemsHolder> GetAnalyzableObjects()
        {
            var records = Project.Records.GetAll();
            var pools = Project.MetricPools.GetAll();
            var poolsIds = pools.Select(pool => pool.Id).ToHashSet();
            var metrics = Project.Metrics.GetAll().Where(metric => !poolsIds.Contains(metric.ParentId));
            var processes = Project.Processes.GetAll();
            var translationTables = Project.TranslationTables.GetAll();
            var allInOne = records.Cast<IDimensionItemsHolder>()
                                  .Concat(metrics)
                                  .Concat(pools)
                                  .Concat(processes)
                                  .Concat(translationTables);
            return allInOne.Where(obj => obj.StoreDataToDatabase);
        }

        /// <summary>
        /// Creates an analyzer lazily on the first use of a dimension key and returns the cached
        /// one afterwards, so the first dimension seen for a key decides the analyzer type.
        /// </summary>
        private IDimensionAnalyzer GetAnalyzer(DimensionMetadata dimension)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException("dimension");
            }

            IDimensionAnalyzer analyzer;
            if (!Analyzers.TryGetValue(dimension.Key, out analyzer))
            {
                analyzer = CreateAnalyzer(dimension);
                Analyzers.Add(dimension.Key, analyzer);
            }

            return analyzer;
        }

        /// <summary>
        /// The analyzer is chosen by the dimension's type kind. Enum shares the string analyzer,
        /// and any unlisted kind gets a FakeDimensionAnalyzer, the only one built without a
        /// reference back to this instance.
        /// </summary>
        private IDimensionAnalyzer CreateAnalyzer(DimensionMetadata dimension)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException("dimension");
            }

            switch (dimension.Type.Kind)
            {
                case ETypeKind.Integer:
                    return new IntDimensionAnalyzer(dimension, this);
                case ETypeKind.Double:
                    return new DoubleDimensionAnalyzer(dimension, this);
                case ETypeKind.String:
                case ETypeKind.Enum: // For simplicity all enums converts to string
                    return new StringDimensionAnalyzer(dimension, this);
                case ETypeKind.Boolean:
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

    /// <summary>
    /// Started is also the initial state and the state during a rerun; the other three are end
    /// states set by StartAnalysis.
    /// </summary>
    public enum OptimizationAnalyzerStatus
    {
        Started, 
        Finished, 
        Canceled, 
        Failed
    }

    /// <summary>
    /// A progress snapshot from GetStatusInfo. Optimizations and ObjectPlans are empty unless
    /// Status is Finished, and ErrorMessage is empty unless Status is Failed.
    /// </summary>
    public sealed class OptimizationAnalysisStatusInfo
    {
        public int AllCount { get; set; }

        public int AnalyzedCount { get; set; }

        public string ErrorMessage { get; set; }

        public OptimizationAnalyzerStatus Status { get; set; }
        
        public IDictionary<string, SuggestedOptimization> Optimizations { get; set; }

        public ObjectPlanOptimization [] ObjectPlans { get; set; }
    }
}
