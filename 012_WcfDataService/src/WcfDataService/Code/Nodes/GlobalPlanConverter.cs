/*
 * Turns a plan document into a GlobalPlan with one ServerPlan per node, each listing the object
 * plans (with dimension plans and capacity hints) that the node should host. Each public call
 * builds a private instance. The constructor filters enabled nodes and the object plans of the
 * active map. ParsePlanFromPlanDocument then creates node links and asks GetNodeObjects for each
 * node's objects, and the finished plan is validated before either public factory returns it.
 * Capacities come from the optional optimization statistics, looked up through the nested
 * ProjectHelper by project id, dimension id or object id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IxbeDor.Insight;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataProcessing;
using DateTimeRange = IxbeDor.Insight.DataProcessing.DateTimeRange;
using IxbeDor.Insight.DataProcessing.Processes;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Client;
using DimensionPlan = Ixbedor.Insight.Node.DimensionPlan;
using Tp=System.Tuple<Ixbedor.Insight.Node.GlobalPlan, Ixbedor.Insight.Node.Client.NodeLinkCollection>;

namespace WcfDataService.Code.Nodes
{
    /// <summary>
    /// Single-use: each instance converts one plan document, and its state is filled only by the
    /// constructor and ParsePlanFromPlanDocument.
    /// </summary>
    internal sealed class GlobalPlanConverter
    {
        #region private
        /// <summary>
        /// Headroom factor applied to every capacity estimate; for example, 100 distinct values
        /// give a value index capacity of 170.
        /// </summary>
        private const double CapacityCoefficient = 1.7;

        private GlobalPlanConverter(GlobalPlanInfo planInfo, IProjectResolver projectResolver)
        {
            if (planInfo == null)
                throw new ArgumentNullException("planInfo");

            if (projectResolver == null)
                throw new ArgumentNullException("projectResolver");

            // Only object plans whose ParentId equals this id are used; with no active map
            // FirstOrDefault yields the id type's default value, so only plans whose ParentId
            // equals that default are kept.
            var activeMapId = planInfo.MapAggregation.Where(map => map.IsActive).Select(map => map.Id).FirstOrDefault();

            // Disabled and removed nodes stay in this list so they still get a node link and a
            // ServerPlan, while NodeObjectPlans is built only from enabled nodes in
            // planInfo.Nodes.
            PlanNodes = planInfo.Nodes.Concat(planInfo.RemovedNodes).ToArray();
            Plan = planInfo.OptimizationPlan ?? new NodeOptimizationPlan();
            ProjectResolver = projectResolver.AsCached();
            NameGenerator = new NameGenerator();

            var nodes = planInfo.Nodes.Where(n => !n.Disable).ToList();
            // Decides whether object plan keys carry a node prefix; disabled and removed nodes do
            // not count, so one enabled node among several disabled ones still yields unprefixed
            // keys.
            IsSingleNode = nodes.Count <= 1;

            // Pairs each enabled node with each enabled object plan of the active map that lists
            // the node's id, then groups the pairs by node; a node with no such plan gets no
            // entry, which GetNodeObjects treats as an empty object list.
            NodeObjectPlans =
                (from node in nodes
                 from objectPlan in planInfo.ObjectPlans.Where(plan => !plan.Disable)
                 select new { node, objectPlan }).Where(
                     a => a.objectPlan.ParentId == activeMapId && a.objectPlan.Nodes.Contains(a.node.Id)).Select(
                         a => new { a.node, a.objectPlan }).GroupBy(a => a.node).ToDictionary(group => group.Key,
                             group => @group.Select(x => x.objectPlan).ToList());
        }

        private NodeObject[] PlanNodes { get; set; }

        private IDictionary<NodeObject, List<NodeObjectPlan>> NodeObjectPlans { get; set; }

        private NodeOptimizationPlan Plan { get; set; }

        private IProjectResolver ProjectResolver { get; set; }

        private NameGenerator NameGenerator { get; set; }

        private bool IsSingleNode { get; set; }

        private GlobalPlan GlobalPlan { get; set; }

        private NodeLinkCollection Nodes { get; set; }

        /// <summary>
        /// Builds and validates the plan; throws InvalidOperationException when validation reports
        /// errors.
        /// </summary>
        public static GlobalPlan CreatePlanFromPlanDocument(GlobalPlanInfo planInfo, IProjectResolver projectResolver)
        {
            var parser = new GlobalPlanConverter(planInfo, projectResolver);
            parser.ParsePlanFromPlanDocument();

            return parser.GlobalPlan;
        }

        /// <summary>
        /// Same as CreatePlanFromPlanDocument, but also returns the node links created for the
        /// plan's servers.
        /// </summary>
        public static Tp CreatePlanAndNodeLinksFromPlanDocument(GlobalPlanInfo planInfo, IProjectResolver projectResolver)
        {
            var parser = new GlobalPlanConverter(planInfo, projectResolver);
            parser.ParsePlanFromPlanDocument();

            return Tuple.Create(parser.GlobalPlan, parser.Nodes);
        }

        /// <summary>
        /// Node links are built first because each ServerPlan is named by its link key; one
        /// ProjectHelper serves all nodes, so the statistics are indexed only once.
        /// </summary>
        private void ParsePlanFromPlanDocument()
        {
            var projectHelper = new ProjectHelper(Plan.Dimensions, Plan.ObjectPlans);

            Nodes = new NodeLinkCollection();
            var plannedNodes = new List<Tuple<string, NodeObject>>();

            foreach (var link in GetNodes(PlanNodes))
            {
                Nodes.Add(link.Value);
                // Keeps the generated key with its node so that the server name and the object
                // plan key prefix both match the link key.
                plannedNodes.Add(Tuple.Create(link.Value.Key, link.Key));
            }
            
            var plan = new GlobalPlan();
            plan.Servers.Add(plannedNodes.Select(node => new
            {
                node,
                objects = GetNodeObjects(node.Item1, node.Item2, projectHelper, null)
            }).Select(a => new ServerPlan(a.node.Item1, a.objects)));

            GlobalPlan = plan;
            // GlobalPlan is assigned before validation, but on failure the exception propagates
            // out of both factories, so no invalid plan is returned. The message lists at most ten
            // errors: with 25 errors it reports 25 and the first 10, one per line.
            var errors = PlanValidation.Validate(GlobalPlan);
            if (errors.Any())
            {
                var errorsCount = errors.Count;
                var firstErrorCount = Math.Min(errors.Count, 10);
                var firstErrors = String.Join(Environment.NewLine, errors.Take(firstErrorCount));

                throw new InvalidOperationException(String.Format(
                    "Global plan validation has failed. There are {0} errors. First {1} errors: {2}",
                    errorsCount, firstErrorCount, firstErrors));
            }
        }

        /// <summary>
        /// The sequence is lazy, and keys are drawn from a NameGenerator local to this call as it
        /// is enumerated. Enumerate it once and keep the result, as ParsePlanFromPlanDocument does.
        /// These keys come from a different generator than the object plan keys.
        /// </summary>
        public static IEnumerable<KeyValuePair<NodeObject, NodeLink>> GetNodes(IEnumerable<NodeObject> nodes)
        {
            if (nodes == null)
                throw new ArgumentNullException("nodes");

            var keys = new NameGenerator();
            var a1 = nodes.Select(node => new {node, key = keys.GetName(node.Name)});
            // A node's own port is used only when it has one and UseDefaultPort is false;
            // otherwise NodeConfiguration.ServicePort applies.
            var a2 = a1.Select(a => new {a, port = !a.node.UseDefaultPort && a.node.Port.HasValue ? a.node.Port.Value : NodeConfiguration.ServicePort});
            var a3 = a2.Select(a => new {a, link = new NodeLink(a.a.key, a.a.node.Host, a.port)});
            return a3.Select(a => Pair.Create(a.a.a.node, a.link));
        }

        private IList<ObjectPlan> GetNodeObjects(string nodeKey, NodeObject node, ProjectHelper projectHelper, string updateTime)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (projectHelper == null)
                throw new ArgumentNullException("projectHelper");

            // Nodes without an entry get an empty list, so their ServerPlan has no objects. This
            // covers disabled or removed nodes and nodes with no matching object plan.
            if (NodeObjectPlans.GetValueOrDefault(node) == null)
            {
                return new List<ObjectPlan>();
            }

            // Object plans without a document reference, or whose project the resolver cannot
            // find, are dropped; the rest are grouped by resolved project.
            var groups = (from plan in NodeObjectPlans[node]
                          where plan.DocumentReference != null
                          let project = ProjectResolver.GetProject(plan.DocumentReference.ProjectId, plan.DocumentReference.ProjectName)
                          where project != null
                          let objectId = ObjectId.Create(plan.DocumentReference)
                          group plan by project)
                .ToDictionary(item => item.Key, item => item.ToList());
            
            // When a node hosts objects from more than one project, the project name is appended
            // to keep same-named objects apart. For example, item "Sales" of project "P" on link
            // key "n1" in a multi-node plan becomes "n1:Sales-P" before uniquing.
            var useProjectName = groups.Count > 1;
            // For each object this collects its key, the document holding its dimension
            // definitions and its optimization statistics. It also builds timeFieldsFilter: the
            // item's DateTime dimensions other than the document's main time dimension. Sorting by
            // type, name and key fixes the output order.
            var projectOptimizations = from pair in groups
                                       let project = pair.Key
                                       from item in pair.Value
                                       let objectId = ObjectId.Create(item.DocumentReference)
                                       let planKey = GetObjectPlanKey(nodeKey, item.Name, useProjectName ? project.Name : String.Empty)
                                       let holder = (IDimensionItemsHolder)projectHelper.GetDocument(project, objectId)
                                       let timeFieldsFilter = (from dimension in item.DimensionItems
                                                               let dimensionItem = holder.Items.GetItemOrDefault(dimension.DimensionId)
                                                               where dimensionItem != null && dimensionItem.Type == ETypeKind.DateTime && dimension.DimensionId != holder.TimeDimensionId
                                                               select dimension.DimensionId).Distinct().ToHashSet()
                                       let objectPlanOptimization = projectHelper.GetObjectPlanOptimization(project.Id, objectId)
                                       orderby objectId.ObjectType, objectId.Name, planKey
                                       select new { project, item, objectId, planKey, holder, timeFieldsFilter, objectPlanOptimization };

            var objects = projectOptimizations.Select(a =>
                         {
                             // IndexingDepth is the requested depth plus one, capped at the item's
                             // dimension count, or 0 when unset: depth 2 with 5 dimensions gives
                             // 3, and depth 7 with 5 gives 5.
                             var plan = new ObjectPlan(a.planKey, a.project.SourceId, a.objectId)
                             {
                                 DateRange = new DateTimeRange(a.item.From, a.item.To),
                                 Frequency = a.item.Frequency.ToFrequency(),
                                 IndexingDepth = a.item.IndexingDepth.HasValue ? Math.Min(a.item.IndexingDepth.Value + 1, a.item.DimensionItems.Length) : 0
                             };


                             // Dimensions missing from the holder are skipped. Null value ids
                             // become empty strings and are deduplicated, and NotEqual filters
                             // become excluding plans. DateTime dimensions get no optimized
                             // dimension, and only those in timeFieldsFilter get a time index
                             // capacity; the rest get 0. Value index capacity is 1.7 times the
                             // distinct value count, truncated, so 3 distinct values give 5.
                             var dimensions = from dimension in GetItemDimensions(a.item, a.objectId.ObjectType)
                                              let dimensionItem = a.holder.Items.GetItemOrDefault(dimension.DimensionId)
                                              where dimensionItem != null
                                              let filterValues = dimension ?? new DimensionFilterValues()
                                              let values = filterValues.Values.Select(value => value.Id ?? String.Empty)
                                              let excluding = dimension.FilterType == EFilterType.NotEqual
                                              let optimizedDimension = dimensionItem.Type != ETypeKind.DateTime ? projectHelper.GetOptimizedDimension(a.project.Id, dimensionItem.Id) : null
                                              let optimization = GetDimensionOptimizationPlan(a.project, dimensionItem, optimizedDimension, a.objectId.ObjectType)
                                              let timeDimensionId = a.timeFieldsFilter.Contains(dimension.DimensionId) ? dimension.DimensionId : String.Empty
                                              let timeIndexDictionaryCapacity = GetIndexDictionaryCapacity(a.objectPlanOptimization, timeDimensionId, a.item.Frequency)
                                              let valueIndexDictionaryCapacity = (ulong)(optimizedDimension != null ? CapacityCoefficient * optimizedDimension.DistinctValuesCount : 0)
                                              select new DimensionPlan(dimension.DimensionId, excluding, values.Distinct(), optimization, timeIndexDictionaryCapacity, valueIndexDictionaryCapacity);

                                             plan.Dimensions.Add(dimensions);

                             // Keeps only time fields that are also non-main DateTime dimensions
                             // of the item; a null list counts as empty.
                             plan.TimeFields.Add((a.item.TimeFields ?? Enumerable.Empty<string>()).Distinct().Where(field => a.timeFieldsFilter.Contains(field)));
                             // Processes also reserve capacity for nested rows in the upper 32
                             // bits. The index capacity uses the document's main time dimension
                             // and the item's own date range.
                             plan.DataCollectionCapacity = GetDataCollectionCapacity(a.objectPlanOptimization, a.holder.TimeDimensionId, a.item.Frequency, a.objectId.ObjectType == ObjectType.Process);
                             plan.IndexDictionaryCapacity = GetIndexDictionaryCapacity(a.objectPlanOptimization, a.holder.TimeDimensionId, a.item.Frequency, new DateTimeRange(a.item.From, a.item.To));

                             return plan;
                         });

            var nodeObjects = objects.ToList();

            // Translation tables are added only for nodes hosting at least one object; in that
            // case every table of each project in groups is included.
            if (nodeObjects.Any())
            {
                var translations =
                    (from project in groups.Keys
                     from translation in project.TranslationTables.GetAll()
                     let objectId = new ObjectId(translation.DocumentId, translation.Name, ObjectType.TranslationTable)
                     let translationKey = GetObjectPlanKey(nodeKey, translation.Name, useProjectName ? project.Name : String.Empty)
                     select
                         new { project, translation, objectId, translationKey, objectPlanOptimization = projectHelper.GetObjectPlanOptimization(project.Id, objectId) }).Select
                        (a =>
                         {
                             var plan = new ObjectPlan(a.translationKey, a.project.SourceId, a.objectId);
                             
                             // Translation dimensions carry no filter or optimization and zero
                             // index capacities. With no time dimension, the data capacity is 1.7
                             // times the row count, so 1000 rows give 1700.
                             var dimensions = a.translation.Dimensions().Select(dimension => new DimensionPlan(dimension.Key, null, null, 0, 0));
                             plan.Dimensions.Add(dimensions);
                             plan.DataCollectionCapacity = GetDataCollectionCapacity(a.objectPlanOptimization, null, default(ETimeInterval));

                             return plan;
                         });

                nodeObjects.AddRange(translations);
            }
                     
            return nodeObjects;
        }

        /// <summary>
        /// Process objects additionally get every known process property not already listed,
        /// compared case-insensitively, as an unfiltered dimension; other object types return the
        /// item's dimensions unchanged.
        /// </summary>
        private IEnumerable<DimensionFilterValues> GetItemDimensions(NodeObjectPlan objectPlan, ObjectType objectType)
        {
            if (objectPlan == null)
                throw new ArgumentNullException("objectPlan");

            if (objectType == ObjectType.Process)
            {
                var dimensionSet = objectPlan.DimensionItems.Select(dimension => dimension.DimensionId).ToHashSet();
                var processProperties = ProcessMetadata.KnownProperties.Where(property => !dimensionSet.Contains(property.Key, StringComparer.OrdinalIgnoreCase)).Select(property => new DimensionFilterValues(property.Key));
                return objectPlan.DimensionItems.Concat(processProperties);
            }

            return objectPlan.DimensionItems;
        }

        /// <summary>
        /// ASCII storage applies only to string or text dimensions when the project enables it. The
        /// dictionary threshold is the dictionary size only for dimensions marked as dictionaries.
        /// Known properties of process objects always get a plan with the first flag set. Without
        /// statistics the result is the shared ASCII plan or null; otherwise the first flag is set
        /// only for not-nullable dimensions that are neither string, text nor link.
        /// </summary>
        private DimensionOptimizationPlan GetDimensionOptimizationPlan(Project project, DimensionItem dimension, GlobalPlanDimension dimensionPlan, ObjectType objectType)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            if (dimension == null)
                throw new ArgumentNullException("dimension");
            
            var asciiOnly = dimension.Type.IsStringOrText() && project.ConfigurationSettings.StoreStringsAsAsciiOnNodes;
            var dictionarythreshold = dimensionPlan != null && dimensionPlan.IsDictionary ? dimensionPlan.DictionarySize : 0;
            if (objectType == ObjectType.Process && ProcessMetadata.KnownProperties.Contains(dimension.Id))
            {
                var dimensionType = dimensionPlan != null ? dimensionPlan.Type : (TypeCode?)null;
                return new DimensionOptimizationPlan(true, dimensionType, dictionarythreshold, asciiOnly);
            }

            if (dimensionPlan == null)
            {
                return asciiOnly ? DimensionOptimizationPlan.AsciiString : null;
            }
            
            return new DimensionOptimizationPlan(!dimension.Type.IsStringOrText() && dimension.Type != ETypeKind.Link && dimensionPlan.IsNotNullable, dimensionPlan.Type, dictionarythreshold, asciiOnly);
        }

        /// <summary>
        /// Prefers a positive measured average from the statistics. Otherwise it returns 0 for
        /// types that are not string, text or link, and an estimate from the declared length for
        /// those that are.
        /// </summary>
        private int GetAverageFieldLength(DimensionItem dimensionItem, GlobalPlanDimension dimensionPlan)
        {
            if (dimensionItem == null)
                throw new ArgumentNullException("dimensionItem");

            if (dimensionPlan != null && dimensionPlan.AverageFieldLength > 0)
                return dimensionPlan.AverageFieldLength;

            if (!dimensionItem.Type.IsStringOrText() && dimensionItem.Type != ETypeKind.Link)
                return 0;

            return GetApproximateCharCount(dimensionItem.Length);
        }

        /// <summary>
        /// Lengths up to 10 are kept, lengths up to 100 halved, and longer ones quartered with
        /// integer division: 8 gives 8, 50 gives 25, 400 gives 100.
        /// </summary>
        private int GetApproximateCharCount(int fieldLength)
        {
            return fieldLength <= 10 ? fieldLength : (fieldLength <= 100 ? fieldLength / 2 : fieldLength / 4);
        }

        /// <summary>
        /// Keys get the node-key prefix only when more than one node is enabled. All keys,
        /// including translation table keys, pass through the instance NameGenerator shared by the
        /// whole conversion.
        /// </summary>
        public string GetObjectPlanKey(string nodeKey, string objectKey, string projectName = null)
        {
            var itemName = String.IsNullOrEmpty(projectName) ? objectKey : String.Format("{0}-{1}", objectKey, projectName);
            if (IsSingleNode)
            {
                return GetUniqueName(itemName);
            }

            return GetUniqueName(String.Format("{0}:{1}", nodeKey, itemName));
        }

        public string GetUniqueName(string name)
        {
            return NameGenerator.GetName(name);
        }

        /// <summary>
        /// The low bits hold ceil(1.7 × RowsCount / n), where n is 1 without a time dimension, or
        /// else the interval count of that dimension's range. With the process flag and nested
        /// counts, ceil(1.7 × first nested RowCount / n) is shifted into the upper 32 bits: 1000
        /// rows, 500 nested rows and n = 10 give (85 &lt;&lt; 32) + 170. Returns 0 when the
        /// statistics or the dimension's range are missing.
        /// </summary>
        private static ulong GetDataCollectionCapacity(ObjectPlanOptimization optimizationPlan, string timeDimensionId, ETimeInterval timeInterval, bool includeProcessStepsCapacity = false)
        {
            if (optimizationPlan == null)
                return 0;

            int timeDimensionsCount = 1;
            if (!String.IsNullOrEmpty(timeDimensionId))
            {
                var dateRange = optimizationPlan.DateRanges.FirstOrDefault(range => range.DimensionId == timeDimensionId);

                if (dateRange == null)
                    return 0;
                
                timeDimensionsCount = GetIntervalsCount(dateRange.MinDate, dateRange.MaxDate, timeInterval);
            }

            return (ulong)(includeProcessStepsCapacity && optimizationPlan.NestedRowCounts.Any() ? (long)Math.Ceiling(CapacityCoefficient * optimizationPlan.NestedRowCounts.First().RowCount / timeDimensionsCount) << 32 : 0) + (ulong)Math.Ceiling(CapacityCoefficient * optimizationPlan.RowsCount / timeDimensionsCount);
        }

        /// <summary>
        /// Returns 0 without statistics, a time dimension or its range. The span runs from the
        /// earlier of the range minimum and planRange.Left to planRange.Right; a null Left leaves
        /// the minimum. When Right is null, the span ends at the range maximum and the count is
        /// doubled. So 30 daily intervals give 51 with a Right bound and 102 without.
        /// </summary>
        private static ulong GetIndexDictionaryCapacity(ObjectPlanOptimization optimizationPlan, string timeDimensionId, ETimeInterval timeInterval, DateTimeRange planRange = default(DateTimeRange))
        {
            if (optimizationPlan == null || String.IsNullOrEmpty(timeDimensionId))
                return 0;

            var dateRange = optimizationPlan.DateRanges.FirstOrDefault(range => range.DimensionId == timeDimensionId);

            if (dateRange == null)
                return 0;

            var from = new DateTime(Math.Min(dateRange.MinDate.Ticks, (planRange.Left ?? DateTime.MaxValue).Ticks));
            var to = planRange.Right ?? dateRange.MaxDate;
            var divider = planRange.Right != null ? 1 : 2;
            var timeDimensionsCount = GetIntervalsCount(from, to, timeInterval);

            return (ulong)Math.Ceiling(CapacityCoefficient * divider * timeDimensionsCount);
        }

        /// <summary>
        /// Aligns both ends to whole intervals, then counts the units between them, truncating
        /// partial units. Months compare only year and month: a start in month 11 and an end in
        /// month 2 of the next year give 12 + 2 − 11 = 3. Any frequency other than the six listed
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static int GetIntervalsCount(DateTime fromDate, DateTime toDate, ETimeInterval timeInterval)
        {
            if (fromDate > toDate)
            {
                throw new InvalidOperationException("fromDate > toDate");
            }

            var frequency = timeInterval.ToFrequency();
            var intervalStart = fromDate.IntervalStart(timeInterval, default(CalendarOptions));
            var intervalEnd = toDate.IntervalEnd(timeInterval, default(CalendarOptions));

            switch (frequency)
            {
                case Frequency.Seconds:
                    return (int) (intervalEnd - intervalStart).TotalSeconds;
                case Frequency.Minutes:
                    return (int)(intervalEnd - intervalStart).TotalMinutes;
                case Frequency.Hours:
                    return (int) (intervalEnd - intervalStart).TotalHours;
                case Frequency.Days:
                    return (int) (intervalEnd - intervalStart).TotalDays;
                case Frequency.Months:
                    return (intervalEnd.Year - intervalStart.Year) * 12 + intervalEnd.Month - intervalStart.Month;
                case Frequency.Years:
                    return intervalEnd.Year - intervalStart.Year;
                default:
                    throw new ArgumentOutOfRangeException("timeInterval");
            }
        }
        #endregion

        /// <summary>
        /// Indexes the optimization statistics by project id, then by dimension id or object id.
        /// Null collections and null entries are skipped, and a duplicate dimension id or object id
        /// within one project makes ToDictionary throw ArgumentException.
        /// </summary>
        private sealed class ProjectHelper
        {
            public ProjectHelper(IEnumerable<GlobalPlanDimension> dimensions, IEnumerable<ObjectPlanOptimization> planOptimizations)
            {
                OptimizedDimensions = (from dimension in (dimensions ?? Enumerable.Empty<GlobalPlanDimension>()).Where(dimension => dimension != null)
                                       group dimension by dimension.ProjectId
                                           into @group
                                           select new { @group.Key, items = @group.ToDictionary(item => item.DimensionId) })
                    .ToDictionary(item => item.Key, item => item.items);
                ObjectPlanOptimizations = (from planOptimization in (planOptimizations ?? Enumerable.Empty<ObjectPlanOptimization>()).Where(planOptimization => planOptimization != null)
                                           let objectId = ObjectId.Create(planOptimization.DocumentReference)
                                           group planOptimization by planOptimization.DocumentReference.ProjectId)
                    .ToDictionary(group => group.Key, group => group.ToDictionary(item => ObjectId.Create(item.DocumentReference)));
            }

            private IDictionary<Guid, Dictionary<string, GlobalPlanDimension>> OptimizedDimensions { get; set; }

            private IDictionary<Guid, Dictionary<ObjectId, ObjectPlanOptimization>> ObjectPlanOptimizations { get; set; }

            /// <summary>
            /// Fetches the object through the project's accessor for its object type, by id and
            /// name.
            /// </summary>
            public IIdentifiable GetDocument(Project project, ObjectId id)
            {
                if (project == null)
                    throw new ArgumentNullException("project");

                return project.GetAccessor(id.ObjectType)[id.Id, id.Name];
            }

            /// <summary>
            /// Returns null when the project or the dimension has no statistics;
            /// GetDimensionOptimizationPlan then falls back to its no-statistics branch.
            /// </summary>
            public GlobalPlanDimension GetOptimizedDimension(Guid projectId, string dimensionId)
            {
                var dimensions = OptimizedDimensions.GetValueOrDefault(projectId);

                if (dimensions == null)
                    return null;

                return dimensions.GetValueOrDefault(dimensionId);
            }

            /// <summary>
            /// Returns null when no statistics exist for the project or object, which makes both
            /// capacity helpers return 0.
            /// </summary>
            public ObjectPlanOptimization GetObjectPlanOptimization(Guid projectId, ObjectId objectId)
            {
                var optimizations = ObjectPlanOptimizations.GetValueOrDefault(projectId);
                
                if (optimizations == null)
                    return null;
                
                return optimizations.GetValueOrDefault(objectId);
            }
        }
    }
}
