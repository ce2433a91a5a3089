/*
 * Converts a global plan document into a GlobalPlan of per-node server plans and, on request, the
 * matching collection of node network links. A private instance is built by one of the static
 * entry points, and its constructor precomputes shared state: the node list, the enabled object
 * plans of the active map grouped per node, and one name generator. ParsePlanFromPlanDocument then
 * walks every node, turns its object plans into ObjectPlan entries through the nested
 * ProjectHelper, and passes the result to PlanValidator. Node and object plan keys all pass
 * through the same name generator, so the order in which they are produced matters.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Queries;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.Nodes
{
    using NameGenerator = IxbeDor.Insight.DataProcessing.NameGenerator;

    internal sealed class GlobalPlanConverter
    {
        private GlobalPlanConverter(GlobalPlanInfo planInfo, ServiceProvider services)
        {
            if (planInfo == null)
            {
                throw new ArgumentNullException(nameof(planInfo));
            }

            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // If no map aggregation is active, FirstOrDefault yields the default Guid, and only
            // object plans whose ParentId equals that value will match below.
            Guid activeMapId = planInfo.MapAggregation.Where(map => map.IsActive).Select(map => map.Id).FirstOrDefault();

            // Removed nodes are kept in PlanNodes, so they still get a node link and a server
            // plan; NodeObjectPlans is built only from planInfo.Nodes, so they usually end up with
            // an empty object list.
            PlanNodes = planInfo.Nodes.Concat(planInfo.RemovedNodes).ToArray();

            //NOTE: In case of null plan generating the empty one to avoid wrong working of conversion algorithm
            Plan = planInfo.OptimizationPlan ?? new NodeOptimizationPlan();

            Services = services;

            Log = Services.DataProcessingService.Log;

            NameGenerator = new NameGenerator();

            // Counts only active (not removed) nodes; with one or none, object plan keys are not
            // prefixed by the node key.
            IsSingleNode = planInfo.Nodes.Count <= 1;

            // Cross-joins enabled nodes with enabled object plans and keeps pairs where the plan
            // belongs to the active map and lists the node's Id. Nodes with no matching plan get
            // no dictionary entry at all.
            NodeObjectPlans =
                    (from node in planInfo.Nodes.Where(n => !n.Disable)
                     from objectPlan in planInfo.ObjectPlans.Where(plan => !plan.Disable)
                     select new {node, objectPlan})
                    .Where(a => a.objectPlan.ParentId == activeMapId && a.objectPlan.Nodes.Contains(a.node.Id))
                    .Select(a => new {a.node, a.objectPlan})
                    .GroupBy(a => a.node)
                    .ToDictionary(group => group.Key, group => group.Select(x => x.objectPlan).ToList());
        }

        private NodeObject[] PlanNodes { get; set; }

        private IDictionary<NodeObject, List<NodeObjectPlan>> NodeObjectPlans { get; set; }

        private NodeOptimizationPlan Plan { get; set; }

        private ServiceProvider Services { get; set; }

        private NameGenerator NameGenerator { get; set; }

        private bool IsSingleNode { get; set; }

        private GlobalPlan GlobalPlan { get; set; }

        private NodeLinkCollection Nodes { get; set; }

        private LogParameter Log { get; set; }

        public static GlobalPlan CreatePlanFromPlanDocument(GlobalPlanInfo planInfo, ServiceProvider services)
        {
            var instance = new GlobalPlanConverter(planInfo, services);

            instance.ParsePlanFromPlanDocument();

            return instance.GlobalPlan;
        }

        public static Tuple<GlobalPlan, NodeLinkCollection> CreatePlanAndNodeLinksFromPlanDocument(GlobalPlanInfo planInfo, ServiceProvider services)
        {
            var instance = new GlobalPlanConverter(planInfo, services);

            instance.ParsePlanFromPlanDocument();

            return Tuple.Create(instance.GlobalPlan, instance.Nodes);
        }

        /// <summary>
        /// Must run after the constructor has filled PlanNodes, NodeObjectPlans and Plan; it sets
        /// GlobalPlan and Nodes, which the static entry points then return.
        /// </summary>
        private void ParsePlanFromPlanDocument()
        {
            var projectHelper = new ProjectHelper(Services, Plan.Dimensions);

            Nodes = new NodeLinkCollection();

            var nodeTuples = new List<Tuple<string, NodeObject>>();

            foreach (var node in PlanNodes)
            {
                // Node keys are generated before any object plan key, so every node name reaches
                // the shared generator first.
                string nodeKey = GetNodeKey(node);

                // UseDefaultPort wins over an explicit port; otherwise a null Port also falls
                // back. Example: UseDefaultPort false and Port 9000 gives 9000, Port null gives
                // NodeConfiguration.ServicePort.
                int port = node.UseDefaultPort ? NodeConfiguration.ServicePort : node.Port ?? NodeConfiguration.ServicePort;

                var nodeConnection = new NodeLink(nodeKey, node.Host, port);

                Nodes.Add(nodeConnection);

                nodeTuples.Add(Tuple.Create(nodeKey, node));
            }

            var globalPlan = new GlobalPlan();

            // One ServerPlan per node, in PlanNodes order, each holding the object plans
            // GetNodeObjects builds for that node key.
            globalPlan.Servers.Add(nodeTuples
                                   .Select(node => new { node, objects = GetNodeObjects(node.Item1, node.Item2, projectHelper, null) })
                                   .Select(a => new ServerPlan(a.node.Item1, a.objects)));

            GlobalPlan = globalPlan;

            // Validation runs on the finished plan; any error aborts the conversion with an
            // InvalidOperationException whose message carries the error count and the joined error
            // texts.
            IList<string> errors = PlanValidator.Validate(GlobalPlan);

            if (errors.Count() > 0)
            {
                int errorCount = errors.Count();
                int errorCountToShow = errorCount > 10 ? 10 : errorCount;
                string errorDescriptions = string.Join(Environment.NewLine, errors);
                string errorApendix = string.Format("Global plan validation has failed. There are {0} errors. First {1} errors: {2}", errorCount, errorCountToShow, errorDescriptions);
                throw new InvalidOperationException(errorApendix);
            }
        }

        private IList<ObjectPlan> GetNodeObjects(string nodeKey, NodeObject node, ProjectHelper projectHelper, string updateTime)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (projectHelper == null)
            {
                throw new ArgumentNullException(nameof(projectHelper));
            }

            // A node without an entry (disabled, removed, or with no matching plans) returns an
            // empty object list rather than failing.
            List<NodeObjectPlan> objects = NodeObjectPlans.GetValueOrDefault(node);

            if (objects == null)
            {
                return new List<ObjectPlan>();
            }

            List<string> projectNames = NodeObjectPlans[node]
                .Select(plan => new { plan, document = plan.DocumentReference })
                .Where(a => a.document != null)
                .Select(a => a.document.ProjectName)
                .Distinct()
                .ToList();

            // Project names are appended to keys only when this node holds documents from more
            // than one project. Example: object "Sales" in project "East" on a multi-node plan
            // with node key "n1" is named from "n1:Sales-East".
            var useProjectName = projectNames.Count > 1;

            // Deferred query: nothing runs until ToList below. Object plans without a document
            // reference or whose project cannot be resolved are dropped silently, but
            // GetObjectType throws KeyNotFoundException for an unknown document, and that surfaces
            // at ToList.
            var metricObjects = from objectPlan in NodeObjectPlans[node]
                                                          let document = objectPlan.DocumentReference

                                                          where document != null

                                                          let project = projectHelper.GetProject(document.ProjectName)
                                                          where project != null

                                                          let connectionString = project.DeployConnection.ToXml()
                                                          let objectType = projectHelper.GetObjectType(project, document.DocumentId)

                                                          let itemId = new IxbeDor.Insight.DataProcessing.ObjectId(document.DocumentId, document.DocumentName, objectType)
                                                          let planKey = GetObjectPlanKey(nodeKey, itemId.Name, useProjectName ? project.Name : string.Empty)
                                                          let holder = (IDimensionItemsHolder)projectHelper.GetDocument(project, itemId)

                                                          select new { objectPlan, project, itemId, planKey, holder };

            IEnumerable<ObjectPlan> result = metricObjects.Select(a =>
            {
                // IndexingDepth is the stored depth plus one, capped at the number of dimension
                // items, or that number when no depth is set. Example: depth 2 with 5 items gives
                // 3; depth 7 with 5 items gives 5.
                var objectPlan = new ObjectPlan(a.planKey, a.project.SourceId, a.itemId)
                {
                    DateRange = new DateTimeRange(a.objectPlan.From, a.objectPlan.To),
                    Frequency = a.objectPlan.Frequency.ToFrequency(),
                    IndexingDepth = (a.objectPlan.IndexingDepth.HasValue ? Math.Min(a.objectPlan.IndexingDepth.Value + 1, a.objectPlan.DimensionItems.Length) : a.objectPlan.DimensionItems.Length)
                };

                // Dimensions the document does not define are skipped. Null value ids become empty
                // strings before Distinct, and an Exclude filter type marks the dimension as
                // excluding.
                objectPlan.Dimensions.Add(from dimension in a.objectPlan.DimensionItems
                                          let dimensionItem = a.holder.Items.GetItemOrDefault(dimension.DimensionId, null)
                                          where dimensionItem != null
                                          let filterValues = dimension ?? new DimensionFilterValues()
                                          let values = filterValues.Values.Select(value => value.Id ?? string.Empty)
                                          let excluding = dimension.FilterType == TypeUtils.EFilterType.Exclude
                                          let optimizedDimension = projectHelper.GetOptimizedDimension(a.project.Id, dimensionItem.Id)
                                          let optimization = GetDimensionOptimizationPlan(a.project, dimensionItem, optimizedDimension)
                                          select new DimensionPlan(dimension.DimensionId, excluding, values.Distinct(), optimization));

                return objectPlan;
            });

            // Also deferred: for each distinct, resolvable project, every translation table
            // becomes an ObjectPlan of type Translation with one DimensionPlan per translation
            // dimension key.
            IEnumerable<ObjectPlan> translationPlan = projectNames
                .Select(projectName => new { projectName, project = projectHelper.GetProject(projectName) })
                .Where(a => a.project != null)
                .Select(a => new { a.projectName, a.project, connectionString = a.project.DeployConnection.ToXml() })
                .SelectMany(a => a.project.TranslationTables.GetAll(), (node1, translation) => new { node1, translation })
                .Select(a => new { a.node1, a.translation, objectId = new ObjectId(a.translation.DocumentId, a.translation.Name, ObjectType.Translation) })
                .Select(a => new { a.node1, a.translation, a.objectId, planKey = GetObjectPlanKey(nodeKey, a.translation.Name, useProjectName ? a.node1.projectName : string.Empty) })
                .Select(a =>
                {
                    var objectPlan = new ObjectPlan(a.planKey, a.node1.project.SourceId, a.objectId);

                    objectPlan.Dimensions.Add(a.translation.Dimensions().Select(dimension => new DimensionPlan(dimension.Key)));

                    return objectPlan;
                });

            // Materializing here runs the metric query first, so its keys are generated before any
            // translation key.
            var planList = result.ToList();

            // Translation tables are appended only when the node has at least one document object
            // plan; a node with none gets no translation plans either.
            if (planList.Any())
            {
                planList.AddRange(translationPlan);
            }

            return planList;
        }

        /// <summary>
        /// Builds node storage hints for one dimension. Strings are stored as ASCII only when the
        /// dimension is string or text and the project setting enables it.
        /// </summary>
        private Ixbedor.Insight.Node.DimensionOptimizationPlan GetDimensionOptimizationPlan(Project project, DimensionItem dimension, GlobalPlanDimension dimensionPlan)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (dimension == null)
            {
                throw new ArgumentNullException(nameof(dimension));
            }

            bool asciiString = dimension.Type.IsStringOrText() && project.ConfigurationSettings.StoreStringsAsAsciiOnNodes;

            if (dimensionPlan == null)
            {
                // Without an optimized dimension entry, the only hint possible is the ASCII one,
                // and otherwise no plan is returned.
                return asciiString ? Ixbedor.Insight.Node.DimensionOptimizationPlan.AsciiString : null;
            }

            // Dictionary size is passed as 0 for non-dictionary dimensions.
            int dictionarySize = dimensionPlan.IsDictionary ? dimensionPlan.DictionarySize : 0;

            if (dimensionPlan.IsDictionary)
            {
                var x = dimensionPlan.DictionaryByteSize;
            }

            return new Ixbedor.Insight.Node.DimensionOptimizationPlan(
                dimensionPlan.IsNotNullable,
                dimensionPlan.Type,
                dictionarySize,
                asciiString);
        }

        /// <summary>
        /// Prefers a positive AverageCharCount from the plan; otherwise estimates from the field
        /// length for string, text and binary types, and returns 0 for any other type.
        /// </summary>
        private int GetAverageCharCount(DimensionItem dimensionItem, GlobalPlanDimension dimensionPlan)
        {
            if (dimensionItem == null)
            {
                throw new ArgumentNullException(nameof(dimensionItem));
            }

            if (dimensionPlan != null && dimensionPlan.AverageCharCount > 0)
            {
                return dimensionPlan.AverageCharCount;
            }

            if (dimensionItem.Type.IsStringOrText() || dimensionItem.Type == ETypeKind.Binary)
            {
                return GetApproximateCharCount(dimensionItem.Length);
            }

            return 0;
        }

        /// <summary>
        /// Piecewise estimate: up to 10 the length itself, up to 100 half, above that a quarter.
        /// Examples: 8 gives 8, 60 gives 30, 400 gives 100. The result drops from 10 to 5 between
        /// lengths 10 and 11.
        /// </summary>
        private int GetApproximateCharCount(int fieldLength)
        {
            if (fieldLength <= 10)
            {
                return fieldLength;
            }

            if (fieldLength <= 100)
            {
                return fieldLength / 2;
            }

            return fieldLength / 4;
        }

        public string GetNodeKey(NodeObject node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return GetUniqueName(node.Name);
        }

        /// <summary>
        /// An empty or null project name leaves the object key unchanged. On multiple nodes the key
        /// becomes "nodeKey:objectKey" before passing through the shared generator.
        /// </summary>
        public string GetObjectPlanKey(string nodeKey, string objectKey, string projectName = null)
        {
            string objPlanKey = string.IsNullOrEmpty(projectName) ? objectKey : string.Format("{0}-{1}", objectKey, projectName);

            if (IsSingleNode)
            {
                return GetUniqueName(objPlanKey);
            }

            return GetUniqueName(string.Format("{0}:{1}", nodeKey, objPlanKey));
        }

        public string GetUniqueName(string name)
        {
            return NameGenerator.GetName(name);
        }

        /// <summary>
        /// Resolves projects, documents and optimized dimensions for the converter and caches each
        /// lookup. Projects are cached by name, accessor maps by project id, and optimized
        /// dimensions by project id and then dimension id.
        /// </summary>
        private sealed class ProjectHelper
        {
            public ProjectHelper(ServiceProvider services, IEnumerable<GlobalPlanDimension> dimensions)
            {
                if (services == null)
                {
                    throw new ArgumentNullException(nameof(services));
                }

                this.Services = services;

                this.Accessors = new Dictionary<Guid, IDictionary<ObjectType, IDocumentAccessor<IIdentifiable>>>();

                this.Projects = new Dictionary<string, Project>();

                // Null entries are ignored. Two entries with the same DimensionId in one project
                // make the inner ToDictionary throw ArgumentException.
                this.OptimizedDimensions = (dimensions ?? Enumerable.Empty<GlobalPlanDimension>())
                    .Where(dimension => dimension != null)
                    .GroupBy(dimension => dimension.ProjectId)
                    .ToDictionary(group => group.Key, group => group.ToDictionary(item => item.DimensionId));

                this.Log = this.Services.DataProcessingService.Log;
            }

            private ServiceProvider Services { get; set; }

            private IDictionary<Guid, IDictionary<ObjectType, IDocumentAccessor<IIdentifiable>>> Accessors { get; set; }

            private IDictionary<string, Project> Projects { get; set; }

            private IDictionary<Guid, Dictionary<string, GlobalPlanDimension>> OptimizedDimensions { get; set; }

            private LogParameter Log { get; set; }

            public Project GetProject(string name)
            {
                Project project;

                // A null name makes the dictionary lookup throw. A failed lookup caches null under
                // the name, so later calls return null without querying again.
                if (!this.Projects.TryGetValue(name, out project))
                {
                    Project projectOrDefault = this.GetProjectOrDefault(item => item.Name == name);

                    project = projectOrDefault;

                    this.Projects.Add(name, project);
                }

                return project;
            }

            /// <summary>
            /// Only InvalidOperationException is logged and turned into null, which covers a
            /// session without a user or project list; other exceptions propagate.
            /// </summary>
            private Project GetProjectOrDefault(Func<ProjectDefinition, bool> predicate)
            {
                Project project = null;

                try
                {
                    project = this.CreateProject(predicate);
                }
                catch (InvalidOperationException ex)
                {
                    this.Log.PrintException(ex);
                }

                return project;
            }

            private Project CreateProject(Func<ProjectDefinition, bool> predicate)
            {
                // A new session is created for every uncached project lookup.
                var session = new AutoSession(this.Services, EApplicationType.Command);

                if (session.User == null || session.User.Projects == null)
                {
                    throw new InvalidOperationException("session.User == null || session.User.Projects == null");
                }

                ProjectDefinition projectDefinition = session.User.Projects.FirstOrDefault(predicate);

                // A user with no project matching the predicate yields null, not an exception.
                if (projectDefinition == null)
                {
                    return null;
                }

                return ServiceProvider.Instance.GetProject(projectDefinition.ProjectId, session.SessionId);
            }

            /// <summary>
            /// Finds the document's type by asking each accessor in the project's map for the id
            /// and returning the first match's key. An id found by no accessor throws
            /// KeyNotFoundException.
            /// </summary>
            public ObjectType GetObjectType(Project project, Guid id)
            {
                if (project == null)
                {
                    throw new ArgumentNullException(nameof(project));
                }

                IDictionary<ObjectType, IDocumentAccessor<IIdentifiable>> accessors = GetAccesors(project);

                foreach (var kvp in accessors)
                {
                    IIdentifiable document = kvp.Value.Find(id);

                    if (document != null)
                    {
                        return kvp.Key;
                    }
                }

                string error = string.Format("Document Id \"{0}\" not found in project {1}", id, project.Name);

                throw new KeyNotFoundException(error);
            }

            public IIdentifiable GetDocument(Project project, ObjectId id)
            {
                IDictionary<ObjectType, IDocumentAccessor<IIdentifiable>> accessors = GetAccesors(project);

                // Picks the accessor for the object's type and reads the document by id and name.
                // The caller casts the result to IDimensionItemsHolder.
                var accessor = accessors.GetValue(id.ObjectType);

                return accessor[id.Id, id.Name];
            }

            private IDictionary<ObjectType, IDocumentAccessor<IIdentifiable>> GetAccesors(Project project)
            {
                if (project == null)
                {
                    throw new ArgumentNullException(nameof(project));
                }

                IDictionary<ObjectType, IDocumentAccessor<IIdentifiable>> accessors;

                // The accessor map is built once per project id, mapping Record, MetricPool,
                // Translation and Metric to the project's collections.
                if (!Accessors.TryGetValue(project.Id, out accessors))
                {
                    accessors = new Dictionary<ObjectType, IDocumentAccessor<IIdentifiable>>
                    {
                        { ObjectType.Record, project.Records },
                        { ObjectType.MetricPool, project.MetricPools },
                        { ObjectType.Translation, project.TranslationTables },
                        { ObjectType.Metric, project.Metrics }
                    };

                    Accessors.Add(project.Id, accessors);
                }

                return accessors;
            }

            /// <summary>
            /// Two-level lookup that returns null when either the project or the dimension has no
            /// optimized entry.
            /// </summary>
            public GlobalPlanDimension GetOptimizedDimension(Guid projectId, string dimensionId)
            {
                Dictionary<string, GlobalPlanDimension> optimized = this.OptimizedDimensions.GetValueOrDefault(projectId);

                if (optimized == null)
                {
                    return null;
                }

                return optimized.GetValueOrDefault(dimensionId);
            }
        }

        /// <summary>
        /// Each Validate call uses a fresh instance, so the set of seen keys covers exactly one
        /// plan, across all of its servers.
        /// </summary>
        private sealed class PlanValidator
        {
            private PlanValidator(GlobalPlan globalPlan)
            {
                this.GlobalPlan = globalPlan;

                this.ObjectPlanNames = new HashSet<string>();
            }

            private GlobalPlan GlobalPlan { get; set; }

            private ISet<string> ObjectPlanNames { get; set; }

            public static IList<string> Validate(GlobalPlan globalPlan)
            {
                var validator = new PlanValidator(globalPlan);

                return validator.ValidateCore().ToList();
            }

            /// <summary>
            /// Lazy; the ToList in Validate forces every check to run and so fills ObjectPlanNames
            /// in server and plan order.
            /// </summary>
            private IEnumerable<string> ValidateCore()
            {
                return from server in this.GlobalPlan.Servers
                       from objectPlan in server.Plans
                       from result in this.CheckObjectPlan(objectPlan)
                       select result;
            }

            private IEnumerable<string> CheckObjectPlan(ObjectPlan plan)
            {
                if (plan == null)
                {
                    throw new ArgumentNullException(nameof(plan));
                }

                ObjectType objectType = plan.ObjectId.ObjectType;
                DimensionPlanCollection dimensions = plan.Dimensions;

                List<string> errors = new List<string>();

                // Record, MetricPool and Translation pass; any other type, including Metric as
                // GetObjectType can return, is reported.
                switch (objectType)
                {
                    case ObjectType.Record:
                    case ObjectType.MetricPool:
                        break;
                    case ObjectType.Translation:
                        break;
                    default:
                        errors.Add($"Unsupported type of object: {plan.ObjectId.ObjectType}.");
                        break;
                }

                if (!dimensions.Any())
                {
                    errors.Add($"Object plan \"{plan.Key}\" has no dimensions.");
                }

                if (objectType == ObjectType.Translation)
                {
                    // A translation plan needs both the "Item Id" and the "Name" dimension, so a
                    // plan missing either one is reported.
                    if (!dimensions.Contains("Item Id") || !dimensions.Contains("Name"))
                    {
                        errors.Add($"TT object plan \"{plan.Key}\" mast have following dimensions ({"Item Id"}, {"Name"}).");
                    }
                }

                // HashSet.Add returns false for a key seen before, so duplicates are reported even
                // when they sit on different servers.
                if (!this.ObjectPlanNames.Add(plan.Key))
                {
                    errors.Add(string.Format("Multiple object plans with the same name \"{0}\"", plan.Key));
                }

                return errors;
            }
        }
    }
}
