/*
 * Turns a generated global plan into a saved, inactive manifest with one plan record per planned
 * object, each bound to its server node and source document. It also evicts cached readers that
 * depend on custom calendars, hands report and alert work to the distribution services, reads and
 * writes per-user settings, and updates default values of calculation parameters. Work is keyed by
 * the caller's session id or token, and the only state these methods touch is what the login and
 * document services hold.
 */
using Ixbedor.Insight.Node;
using IxbeDor.Insight.Common;
using TypeUtils = IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Notifications;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.StateEngine;
using IxbeDor.Insight.Storage;
using Catfood.Shapefile;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using Microsoft.SqlServer.Types;
using WcfDataService.Code.ReportGenerator;
using WcfDataService.Code.AlertsDistribution;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
    public partial class ServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        /// <summary>
        /// Builds the manifest and one NodeObjectPlan per object plan of every server plan, then
        /// saves them all in one call. Each plan record takes its node id from the node whose Name
        /// equals the server key, and its document category from the type of the loaded document.
        /// Indexing depth is shifted down by one, so 3 becomes 2 and 0 or less becomes null.
        /// Dimension values are formatted by default, and ExcludeValues selects WhereNotIn instead
        /// of WhereIn.
        /// </summary>
        private MapAggregation SaveGeneratedGlobalPlan(Guid sessionId, IProjectResolver projectResolver, GlobalPlan plan, IReadOnlyCollection<NodeObject> nodes, string name)
        {
            if (projectResolver == null)
            {
                throw new ArgumentNullException(nameof(projectResolver));
            }

            if (plan == null)
            {
                throw new ArgumentNullException(nameof(plan));
            }

            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            // Fresh id, inactive, and named from local time when no name is given, which makes
            // repeated generations from the same plan distinct.
            var manifest = new MapAggregation
            {
                Id = Guid.NewGuid(),
                Name = string.IsNullOrEmpty(name) ? string.Format(CultureInfo.InvariantCulture, "[Generated at {0: yyyy-MM-dd HH:mm}]", DateTime.Now) : name,
                IsActive = false
            };

            // Map node keys into guid identifiers and bind them into node objects.
            var nodeIds = nodes.ToDictionary(item => item.Name, item => item.Id);

            // Memoized so plans that share a SourceId resolve their project once, not once per
            // object plan.
            var projects = Lambda.Memoize((SourceId sourceId) => projectResolver.GetProject(sourceId));

            // Keeps plan record names distinct when object keys repeat. The formatter here renders
            // value "Sales" with index 2 as "Sales (2)".
            var namer = new NameGenerator(null, null, 0, 1, false, (value, index) => string.Format("{0} ({1})", value, index), null);

            // Regenerate nodes.
            var planNodeObjects =
                plan.Servers.Select(serverPlan => new { serverPlan, nodeId = nodeIds[serverPlan.ServerKey] })
                    .SelectMany(a => a.serverPlan.Plans, (a, objectPlan) => new { a, objectPlan })
                    .Select(a => new { a, project = projects(a.objectPlan.SourceId) })
                    .Select(a => new { a, accessor = a.project.GetAccessor(a.a.objectPlan.ObjectId.ObjectType) })
                    .Select(a => new { a, document = a.accessor.Get(a.a.a.objectPlan.ObjectId) })
                    .Select(a => new { a, accessInfo = DocumentHandler.GetAccessInfo(a.document.GetType()) })
                    .Select(a => new NodeObjectPlan
                    {
                        Id = Guid.NewGuid(), // Generating new identifier is required to enable the creation of multiple manifests from the same GlobalPlan model.
                        Name = namer.GetName(a.a.a.a.a.objectPlan.Key, false),
                        ParentId = manifest.Id,
                        Nodes = new List<Guid>
                        {
                            a.a.a.a.a.a.nodeId
                        },
                        DocumentReference = new ProjectDocumentReference
                        {
                            ProjectId = a.a.a.a.a.objectPlan.SourceId.ProjectId,
                            ProjectName = a.a.a.a.a.objectPlan.SourceId.ProjectName,
                            DocumentId = a.a.a.a.a.objectPlan.ObjectId.Id,
                            DocumentName = a.a.a.a.a.objectPlan.ObjectId.Name,
                            DocumentCategory = a.accessInfo.Category
                        },
                        From = a.a.a.a.a.objectPlan.DateRange.Left,
                        To = a.a.a.a.a.objectPlan.DateRange.Right,
                        Frequency = a.a.a.a.a.objectPlan.Frequency.ToTimeInterval(),
                        IndexingDepth = (a.a.a.a.a.objectPlan.IndexingDepth > 0) ? a.a.a.a.a.objectPlan.IndexingDepth - 1 : (int?) null,
                        DimensionItems = a.a.a.a.a.objectPlan.Dimensions.Select(dimension => new { dimension, values = dimension.Values.Select(value => new DimensionFilterValue(dimension.Key, ValueFormatAssistant.FormatValueByDefault(value))) }).Select(f => new DimensionFilterValues(f.dimension.Key, f.values)
                            {
                                FilterType = f.dimension.ExcludeValues ? TypeUtils.EFilterType.WhereNotIn : TypeUtils.EFilterType.WhereIn
                            }).ToArray(),
                        TimeFields = a.a.a.a.a.objectPlan.TimeFields.ToArray()
                    });

            // The query above is lazy and runs here. A server key missing from the nodes throws
            // KeyNotFoundException at this point, before anything is saved. Duplicate node names
            // have already failed in ToDictionary. The manifest is placed first, ahead of the plan
            // records whose ParentId points at it.
            var manifestObjects = Sequence.Single(manifest).Cast<InsightObject>().Concat(planNodeObjects).ToList();

            // All records go in one call, so the manifest and its plan records are stored
            // together.
            LoginService.SaveObjects(sessionId, manifestObjects);

            return manifest;
        }

        /// <summary>
        /// Runs only when the readers cache is enabled and the objects include calendars. It passes
        /// ReadersCache a predicate that matches cached readers whose parameters use one of those
        /// calendars, so later reads do not use results built on an older calendar.
        /// </summary>
        private void CheckForCustomCalendar(IEnumerable<InsightObject> objects)
        {
            if (objects == null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            // Materialized because the list is read by Any, by the log message and once per cache
            // entry checked by the predicate.
            var calendars = objects.OfType<CalendarObject>().ToList();

            if (DataProcessingSettings.IsReadersCacheEnabled(DataProcessingSettings.Instance) && calendars.Any())
            {
                if (DataProcessingService.Log.IsVerboseEnabled())
                {
                    DataProcessingService.Log.Print("Clear cache for calendars: {0}.", string.Join(", ", calendars.Select(item => $"{item.Name} ({item.Id})")));
                }

                ReadersCache.Clear<object>(parameters =>
                {
                    // Only the two reader parameter types carry a calendar. Other entries give
                    // null, and the predicate returns false for them.
                    var calendar = (parameters as ReaderParameters)?.CustomCalendar ??
                                   (parameters as ProcessReaderParameters)?.CustomCalendar;

                    return calendar != null && calendars.ContainsIdOrName(calendar.ObjectId.Id, calendar.ObjectId.Name);
                });
            }
        }

        #region Report Distribution
        /// <summary>
        /// A distributor is built per call, with the token rebound to the requested project but the
        /// same session.
        /// </summary>
        public void GenerateAndDistributeReport(ComponentToken token, Guid reportId, Guid projectId, string instanceId, DimensionFilterValue dimensionFilterValue)
        {
            var reportDistributor = new ReportDistributor(WebServiceProvider.Instance, new ComponentToken(token.SessionId, projectId), null);
            reportDistributor.GenerateAndDistribute(reportId, projectId, instanceId, dimensionFilterValue);
        }

        /// <summary>
        /// Uses the same per-call distributor setup to list the dimension values a report can be
        /// generated for.
        /// </summary>
        public List<DimensionFilterValue> GetReportDimensionValues(ComponentToken token, Guid reportId, Guid projectId)
        {
            var reportDistributor = new ReportDistributor(WebServiceProvider.Instance, new ComponentToken(token.SessionId, projectId), null);
            return reportDistributor.GetDimensionValues(reportId, projectId);
        }
        #endregion

        #region AlertDistribution
        /// <summary>
        /// Gets the distributor through GetInstance for the caller's session and processes the
        /// project's alerts.
        /// </summary>
        public void ProcessAlerts(ComponentToken token, Guid projectId)
        {
            AlertDistributor.GetInstance(null, token.SessionId).ProcessAlerts(projectId);
        }

        public void ProcessAlert(ComponentToken token, Guid alertId, Guid projectId)
        {
            AlertDistributor.GetInstance(null, token.SessionId).ProcessAlert(alertId, projectId);
        }
        #endregion

        #region User Options

        /// <summary>
        /// Reads the user's first settings document and returns values in the same order as names,
        /// with an empty string passed as the fallback for each lookup. First throws if the user
        /// has no settings document.
        /// </summary>
        public List<string> GetSettings(Guid sessionId, List<string> names)
        {
            var session = GetSession(sessionId);

            var cache = LoginService.GetServiceCache(sessionId);
            var settings = InsightObjectFactory.FilterDocuments<InsightObjectsSettings>(session.User, cache).First();
            return names.Select(name => settings.GetValue(name, "")).ToList();
        }

        /// <summary>
        /// Applies every pair to the in-memory settings and then saves once, so a failure during
        /// SetValue stores nothing.
        /// </summary>
        public void SaveSettings(Guid sessionId, Dictionary<string, string> namesValues)
        {
            var session = GetSession(sessionId);
            var cache = LoginService.GetServiceCache(sessionId);

            var settings = InsightObjectFactory.FilterDocuments<InsightObjectsSettings>(session.User, cache).First();
            foreach (var kv in namesValues)
            {
                settings.SetValue(kv.Key, kv.Value);
            }

            cache.SaveDocument(settings, session.User);
        }

        #endregion

        #region Calculation Parameters
        /// <summary>
        /// Each filter's DimensionId must parse as a Guid, or the Guid constructor throws.
        /// Documents that do not load as Parameter are skipped.
        /// </summary>
        public void SaveParameters(ComponentToken token, List<DimensionFilterValues> parameterFilters)
        {
            parameterFilters.ForEach(parameter =>
            {
                var documentModelParameter = DocumentProvider.LoadDocument(token, new Guid(parameter.DimensionId), string.Empty, new string[0]) as Parameter;
                if (documentModelParameter != null)
                {
                    // Only the first value is used. A missing or empty Id keeps the current
                    // default, but the document is still saved.
                    var param = parameter.Values.FirstOrDefault();
                    if (!string.IsNullOrEmpty(param?.Id))
                        documentModelParameter.DefaultValue = ValueParser.Parse(param.Id, documentModelParameter.ValueType);

                    DocumentProvider.SaveDocument(token, documentModelParameter, true);
                }
            });
        }
        #endregion
    }
}
