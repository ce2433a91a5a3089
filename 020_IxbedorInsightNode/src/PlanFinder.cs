/*
 * Chooses which server's plan should serve a query on an object, or which plans an update touches.
 * The factory methods gather object plans from server plans and resolve each one's metadata and
 * linked processes. The constructor indexes them by source and object, then by plan key. A query
 * becomes a parameters object that rates every plan of the object; the rated set is cached per
 * parameters, failed plans are dropped, and among the top-rated survivors one server and then one
 * of its plans are picked at random. GetOptimalServer instead picks the server holding the most
 * top-rated plans across objects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using Extensions = IxbeDor.Insight.Common.Extensions;

namespace Ixbedor.Insight.Node {
    public sealed class PlanFinder {
        /// <summary>
        /// The plan sequence is first enumerated here, so the metadata lookups set up in the Create
        /// factory run during construction.
        /// </summary>
        private PlanFinder(MetadataService metadataService, IEnumerable<PlanFinderPlan> plans) {
            if (metadataService == null)
                throw new ArgumentNullException("metadataService");

            if (plans == null)
                throw new ArgumentNullException("plans");

            MetadataService = metadataService;

            // Two plans with the same key under the same source and object make the inner
            // ToDictionary throw an ArgumentException.
            Plans = plans.GroupBy(item => CreateObjectSource(item.ObjectPlan))
                .ToDictionary(item => item.Key, item => item.ToDictionary(p => p.ObjectPlan.Key).AsReadOnly())
                .AsReadOnly();

            // Taken from the same grouping keys, so a source counts as available exactly when it
            // has at least one plan.
            AvailableSources = Plans.Keys.Select(item => item.SourceId).Distinct().ToHashSet().AsReadOnly();

            // Starts empty and fills lazily through FindPlansInCahe; nothing removes entries, so
            // it grows with each distinct parameters value for the life of this instance.
            PlansByParameters = new ConcurrentDictionary<IPlanFinderParameters, ReadOnlyObjectPlansCollection>();
        }

        private MetadataService MetadataService { get; }

        private ReadOnlyDictionary<ObjectSource, ReadOnlyDictionary<string, PlanFinderPlan>> Plans { get; }

        private ReadOnlyHashSet<SourceId> AvailableSources { get; }

        private ConcurrentDictionary<IPlanFinderParameters, ReadOnlyObjectPlansCollection> PlansByParameters { get; }

        /// <summary>
        /// Builds a MetadataService from the resolver, then goes through the MetadataService
        /// overload.
        /// </summary>
        public static PlanFinder Create(IProjectResolver projectResolver, IEnumerable<ServerPlan> plans) {
            if (projectResolver == null)
                throw new ArgumentNullException("projectResolver");

            if (plans == null)
                throw new ArgumentNullException("plans");

            var metadataService = MetadataService.Create(projectResolver);
            return Create(metadataService, plans);
        }

        /// <summary>
        /// Gives a finder over a single server plan whose metadata comes from indexing the
        /// container by source id.
        /// </summary>
        public static PlanFinder Create(ProjectContainer projects, ServerPlan plan) {
            if (projects == null)
                throw new ArgumentNullException("projects");

            if (plan == null)
                throw new ArgumentNullException("plan");

            var metadataService = new MetadataService(sourceId => projects[sourceId]);
            return Create(metadataService, new[] {plan});
        }

        public static PlanFinder Create(MetadataService metadataService, IEnumerable<ServerPlan> serverPlans) {
            if (metadataService == null)
                throw new ArgumentNullException("metadataService");

            if (serverPlans == null)
                throw new ArgumentNullException("serverPlans");

            // Null server plans are skipped. Each object plan becomes one PlanFinderPlan tagged
            // with its server key; the query stays deferred until the constructor enumerates it.
            var plans = from serverPlan in serverPlans.Where(serverPlan => serverPlan != null)
                let objectPlans = serverPlan.Plans
                from objectPlan in objectPlans
                let metadata = metadataService.GetMetadata(objectPlan.SourceId, objectPlan.ObjectId)
                let processes = objectPlan.GetLinkedProcesses(metadata).ToHashSet().AsReadOnly()
                select new PlanFinderPlan(serverPlan.ServerKey, objectPlan, processes);

            return new PlanFinder(metadataService, plans);
        }

        public PlanFinderResult FindPlan(ObjectQueryParameters parameters, LogWriter log = null) {
            var planFinderParameters = GetPlanFinderParameters(parameters);
            return FindPlan(planFinderParameters, log);
        }

        public PlanFinderResult FindPlan(ProcessReaderParameters parameters, LogWriter log = null) {
            var planFinderParameters = GetPlanFinderParameters(parameters);
            return FindPlan(planFinderParameters, log);
        }

        /// <summary>
        /// Shared path of both public FindPlan overloads: a cached rating, then a random pick among
        /// the best. Returns null when nothing is usable, after printing the reason to the log if
        /// one is given.
        /// </summary>
        private PlanFinderResult FindPlan(IPlanFinderParameters parameters, LogWriter log = null) {
            var plans = FindPlansInCahe(parameters);
            return SelectOptimalPlan(plans, log);
        }

        /// <summary>
        /// Unlike FindPlan, this calls FindPlans directly, so last-date lookups are rated afresh on
        /// every call and never stored in the cache.
        /// </summary>
        public PlanFinderResult FindLastDatePlanKey(SourceId sourceId, ObjectId objectId,
            UserFilterValues filters, LogWriter log = null) {
            if (sourceId == null)
                throw new ArgumentNullException("sourceId");

            var planFinderParameters = GetPlanFinderParameters(sourceId, objectId, filters);
            var plans = FindPlans(planFinderParameters);
            return SelectOptimalPlan(plans, log);
        }

        public IReadOnlyCollection<PlanFinderResult> FindAllPlans(ObjectQueryParameters parameters) {
            var planFinderParameters = GetPlanFinderParameters(parameters);
            return FindAllPlans(planFinderParameters);
        }

        public IReadOnlyCollection<PlanFinderResult> FindAllPlans(ProcessReaderParameters parameters) {
            var planFinderParameters = GetPlanFinderParameters(parameters);
            return FindAllPlans(planFinderParameters);
        }

        /// <summary>
        /// Returns every successful rated plan, not only the top-rated ones; an empty result
        /// carries no reason to the caller.
        /// </summary>
        private IReadOnlyCollection<PlanFinderResult> FindAllPlans(IPlanFinderParameters parameters) {
            return FindPlansInCahe(parameters);
        }

        public static string GetOptimalServer(IEnumerable<PlanFinderResult> plans) {
            if (plans == null)
                throw new ArgumentNullException("plans");

            // Within each object source only its highest-rated plans count. Example: object S1 has
            // top plans on servers A and B, object S2 only on A; the counts become A=2 and B=1, so
            // A is returned.
            var optimals = from planGroup in plans.GroupBy(plan => plan.ObjectSource)
                from optimalPlans in SelectTopRatedPlans(planGroup)
                select new {planGroup, optimalPlans};

            var counts = optimals.GroupBy(a => a.optimalPlans.ServerKey, a => a.optimalPlans)
                .Select(serverGroup => Pair.Create(serverGroup.Key, serverGroup.Count()));

            var maxServers = new List<string>();
            // Starting at int.MinValue lets the first count always win; equal counts are collected
            // so ties are broken at random. With no plans the list stays empty and null is
            // returned.
            int maxCount = int.MinValue;
            foreach (var count in counts) {
                if (count.Value >= maxCount) {
                    if (count.Value > maxCount) {
                        maxCount = count.Value;
                        maxServers.Clear();
                    }

                    maxServers.Add(count.Key);
                }
            }

            return GetRandomItem(maxServers);
        }

        public IEnumerable<PlanFinderResult> FindPlanKeys(ObjectUpdate update) {
            if (update == null)
                throw new ArgumentNullException("update");

            var objectSource = new ObjectSource(update.SourceId, update.ObjectId);
            ReadOnlyDictionary<string, PlanFinderPlan> plans;
            // No rating happens here: every plan of the object whose date range meets the load or
            // the delete range is returned with zero scores. The query is deferred and runs when
            // the caller enumerates it; an unknown source and object gives an empty sequence.
            if (Plans.TryGetValue(objectSource, out plans))
                return plans.Values
                    .Select(plan => new {plan, objectPlan = plan.ObjectPlan})
                    .Where(a => (update.LoadRange.HasValue &&
                                 a.objectPlan.DateRange.Intersects(update.LoadRange.Value, update.IncludeRightDate))
                                || (update.DeleteRange.HasValue &&
                                    a.objectPlan.DateRange.Intersects(update.DeleteRange.Value, update.IncludeRightDate)))
                    .Select(a => new PlanFinderResult(a.plan, 0, 0));

            return Enumerable.Empty<PlanFinderResult>();
        }


        public bool IsSourceIdAvailable(SourceId sourceId) {
            return AvailableSources.Contains(sourceId);
        }

        /// <summary>
        /// Rates every plan of the object with AnalyzePlan, then Create keeps the successful
        /// results or, if none succeed, records why.
        /// </summary>
        private ReadOnlyObjectPlansCollection FindPlans(IPlanFinderParameters parameters) {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            ReadOnlyDictionary<string, PlanFinderPlan> plans;
            if (Plans.TryGetValue(parameters.ObjectSource, out plans)) {
                var results = plans.Values.Select(plan => parameters.AnalyzePlan(plan));
                return ReadOnlyObjectPlansCollection.Create(results);
            }

            return ReadOnlyObjectPlansCollection.Empty;
        }

        private ReadOnlyObjectPlansCollection FindPlansInCahe(IPlanFinderParameters parameters) {
            // Keyed by the parameters object with its own equality, so cache hits depend on how
            // each parameters type compares. Under contention GetOrAdd may run FindPlans more than
            // once for a key, keeping one result.
            return PlansByParameters.GetOrAdd(parameters, key => FindPlans(key));
        }

        private static PlanFinderResult SelectOptimalPlan(ReadOnlyObjectPlansCollection plans,
            LogWriter log = null) {
            if (plans == null)
                throw new ArgumentNullException("plans");

            // Empty means no plan exists or every plan failed; Details holds the reason. The log
            // is written only when one is given.
            if (!plans.Any()) {
                log?.Print(plans.Details);
                return null;
            }

            // Grouping by server before the draw gives each server an equal chance whatever its
            // number of top plans. Example: server A has three top plans and B one; B's plan is
            // chosen half the time and each of A's a sixth.
            var randomPlanByServer = SelectTopRatedPlans(plans).GroupBy(item => item.ServerKey).ToList();
            return GetRandomItem(GetRandomItem(randomPlanByServer).ToList());
        }

        /// <summary>
        /// Keeps the plans whose rating compares equal to the maximum, since none can exceed it;
        /// ratings 2, 5, 5 leave the two plans rated 5.
        /// </summary>
        private static IEnumerable<PlanFinderResult> SelectTopRatedPlans(IEnumerable<PlanFinderResult> plans) {
            var collection = plans.AsCollection();
            var sufficientRating = collection.Max(x => x.Rating);

            return collection.Where(plan => plan.Rating.CompareTo(sufficientRating) >= 0);
        }

        /// <summary>
        /// Single-item and empty lists skip the draw; an empty list yields default(T), null for
        /// reference types.
        /// </summary>
        public static T GetRandomItem<T>(IReadOnlyList<T> items) {
            if (items == null)
                throw new ArgumentNullException("items");

            if (items.Count <= 1)
                return items.FirstOrDefault();

            // Gives an index from 0 to Count - 1, so every item is reachable.
            int index = ThreadSafeRandom.Next(items.Count);
            return items[index];
        }

        private static ObjectSource CreateObjectSource(ObjectPlan plan) {
            if (plan == null)
                throw new ArgumentNullException("plan");

            return new ObjectSource(plan.SourceId, plan.ObjectId);
        }

        /// <summary>
        /// A successful collection holds only plans without failure details and has empty Details;
        /// an empty one carries the text explaining why no plan can be used.
        /// </summary>
        private sealed class ReadOnlyObjectPlansCollection : ReadOnlyCollection<PlanFinderResult> {
            private ReadOnlyObjectPlansCollection(IList<PlanFinderResult> plans) :
                base(plans) {
                Details = string.Empty;
            }

            private ReadOnlyObjectPlansCollection(string details) :
                base(new PlanFinderResult[0]) {
                Details = details;
            }


            public string Details { get; }

            /// <summary>
            /// Built through Create with no plans, so it carries the no-plans message rather than
            /// empty Details, and SelectOptimalPlan prints that message for objects without plans.
            /// </summary>
            public static readonly ReadOnlyObjectPlansCollection Empty = Create(new PlanFinderResult[0]);

            public static ReadOnlyObjectPlansCollection Create(IEnumerable<PlanFinderResult> plans) {
                if (plans == null)
                    throw new ArgumentNullException("plans");

                var planCollection = plans.AsCollection();
                if (!planCollection.Any()) {
                    var detailDetials = $"There are no object plans for the object.";
                    return new ReadOnlyObjectPlansCollection(detailDetials);
                }

                // A plan counts as usable only when its FailureDetails is null or empty.
                var successfulPlans = planCollection.Where(plan => string.IsNullOrEmpty(plan.FailureDetails)).ToList();
                if (!successfulPlans.Any()) {
                    var log = LogBuilder.Create();
                    // The report counts distinct plan keys, not results: plan p1 failing on
                    // servers A and B plus p2 failing on C gives "There are 2 object plans", then
                    // one entry per key listing its servers.
                    var groupByPlan = planCollection.GroupBy(plan => plan.ObjectPlanKey).ToList();

                    string head = groupByPlan.Count > 1
                        ? $"There are {groupByPlan.Count} object plans for the object, but they can not be used for the following reasons:"
                        : "There is 1 object plan for the object, but it can not be used for the following reasons:";
                    log.Append(head, delimeted : true);

                    foreach (var group in groupByPlan) {
                        var serverNames = string.Join(", ", group.Select(item => $"\"{item.ServerKey}\""));
                        // Only the first result's failure text is shown for each key, whatever the
                        // other servers reported.
                        var details = group.First().FailureDetails;
                        log.Append($"Object plan \"{group.Key}\" on server {serverNames}:", delimeted : true);
                        log.Append($" - {details}", delimeted : true);
                    }
                    return new ReadOnlyObjectPlansCollection(log.ToString());
                }

                return new ReadOnlyObjectPlansCollection(successfulPlans);
            }
        }

        private IPlanFinderParameters GetPlanFinderParameters(ObjectQueryParameters parameters) {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            return ObjectQueryPlanFinderParameters.Create(MetadataService, parameters);
        }

        private IPlanFinderParameters GetPlanFinderParameters(ProcessReaderParameters parameters) {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            return ProcessReaderPlanFinderParameters.Create(MetadataService, parameters);
        }

        private IPlanFinderParameters GetPlanFinderParameters(SourceId sourceId, ObjectId objectId,
            UserFilterValues filters) {
            return LastDateQueryPlanFinderParameters.Create(MetadataService, sourceId, objectId, filters);
        }

        /// <summary>
        /// System.Random is not thread-safe, so each thread lazily gets its own instance seeded
        /// from one shared generator; the lock guards only that shared seed source.
        /// </summary>
        private static class ThreadSafeRandom {
            /// <summary>
            /// ThreadStatic fields get no per-thread initializer, so every thread first sees null
            /// here and creates its generator on first use.
            /// </summary>
            [ThreadStatic] private static Random Local;

            public static int Next(int maxValue) {
                Random inst = Local;
                if (inst == null) {
                    int seed;
                    lock (SyncRoot) {
                        seed = Global.Next();
                    }

                    Local = inst = new Random(seed);
                }

                return inst.Next(maxValue);
            }

            private static readonly object SyncRoot = new object();
            private static readonly Random Global = new Random();
        }
    }
}
