/*
 * Answers a request for one project object (a metric, a record set or a translation table) with a
 * table of column names and object-array rows. GetResult reads the caller's Session from the
 * current authorization context and validates the arguments against that user's projects and the
 * object's dimensions, producing a Project and ReaderParameters. It then runs the query through
 * the shared data processing service and flattens the result. Bad arguments fail with
 * WebFaultException carrying 400 or 404, and a missing principal fails with 500.
 */
using Ixbedor.Insight.MetricsMartData;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Queries;
using WcfDataService.Code;
using WcfDataService.Code.Security;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService
{
    /// <summary>
    /// ASP.NET compatibility is required, so the host must enable it or the service will not open;
    /// the single instance mode means one object serves every call, and the class keeps no fields
    /// of its own.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ServiceBehavior(Namespace = "urn:ixbedor:insight:metrics-mart", InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class MetricsMartDataService : IMetricsMartDataService
    {
        private ServiceProvider ServiceProvider
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return ServiceProvider.Instance; }
        }

        /// <summary>
        /// A null or empty columns list selects every dimension of the object; from and to bound
        /// the time condition, and filters with the same name are merged.
        /// </summary>
        public MetricsMartResult GetResult([ProjectName] string projectName, string objectType, string objectName, string[] columns = null, DateTime? from = null, DateTime? to = null, FilterParam[] filters = null)
        {
            // Get session object
            var session = GetSession();

            // Create reader parameters
            var tuple = CreateReaderParameters(session, projectName, objectType, objectName, columns, from, to, filters);

            // The same Project that produced the parameters is passed on, because the query and
            // its log entry are built against it.
            var result = CreateResult(session, tuple.Item1, tuple.Item2, ServiceProvider.DataProcessingService);

            return result;
        }

        private Session GetSession()
        {
            // Without a "Principal" entry in the authorization context there is no user to check
            // projects against, so the call stops with 500 rather than a client error.
            if (ServiceSecurityContext.Current == null
                || ServiceSecurityContext.Current.AuthorizationContext == null
                || !ServiceSecurityContext.Current.AuthorizationContext.Properties.ContainsKey("Principal"))
            {
                throw new WebFaultException(HttpStatusCode.InternalServerError);
            }

            // The cast throws InvalidCastException if the entry holds something other than a
            // Session.
            return (Session)(ServiceSecurityContext.Current.AuthorizationContext.Properties["Principal"]);
        }

        /// <summary>
        /// Metrics get one drill-down per selected column (time keys become time drill-downs) and a
        /// single metric aggregation. Records get one aggregation per column, and translation
        /// tables get one aggregation tied to the table id. Filters are grouped by name into one In
        /// filter of distinct values, e.g. Region [A,B] and Region [B,C] become Region In(A,B,C).
        /// </summary>
        private static Tuple<Project, ReaderParameters> CreateReaderParameters(Session session, string projectName, string objectType, string objectName, string[] columns = null, DateTime? from = null, DateTime? to = null, FilterParam[] filters = null)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            // Matching ignores case, so "metrics" or "RECORDS" are accepted; the three names
            // differ, so at most one flag is true.
            var isMetric = string.Equals(objectType, "Metrics", StringComparison.OrdinalIgnoreCase);
            var isRecord = string.Equals(objectType, "Records", StringComparison.OrdinalIgnoreCase);
            var isTranslation = string.Equals(objectType, "Translations", StringComparison.OrdinalIgnoreCase);

            // Check is object type valid
            if (!isMetric && !isRecord && !isTranslation)
            {
                var message = string.Format("Invalid \"objectType\" parameter value: should be one of \"{0}\".",
                    string.Join("\", \"", @"Records", @"Metrics", @"Translations"));
                throw new WebFaultException<string>(message, HttpStatusCode.BadRequest);
            }

            // Check columns parameter for translation
            if (isTranslation && columns != null && columns.Any())
            {
                // Translation queries build their own single series, so any explicit column list
                // is rejected.
                var message = string.Format("Parameter \"columns\" for a translation table does not supported.", objectType);
                throw new WebFaultException<string>(message, HttpStatusCode.BadRequest);
            }

            // This is an exact, case-sensitive name match over the session user's own projects,
            // and any miss is reported as 404.
            var projectDef = session.User.Projects.Find(item => item.Name == projectName);
            if (projectDef == null)
            {
                var message = string.Format("Project \"{0}\" is not found or you does not have permissions to an access to it.",
                    projectName);
                throw new WebFaultException<string>(message, HttpStatusCode.NotFound);
            }

            var project = ServiceProvider.Instance.GetProject(projectDef.Id, session);
            var docs = project.Documents;

            // Find requested document
            IIdentifiable document = !isRecord ? !isMetric ? project.TranslationTables.Find(objectName) : (IIdentifiable)project.Metrics.Find(objectName) : project.Records.Find(objectName);
            // The preceding conditional searches Records, then Metrics, otherwise
            // TranslationTables, looking up objectName only in the collection named by objectType.
            if (document == null)
            {
                var message = string.Format("Document \"{0}\" ({1}) is not found in project \"{2}\".",
                    objectName, objectType, projectName);
                throw new WebFaultException<string>(message, HttpStatusCode.NotFound);
            }

            // Prepare list of columns
            var holder = (IDimensionItemsHolder)document;
            // Metrics take their columns from their browsable dimensions, while other objects use
            // the holder's items. The cast above throws if the document does not implement
            // IDimensionItemsHolder.
            var metric = document as Metric;
            var dims = metric != null ? metric.BrowsableDimensions.ToDimensionItemCollection() : holder.Items;
            IList<string> dimIds;
            if (columns == null || !columns.Any())
            {
                dimIds = dims.Select(item => item.Id).ToList();
            }
            else
            {
                // Caller order is kept, and duplicates are not removed.
                dimIds = new List<string>(dims.Count);
                foreach (var item in columns)
                {
                    // For metrics, a key of TimeDrillDowns is accepted even though it is not a
                    // dimension of the object.
                    if (!dims.Contains(item)
                        && (!isMetric || !ReaderParametersBuilder.TimeDrillDowns.ContainsKey(item)))
                    {
                        var message = string.Format("Dimension \"{0}\" is not found.",
                            item);
                        throw new WebFaultException<string>(message, HttpStatusCode.BadRequest);
                    }

                    dimIds.Add(item);
                }
            }

            // Prepare "Drill Downs" collection
            var drillDowns = isMetric
                ? dimIds.Select(item => !ReaderParametersBuilder.TimeDrillDowns.ContainsKey(item)
                    ? new ColumnScopeDrillDown(item, new ObjectId()) as ColumnDrillDown
                    : new ColumnTimeDrillDown(ReaderParametersBuilder.TimeDrillDowns[item], new ObjectId()))
                : Enumerable.Empty<ColumnDrillDown>();

            // Prepare "Series"
            var series = isMetric
                ? Enumerable.Repeat(new ColumnAggregation(ObjectId.Metric(document), objectName), 1)
                : !isRecord ? (IEnumerable<ColumnAggregation>) (new[] {new ColumnAggregation(objectName) {TranslationTableId = document.Id}}) : dimIds.Select(item => new ColumnAggregation(ObjectId.Record(document), item));

            // Create reader parameters
            var parameters = new ReaderParameters(isMetric || isTranslation)
            {
                ProjectId = project.Id,
                ConnectionInformation = project.GetDeployConnection(session.User),
                IsTranslationTableQuery = isTranslation,
                AllowNullsInDimensionValues = project.ConfigurationSettings.AllowNullsInDimensionValues,
                DisplayRecordsOnLatestLevel = isRecord,
                IsLoggingEnabled = Properties.Settings.Default.IsMetricsMartLoggingEnabled,

                DrillDowns = DrillDownCollections.ToDrillDownCollection(drillDowns).AsReadOnly(),
                Series = series.ToList().AsReadOnly(),
                TimeCondition = DateTimeInterval.Create(from, to),
                CommonFilters = (filters ?? Enumerable.Empty<FilterParam>())
                    .GroupBy(param => param.Name, param => param.Values)
                    .Select(group => new
                    {
                        group,
                        values = group.SelectMany(list => list)
                    })
                    .Select(a => new
                    {
                        a,
                        filter = new[] { FilterValue.In(a.values.Distinct()) }
                    })
                    .Select(a => new
                    {
                        Key = a.a.group.Key,
                        Value = (IList<FilterValue>)a.filter
                    })
                    .ToDictionary(item => item.Key, item => item.Value)
                    .AsReadOnly(),
                UserFilters = ReaderParametersBuilder.FilterUserFilters(session.User.UserProperties.GetUserFilters(), Enumerable.Repeat(holder, 1))
            };

            // The project travels with the parameters because CreateResult needs it to query and
            // to build the log parameter.
            return Tuple.Create(project, parameters);
        }

        private static MetricsMartResult CreateResult(Session session, Project project, ReaderParameters parameters, DataProcessingService dataProcessing)
        {
            if (session == null) throw new ArgumentNullException("session");
            if (project == null) throw new ArgumentNullException("project");
            if (parameters == null) throw new ArgumentNullException("parameters");
            if (dataProcessing == null) throw new ArgumentNullException("dataProcessing");

            // Log database request (if enabled)
            var logParameter = ReaderParametersBuilder.CreateLogParameter(project, session, null, parameters.IsLoggingEnabled);

            // Request data
            var resultTable = dataProcessing.GetValues(parameters, project, logParameter);

            // A translated column is one with a translation table and an empty ObjectId; it
            // produces two output columns, "Item Id" and "Name", instead of its own name.
            bool hasTranslationTable(ReaderColumn item) => item.HasTranslationTable() && item.ObjectId == new ObjectId();
            // Names accumulate in the order of the fillColumnsNames calls, and the row-filling
            // loops below must follow that same order and width.
            var names = new List<string>();
            Action<IEnumerable<ReaderColumn>> fillColumnsNames = columns =>
            {
                foreach (var column in columns)
                {
                    if (hasTranslationTable(column))
                    {
                        names.Add("Item Id");
                        names.Add("Name");
                    }
                    else
                    {
                        names.Add(column.Name);
                    }
                }
            };

            // Example: drill-downs Region (translated) and Year with result Sales give the names
            // Item Id, Name, Year, Sales. A row then fills the cells with the Region value, its
            // translation, the Year value and Sales' Result().
            if (parameters.UseMetricReaders)
            {
                fillColumnsNames.Invoke(parameters.DrillDowns);
                fillColumnsNames.Invoke(parameters.Results);

                var rows = new List<object[]>(resultTable.Rows.Count);
                foreach (var row in resultTable.Rows)
                {
                    // The column cursor restarts for each row, and the array width equals the
                    // number of names, so every slot is filled exactly once.
                    var colIndex = 0;
                    var values = new object[names.Count];

                    for (var initIndex = 0; initIndex < parameters.DrillDowns.Count; initIndex++)
                    {
                        values[colIndex++] = row.DrillDowns[initIndex].Value;
                        // A translated drill-down also fills its "Name" cell, with its translation.
                        if (hasTranslationTable(parameters.DrillDowns[initIndex]))
                        {
                            values[colIndex++] = row.DrillDowns[initIndex].Result();
                        }
                    }

                    // Results are read by the same index as row.Values, so the two lists must stay
                    // aligned.
                    for (var initIndex = 0; initIndex < parameters.Results.Count; initIndex++)
                    {
                        var aggregation = parameters.Results[initIndex];
                        var cell = row.Values[initIndex];
                        if (hasTranslationTable(aggregation))
                        {
                            values[colIndex++] = cell.Value;
                        }
                        // Result() is always written: it is the only cell for a plain aggregation
                        // and the "Name" cell for a translated one.
                        values[colIndex++] = cell.Result();
                    }

                    rows.Add(values);
                }

                return new MetricsMartResult(names, rows);
            }
            else
            {
                // Enumerate column names
                var orderedColumns = parameters.DrillDowns.Cast<ReaderColumn>().Concat(parameters.Results).OrderBy(item => item.Index);
                // On this path drill-downs and results are interleaved by their Index, so the
                // column names follow reader column order rather than drill-downs first.
                fillColumnsNames.Invoke(orderedColumns);

                // Enumerate data rows
                var builder = new RecordMetricsMartDataRowBuilder(parameters);
                var dataRows = builder.GetDataRows(resultTable);
                // Select is deferred, so each row is converted to an array only when the sequence
                // is enumerated.
                var rows = dataRows.Select(item => item.ToArray());

                return new MetricsMartResult(names, rows);
            }
        }
    }
}
