using System;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager.Readers;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing.R;
using DataSource = IxbeDor.Insight.DataDefs.DocumentModels.DataSource;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ReadersDataLoader
    {
        private static readonly LogWriter Log = LogWriter.Create(typeof (ReadersDataLoader));

        public static ExecuteResult TryLoadRecordData(Project project, ExecuteRequest request)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Rejection returns null rather than throwing, so callers fall back to the other
            // loading path. Records that are not a RecordDocument are rejected the same way.
            if (!CanBeCalculatedByReaders(request))
            {
                return null;
            }

            var record = request.Record as RecordDocument;
            if (record == null)
            {
                return null;
            }

            // The record is deep-cloned before StorageSettings is cleared, so the caller's record
            // keeps its storage settings. Clearing them on the clone means the load does not pick
            // up the record's own stored output settings.
            record = record.DeepCloneOrNull();
            record.StorageSettings = null;

            var dataQuery = record.DBMapping.QueryDescription;
            // Only the first part description is read, and a missing query description leaves it
            // null.
            var partDescription = (dataQuery != null) ? dataQuery.PartDescriptions.FirstOrDefault() : null;
            const SingleQueryOptimizationMode mode = SingleQueryOptimizationMode.Single;

            // Every record item becomes a non-mandatory series column, in the record's item order.
            var influentialDimensions = record
                .Items.Select(item => GenerateColumnAggregationForDimension(item.Id))
                .ToReadOnlyList();

            var parameters = new ReaderParameters(project.SourceId, record: record.ObjectId())
            {
                Series = influentialDimensions,
                SingleQueryOptimizationMode = mode,
                DisplayRecordsOnLatestLevel = true,
                TimeInterval = request.Interval,
                Paging = ((partDescription?.IsUseTop) == true)
                    ? new PagingOptions(0, partDescription.Top)
                    : new PagingOptions()
            };

            // The record being loaded is excluded from the on-demand tables passed to the writer.
            var onDemandTables = request.OnDemandTables.ExcludeDocument(record);

            var resultWriter = new RecordResultWriter(Log);
            return resultWriter.LoadDataToTable(parameters, project, record, request.TableName, request.BatchId, onDemandTables);
        }

        private static DateTimeInterval GetInterval(ExecuteRequest request)
        {
            var interval = request.Interval;
            // Infinite bounds are moved one tick inside the infinity markers, so the interval
            // holds concrete dates rather than the sentinel values.
            var from = (interval.IsFromInfinity) ? DateTimeInterval.InfinityFrom.AddTicks(1) : interval.From;
            var to = (interval.IsToInfinity) ? DateTimeInterval.InfinityTo.AddTicks(-1) : interval.To;

            var dateTimeInterval = new DateTimeInterval(from, to);
            return dateTimeInterval;
        }

        internal static ColumnAggregation GenerateColumnAggregationForDimension(string dimensionId)
        {
            return new ColumnAggregation(dimensionId) { IsMandatory = false };
        }

        public static bool CanBeCalculatedByReaders(ExecuteRequest request)
        {
            string reason;

            // The checks short-circuit in this order, so the reason logged is the first check that
            // matched. Reordering them changes which reason is reported but not the result.
            if (HasTimeShifts(request, out reason) ||
                HasConnectionId(request, out reason) ||
                HasDirectExpressionFilters(request, out reason) ||
                HasTypeConversion(request, out reason) ||
                HasTablesFromDifferentDatabases(request, out reason) ||
                HasMultipleDimensionsWithTheSameSource(request, out reason) ||
                HasRFunction(request, out reason) ||
                HasLikeExpression(request, out reason) ||
                HasNotTestedProviders(request, out reason) ||
                HasOrderByFields(request, out reason)
                    )
            {
                // The logged reason comes from the check that returned true. Each check sets its
                // reason before evaluating, so the text always names the failing check.
                Log.Print("Filter {0}. Old algorithm was used for Record: {1} ({2})", reason, request.Record.Name, request.Record.Id);
                return false;
            }

            return true;
        }

        private static bool HasConnectionId(ExecuteRequest request, out string reason)
        {
            reason = "HasConnectionId";
            // Any explicit connection id routes the request to the other loading path.
            return request.ConnectionId != null;
        }

        private static bool HasTimeShifts(ExecuteRequest request, out string reason)
        {
            reason = "HasTimeShifts";
            // A non-zero shift on the request or on any source rejects the record.
            return request != null
                ? request.TimeShift != 0 || request.Record.AllSources().Any(source => source.GetDataSource().TimeShift != 0)
                : false;
        }

        private static bool HasTypeConversion(ExecuteRequest request, out string reason)
        {
            bool isConversionTested( DataSource dataSource )
            {
                // A null data source switches on null and falls through to false, so an unknown
                // source counts as untested.
                switch (dataSource?.Connection.DatabaseType)
                {
                    case DBCore.EDatabaseType.MS_SQL_Server:
                    case DBCore.EDatabaseType.SnappyData:
                    case DBCore.EDatabaseType.Denodo:
                        return true; 
                }

                return false;
            };

            reason = "HasTypeConversion";
            var record = request.Record;
            foreach (var dimension in record.Items)
            {
                var dataType = dimension.MetaType().Kind;
                var element = record.DBMapping.FindMappedElement(dimension).FirstOrDefault();
                var sourceType = element?.Item1.Type;
                var dataSource = element?.Item3.GetDataSource();

                // A mismatch only rejects the record when the mapped type is known. An unmapped
                // dimension, where sourceType has no value, never causes rejection.
                if (sourceType.HasValue && sourceType != dataType && !isConversionTested(dataSource))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool HasDirectExpressionFilters(ExecuteRequest request, out string reason)
        {
            reason = "HasDirectExpressionFilters";
            return request.Record.AllSources().Any(source => CheckForDirectExpression(source.DataFilter));
        }

        private static bool HasTablesFromDifferentDatabases(ExecuteRequest request, out string reason)
        {
            reason = "HasTablesFromDifferentDatabases";
            var connections = GetAllConnections(request).ToList();
            // With no table-backed sources there is nothing to compare, so the record is not
            // rejected.
            if (connections.Count == 0)
            {
                return false;
            }

            var firstConnection = connections[0];

            // Every connection is compared against the first one, not pairwise. The record passes
            // only if the first connection can share a single query with each of the others,
            // including itself.
            return !connections.All(connection => firstConnection.CanMakeSingleQuery(connection));
        }

        private static bool HasMultipleDimensionsWithTheSameSource(ExecuteRequest request, out string reason)
        {
            reason = "HasMultipleDimensionsWithTheSameSource";
            // Rejects a source when two or more of its links use the same SourceField. For
            // example, links on fields A, A and B give group counts 2 and 1, so the record is
            // rejected.
            return request.Record
                .AllSources()
                .Select(
                    source =>
                        source.Links.GroupBy(link => link.SourceField)
                            .Select(item => item.Count()))
                .Any(groups => groups.Any(item => item > 1));
        }

        private static bool HasRFunction(ExecuteRequest request, out string reason)
        {
            reason = "HasRFunction";
            return request.Record.HasRFunctions();
        }

        private static bool HasExternalConnections(ExecuteRequest request, Project project, out string reason)
        {
            reason = "HasExternalConnections";
            var connections = GetAllConnections(request).ToList();
            if (connections.Count == 0)
            {
                return false;
            }

            return !connections.All(connection => project.DeployConnection.CanMakeSingleQuery(connection));
        }

        private static bool HasConcatStringsExpression(ExecuteRequest request, out string reason)
        {
            reason = "HasConcatStringsExpression";
            return
                request.Record.AllSources()
                    .SelectMany(source => source.DerivedFields, (source, field) => field)
                    .Any(item =>
                        CheckForFunctionCall(item.TransformationExpression, "CONCAT_STRINGS") ||
                        CheckForFunctionCall(item.TransformationExpression, "COALESCE"));
        }

        private static bool HasLikeExpression(ExecuteRequest request, out string reason)
        {
            reason = "HasLikeExpression";
            return request.Record.AllSources().Any(source => CheckForFunctionCall(source.DataFilter, "LIKE"));
        }

        private static bool HasNotTestedProviders(ExecuteRequest request, out string reason)
        {
            reason = "HasNotTestedProviders";
            var connections = GetAllConnections(request).ToList();
            if (connections.Count == 0)
            {
                return false;
            }

            // Each connection must be one of the listed database types. A single other type
            // rejects the whole record.
            return !connections.All(connection =>
                    connection.DatabaseType == DBCore.EDatabaseType.MS_SQL_Server ||
                    connection.DatabaseType == DBCore.EDatabaseType.Denodo ||
                    connection.DatabaseType == DBCore.EDatabaseType.SnappyData ||
                    connection.DatabaseType == DBCore.EDatabaseType.Unknown_Database
                );
        }

        private static bool HasOrderByFields(ExecuteRequest request, out string reason)
        {
            reason = "HasOrderByFields";
            return request.Record.AllSources().Any(source => source.OrderByFields.Any());
        }

        private static bool UseSingeConnection(ExecuteRequest request, out string reason)
        {
            reason = "UseSingeConnection";
            return !request.CreateNewConnection;
        }

        internal static bool CheckForDirectExpression(BaseStatement statement)
        {
            // A missing filter or expression counts as containing no match.
            if (statement == null)
            {
                return false;
            }

            var hasDirectExpression = false;
            var visitor = new StatementVisitor
            {
                DirectExpressionAction = direct =>
                {
                    var value = direct.ToString();
                    // Only direct expressions whose text is wrapped in angle brackets count, for
                    // example "<...>". Any other direct expression is allowed through.
                    if (value.StartsWith("<", StringComparison.OrdinalIgnoreCase) && value.EndsWith(">", StringComparison.OrdinalIgnoreCase))
                    {
                        hasDirectExpression = true;
                    }
                },
            };
            visitor.Visit(statement);
            return hasDirectExpression;
        }

        private static bool CheckForFunctionCall(BaseStatement statement, string functionName)
        {
            if (statement == null)
            {
                return false;
            }

            var hasExpression = false;
            var visitor = new StatementVisitor
            {
                SqlFunctionAction = function =>
                {
                    // Function names are matched ignoring case, so "like" and "LIKE" both count.
                    if (string.Equals(function.Name, functionName, StringComparison.OrdinalIgnoreCase))
                    {
                        hasExpression = true;
                    }
                },
            };
            visitor.Visit(statement);
            return hasExpression;
        }

        private static System.Collections.Generic.IEnumerable<DBCore.ConnectionInformation> GetAllConnections(ExecuteRequest request)
        {
            // Only sources whose document is a DataSourceTable contribute connections. One data
            // source can add several connections, one per container.
            return request.Record.AllSources()
                .Select(source => new {source, dataSourceTable = source.SourceDocument.Document as DataSourceTable})
                .Where(a => a.dataSourceTable != null)
                .Select(a => new {a.source, dataSource = a.source.GetDataSource()})
                .SelectMany(a => a.dataSource.Connections, (a, container) => container.Connection);
        }
    }
}
