/*
 * Works out the inputs a data reader needs: the column sort order, the logging setup, and the set
 * of project documents to load. GetSortOptions pairs reader columns with sort parameters, taking
 * drill-down sorts first and combining them with metric sorts through Otherwise. The first
 * GetDocuments overload walks the drill-downs, then the series, then the optional drill-down
 * filter, and adds each record, metric or translation table once, keyed by ObjectId.
 * GetTranslationTables follows chains of linked translation tables depth-first. GetAllDocuments
 * hands the collected documents to DocumentsVisitor.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DataProcessing.Queries;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.InsightDataBaseManager;
using log4net;

#endregion

namespace WcfDataService.Code
{
    sealed partial class ReaderParametersBuilder
    {
        static ReadOnlyOrderedDictionary<ReaderColumn, SortOptions> GetSortOptions(DataRequestConfiguration request, ReaderParameters parameters)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            // Drill-down sorts keep the order of request.DrillDownIds. Time drill-downs are looked
            // up through the TimeDrillDowns key map and the others by their own id. A drill-down
            // with no matching reader column is dropped by the null check below.
            var dimensions = from id in request.DrillDownIds
                             join drilldown in request.ComponentDefinition.DrillDowns on id equals drilldown.Id

                             let sort = drilldown.SortParameter

                             where SortParameterHelper.IsSorted(sort)

                             let column = drilldown is TimeDrillDown
                                 ? (ReaderColumn)parameters.DrillDowns.GetItemOrDefault(TimeDrillDowns[id], (ColumnTimeDrillDown)null)
                                 : parameters.DrillDowns.GetItemOrDefault(id, (ColumnScopeDrillDown)null)

                             where column != null

                             select Pair.Create(column, sort);

            // A null Sorting counts as empty. Distinct keeps the first sort parameter for each
            // series id, and unsorted entries are then removed.
            var metrics = (request.ComponentDefinition.Sorting ?? Enumerable.Empty<SortParameter>()).Distinct(SortParameterBySeriesIdComparer).Where(sort => SortParameterHelper.IsSorted(sort));

            // Each metric sort is matched against both drill-down and series columns by parsing
            // the column's OriginalId as a Guid, so one sort yields a pair for every column that
            // matches.
            var series = from sort in metrics
                         join column in (parameters.DrillDowns.Cast<ReaderColumn>().Concat(parameters.Series)) on sort.SeriesId equals ValueParser.ParseGuid(column.OriginalId)

                         select Pair.Create(column, sort);

            var sortOptions = from item in dimensions.Otherwise(series)

                              let options = CreateSortOptions(item.Value)

                              select Pair.Create(item.Key, options);

            return sortOptions.ToOrderedDictionary().AsReadOnly();
        }

        static SortOptions CreateSortOptions(SortParameter sort)
        {
            if (sort == null)
            {
                throw new ArgumentNullException("sort");
            }

            // Any direction other than Ascending produces a descending option.
            bool ascending = sort.Direction == EOrderByDirection.Ascending;

            return new SortOptions(ascending, sort.SortByTranslation);
        }

        /// <summary>
        /// Uses the builder's own Project and the current session.
        /// </summary>
        LogParameter CreateLogParameter(ILog logger = null, bool enableLogging = false)
        {
            return CreateLogParameter(Project, SessionDocuments.Session, logger, enableLogging);
        }

        public static LogParameter CreateLogParameter(Project project, Session session = null, ILog logger = null, bool enableLogging = false)
        {
            // A null project skips the setting check and still gets a parameter. A project with
            // KPI reader logging turned off gets null, so callers must accept a null result.
            if (project != null && !project.ConfigurationSettings.LogKPIReaders)
            {
                return null;
            }

            // Without a session the strings are empty. The logger comes from the explicit logger
            // if one is given, otherwise the session's named readers logger, otherwise the
            // DataProcessingService logger. The global setting forces LogAllMessages on, whatever
            // enableLogging says.
            return new LogParameter
            {
                SessionId = (session != null) ? session.Id.ToString() : string.Empty,
                UserName = (session != null) ? session.User.Name : string.Empty,
                Type = (session != null) ? session.ReadersLogger : string.Empty,
                Logger = logger ?? ((session != null && !string.IsNullOrEmpty(session.ReadersLogger)) ? LogManager.GetLogger(session.ReadersLogger) : LogManager.GetLogger(typeof(DataProcessingService))),
                LogAllMessages = Properties.Settings.Default.IsReadersLoggingEnabled ? true : enableLogging
            };
        }

        static ICollection<TranslationTable> GetTranslationTables(Project project, Guid tableId, string dimensionName = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            var items = new Dictionary<Guid, TranslationTable>();
            var visited = new HashSet<Tuple<Guid, string>>();

            // The visited set is keyed by the pair (table id, field name), so the same table can
            // be revisited for a different field, but its document is added only once. This set
            // also ends cycles. For example, if A's field links to B and B's "Name" links to A,
            // the walk goes (A, x), (B, ""), (A, ""), and (B, "") is then already visited.
            Action<Guid, string> dfs = Lambda.Y((Action<Guid, string> action) => (Guid id, string name) =>
            {
                if (visited.Add(Tuple.Create(id, name)))
                {
                    var documents = project.TranslationTables[id, null];

                    if (!items.ContainsKey(id))
                    {
                        items.Add(id, documents);
                    }

                    // An empty field name means the "Name" item. Linked tables are always followed
                    // through their "Name" item, because the recursion passes an empty string.
                    var dimension = documents.Items[string.IsNullOrEmpty(name) ? "Name" : name];

                    if (dimension.TranslationTable != null)
                    {
                        action.Invoke(dimension.TranslationTable.Id, string.Empty);
                    }
                }
            });

            dfs.Invoke(tableId, dimensionName);

            return items.Values;
        }

        static IEnumerable<IDimensionItemsHolder> GetDocuments(Project project, ReaderParameters parameters)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            // The capacity is only a size hint; translation tables can push the count higher.
            var items = new Dictionary<ObjectId, IDimensionItemsHolder>(parameters.Series.Count + parameters.DrillDowns.Count);

            Action<ObjectId, Func<ObjectId, IDimensionItemsHolder>> add = (id, get) =>
            {
                // Default ids are skipped, and the get delegate runs only for an id not yet
                // present, so each document is looked up at most once.
                if (id != default(ObjectId) && !items.ContainsKey(id))
                {
                    var document = get(id);

                    items.Add(id, document);
                }
            };

            Action<ReaderColumn> translation = column =>
            {
                if (column.TranslationTableId != Guid.Empty)
                {
                    var tables = GetTranslationTables(project, column.TranslationTableId, column.TranslationTableFieldName);

                    foreach (var item in tables)
                    {
                        add(ObjectId.TranslationTable(item.Id), id => item);
                    }
                }
            };

            Action<ReaderColumn> record = column =>
            {
                add(column.ObjectId, id => project.Records[id]);
            };

            Action<ColumnAggregation> metric = column =>
            {
                // Auto metrics resolve to their record document instead of a metric definition.
                if (column.IsAutoMetric())
                {
                    record(column);
                }
                else
                {
                    add(column.ObjectId, id => project.Metrics[id]);
                }
            };

            Action<ColumnDrillDown> drillDown = column =>
            {
                translation(column);

                // With metric readers, drill-downs add only their translation tables and no
                // records.
                if (!parameters.UseMetricReaders)
                {
                    record(column);
                }
            };

            Action<ColumnAggregation> serie = column =>
            {
                var group = column as MetricGroupColumn;

                // A metric group expands into its member metrics, and each member is resolved as a
                // record or a metric.
                if (group != null)
                {
                    foreach (var item in group.Metrics)
                    {
                        metric(item);
                    }
                }
                else
                {
                    // With metric readers, a translation-table column adds only its tables, an
                    // auto metric adds its record, and any other column adds its metric document.
                    // Without metric readers, a column adds both its translation tables and its
                    // record.
                    if (parameters.UseMetricReaders)
                    {
                        if (column.IsTranslationTable())
                        {
                            translation(column);

                            return;
                        }

                        if (column.IsAutoMetric())
                        {
                            record(column);

                            return;
                        }

                        metric(column);
                    }
                    else
                    {
                        translation(column);
                        record(column);
                    }
                }
            };

            foreach (var drilldown in parameters.DrillDowns)
            {
                drillDown(drilldown);
            }

            foreach (var item in parameters.Series)
            {
                serie(item);
            }

            var filter = parameters.DrillDownFilter;

            // The filter's drill-down and order-by columns need their documents too.
            if (filter != null)
            {
                drillDown(filter.DrillDown);
                serie(filter.OrderBy);
            }

            return items.Values;
        }

        static IEnumerable<IDimensionItemsHolder> GetDocuments(Project project, ProcessReaderParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            // The extra slot is for the process document, which is always added first.
            var items = new Dictionary<Guid, IDimensionItemsHolder>(1 + parameters.Properties.Count + parameters.DrillDowns.Count);

            Action<Guid, IDimensionItemsHolder> add = (id, document) =>
            {
                if (id != Guid.Empty && !items.ContainsKey(id))
                {
                    items.Add(id, document);
                }
            };

            var process = project.Processes[parameters.ObjectId];

            add(process.Id, process);

            // Translation tables are gathered only when translations are requested, and only for
            // the listed properties.
            if (parameters.ApplyTranslations)
            {
                foreach (string property in parameters.Properties)
                {
                    var item = process.Items[property];

                    // The check covers only the property's direct table, so a table already
                    // reached through another chain is skipped early. Tables deeper in the chain
                    // are still de-duplicated by add.
                    if (item.TranslationTable != null && !items.ContainsKey(item.TranslationTable.Id))
                    {
                        var tables = GetTranslationTables(project, item.TranslationTable.Id);

                        foreach (var translation in tables)
                        {
                            add(translation.Id, translation);
                        }
                    }
                }
            }

            return items.Values;
        }

        /// <summary>
        /// Collects the reader's direct documents first, then lets DocumentsVisitor derive the full
        /// set from them.
        /// </summary>
        public static IEnumerable<IDimensionItemsHolder> GetAllDocuments(Project project, ReaderParameters parameters)
        {
            var documents = GetDocuments(project, parameters);
            return DocumentsVisitor.GetDocuments(documents);
        }
    }
}
