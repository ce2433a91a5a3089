/*
 * Builds the filters used to read process instances and their steps. Row-container filters are
 * flat key/value conditions handed to RowContainerFilters. ProcessFilter objects are per-item
 * predicates that read instance or step data through the shared ProcessAccessor. Most public
 * methods take every ProcessReaderParameters set at once, then either intersect their time windows
 * (starting from DateTimeRange.Infinity) or emit one filter per set. Dimension conditions are
 * split into plain ones, which become value filters, and translated ones, which are checked
 * against translation tables. Every nested filter sets IsEmptyFilter when it has nothing to test
 * and implements IsStatisyCore as the per-item test.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;

namespace Ixbedor.Insight.Node.Services.Processes
{
    /// <summary>
    /// Generic over the instance model and the step model so that instance-level and step-level
    /// filters share one accessor. Within this class, Project is read by the path-selection,
    /// instance-filter and expression-filter builders, and Parameters is read only when
    /// GetExpressionFilter hands it to the expression visitor.
    /// </summary>
    internal sealed class ProcessFilterBuilder<TInstanceModel, TStepModel>
    {
        /// <summary>
        /// All three arguments are required and are stored as given; a null for any of them throws
        /// ArgumentNullException before anything is assigned.
        /// </summary>
        public ProcessFilterBuilder(
            ProcessReaderParameters parameters,
            Project project,
            ProcessAccessor<TInstanceModel, TStepModel> dataAccessor
            )
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (dataAccessor == null)
            {
                throw new ArgumentNullException("dataAccessor");
            }
            Parameters = parameters;
            Project = project;
            DataAccessor = dataAccessor;
        }

        /// <summary>
        /// The parameter set this builder was created for; the list-taking methods below use their
        /// allParameters argument instead.
        /// </summary>
        public ProcessReaderParameters Parameters { get; }

        public Project Project { get; }

        /// <summary>
        /// Every filter built here is constructed with this accessor, so all of them read instance
        /// and step data the same way.
        /// </summary>
        public ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; }

        /// <summary>
        /// Produces a single equality condition on the instance id key and passes null for the
        /// process-filter part, so only that one value filter applies.
        /// </summary>
        public RowContainerFilters<TInstanceModel> GetContainerInstanceIdFilter(Guid instanceId)
        {
            return RowContainerFilters<TInstanceModel>.Create(
                Sequence.Single(Pair.Create(ProcessMetadata.InstanceId.Key, FilterValue.Equal(instanceId))), null);
        }

        /// <summary>
        /// Collects every value condition for the row-container query into one flat list of
        /// key/FilterValue pairs, in this order: changed-date bounds, finished/violated/reopened
        /// flags, selected instance ids and steps, plain dimension conditions, dimension-id
        /// conditions, user filters, and translation exclusions. The same key can appear several
        /// times, for example one InstanceId equality per parameter set that selects an instance.
        /// The caller's process filters are passed through unchanged.
        /// </summary>
        public RowContainerFilters<TInstanceModel>
            GetContainerFilters(IEnumerable<ProcessReaderParameters> allParameters,
                IEnumerable<RowContainerProcessFilter<TInstanceModel>> containerProcessFilters,
                InternalInstanceFilter instanceFilter,
                DimensionMetadataCollection dimensions,
                ReadOnlyDictionary<string, ReadOnlyDictionary<object, object>> translations,
                DateTime currentTime
            )
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            if (containerProcessFilters == null)
            {
                throw new ArgumentNullException("containerProcessFilters");
            }
            if (instanceFilter == null)
            {
                throw new ArgumentNullException("instanceFilter");
            }
            if (dimensions == null)
            {
                throw new ArgumentNullException("dimensions");
            }
            if (translations == null)
            {
                throw new ArgumentNullException("translations");
            }

            List<KeyValuePair<string, FilterValue>> valueFilters = new List<KeyValuePair<string, FilterValue>>();

            // The parameter sets are enumerated by several separate queries below, and all of them
            // read this one collection.
            var allParametersCollection = allParameters.AsCollection();

            // The changed-date window is the intersection of every parameter set's window. Its
            // bounds become a half-open condition: the left bound uses >= and the right bound uses
            // <, so an instance changed exactly at the right bound is excluded.
            var interval = GetContainerChangedInterval(allParametersCollection, instanceFilter);
            // A missing bound adds no condition. When the intersection is empty,
            // GetRangeIntersection returns a MinValue-to-MinValue range, and both conditions are
            // added.
            if (interval.Left.HasValue)
            {
                valueFilters.Add(Pair.Create(ProcessMetadata.Changed.Key, FilterValue.GreaterThanOrEqual(interval.Left)));
            }
            if (interval.Right.HasValue)
            {
                valueFilters.Add(Pair.Create(ProcessMetadata.Changed.Key, FilterValue.LessThan(interval.Right)));
            }

            // IsFinished and IsViolated are tri-state: null means no restriction, while true or
            // false adds an equality on the matching metadata key.
            if (instanceFilter.IsFinished.HasValue)
            {
                valueFilters.Add(Pair.Create(ProcessMetadata.IsFinished.Key, FilterValue.Equal(instanceFilter.IsFinished.Value)));
            }

            if (instanceFilter.IsViolated.HasValue)
            {
                valueFilters.Add(Pair.Create(ProcessMetadata.IsViolator.Key, FilterValue.Equal(instanceFilter.IsViolated.Value)));
            }

            // IsReopened is a plain bool, so only true adds a condition; false leaves reopened and
            // non-reopened instances alike.
            if (instanceFilter.IsReopened)
            {
                valueFilters.Add(Pair.Create(ProcessMetadata.IsReopened.Key, FilterValue.Equal(instanceFilter.IsReopened)));
            }

            // One InstanceId equality is added for each parameter set whose selection names an
            // instance.
            var instanceFilters = allParametersCollection
                .Where(parameters => parameters.SelectionFilter.InstanceId.HasValue)
                .Select(parameters => Pair.Create(ProcessMetadata.InstanceId.Key,
                FilterValue.Equal(parameters.SelectionFilter.InstanceId.Value)));

            valueFilters.AddRange(instanceFilters);

            // Steps are handled the same way: one Step equality per parameter set whose selection
            // names a step.
            var stepFilters = allParametersCollection
                .Where(parameters => parameters.SelectionFilter.Step.HasValue)
                .Select(parameters => Pair.Create(ProcessMetadata.Step.Key,
                FilterValue.Equal(parameters.SelectionFilter.Step.Value)));

            valueFilters.AddRange(stepFilters);

            // Dimensions without a translation come from the instance filter's Conditions plus
            // every set's DimensionValueFilters. Each key-to-collection entry is flattened into
            // one pair per FilterValue.
            var containerFilters = GetDimensionFilters(instanceFilter, allParametersCollection, dimensions, false)
                .SelectMany(item => item.Value, (item, filter) => Pair.Create(item.Key, filter));

            // Dimension-id filters whose key is not in the dimension metadata are silently
            // dropped.
            var dimensionIdFilters = from parameters in allParametersCollection
                from item in parameters.DimensionIdFilters
                where dimensions.Contains(item.Key)
                from filter in item.Value
                select Pair.Create(item.Key, filter);

            // For translated dimensions, each entry in translations[key] maps a stored value to
            // its translated value. A stored value is collected when any filter in a group rejects
            // its translated value, and all collected stored values become one NotIn condition per
            // dimension key. For example, with translations {1:"North", 2:"South"} and the filter
            // Equal("North"), key 2 fails and the result is NotIn([2]). A dimension where no
            // translation fails yields no condition. A key missing from translations makes the
            // indexer throw KeyNotFoundException.
            var translationFilters = (from filterGroup in GetDimensionFilters(instanceFilter, allParametersCollection, dimensions, true)
                        .GroupBy(item => item.Key, item => item.Value)
                    from filters in filterGroup
                    let translator = translations[filterGroup.Key]
                    from translation in translator
                    where filters.Any(filter => !FilterValueExtensions.IsSatisfy(filter, translation.Value, EDatabaseType.MS_SQL_Server, null))
                    select new
                    {
                        filterGroup = filterGroup,
                        translation = translation
                    })
                .GroupBy(b => b.filterGroup.Key, b => b.translation.Key)
                .Select(group => Pair.Create(group.Key, FilterValue.NotIn(group)));

            // User filters from all parameter sets, keyed by filter id; the next query builds the
            // same mapping keyed by filter name.
            var ids = allParametersCollection
                .SelectMany(parameters => parameters.UserFilters, (parameters, userFilter) => Pair.Create(userFilter.Key.Id, userFilter.Value))
                .ToDictionary();

            var names = allParametersCollection
                .SelectMany(parameters => parameters.UserFilters, (parameters, userFilter) => Pair.Create(userFilter.Key.Name, userFilter.Value))
                .ToDictionary();

            // This runs only when some user filter exists. A dimension qualifies when its Filter
            // matches by id or by name. The id match wins through the ?? operator, and its values
            // become an In condition on the dimension's key.
            var userFilters = ids.Any() || names.Any() ? dimensions
                .Where(dimension => dimension.Filter != null && (ids.ContainsKey(dimension.Filter.Id) || names.ContainsKey(dimension.Filter.Name)))
                .Select(dimension => new
                    {
                        dimension = dimension,
                        values = ids.GetValueOrDefault(dimension.Filter.Id) ?? names.GetValueOrDefault(dimension.Filter.Name)
                    })
                .Select(b => new
                {
                    dimension = b,
                    filter = FilterValue.In(b.values)
                })
                .Select(b => Pair.Create(b.dimension.dimension.Key, b.filter)) : Enumerable.Empty<KeyValuePair<string, FilterValue>>();


            // The lazy queries above run here, when AddRange enumerates them, so the translation
            // lookup and its KeyNotFoundException happen at this point.
            valueFilters.AddRange(containerFilters);
            valueFilters.AddRange(dimensionIdFilters);
            valueFilters.AddRange(userFilters);
            valueFilters.AddRange(translationFilters);

            return RowContainerFilters<TInstanceModel>.Create(valueFilters, containerProcessFilters);
        }
        /// <summary>
        /// Intersects the TimeInterval of every parameter set. An empty sequence leaves the
        /// Infinity seed, meaning no time restriction.
        /// </summary>
        public DateTimeRange GetTimeInterval(IEnumerable<ProcessReaderParameters> allParameters)
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            return allParameters
                .Select(parameters => parameters.TimeInterval)
                .Aggregate(DateTimeRange.Infinity,
                    (current, interval) =>
                        GetRangeIntersection(interval, current));
        }

        /// <summary>
        /// Intersects the per-set created-date windows built by the overload below. Here
        /// instanceFilter is not checked for null; the overload checks it.
        /// </summary>
        public DateTimeRange GetContainerCreatedInterval(IEnumerable<ProcessReaderParameters> allParameters,
            InternalInstanceFilter instanceFilter)
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            return allParameters.Select(parameters => GetContainerCreatedInterval(parameters, instanceFilter))
                .Aggregate(DateTimeRange.Infinity, (current, interval) => GetRangeIntersection(interval, current));
        }

        /// <summary>
        /// Builds one created-date window. The right bound is the earlier of the set's right bound
        /// and instanceFilter.RightCreatedDate. The left bound is kept only for the Started and
        /// Included matching modes.
        /// </summary>
        public DateTimeRange GetContainerCreatedInterval(ProcessReaderParameters parameters,
            InternalInstanceFilter instanceFilter)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            if (instanceFilter == null)
            {
                throw new ArgumentNullException("instanceFilter");
            }
            DateTime? right = parameters.TimeInterval.Right;
            DateTime? rightCreatedDate = instanceFilter.RightCreatedDate;
            DateTime? earlierRight;
            DateTime? left;
            // The set's right bound is chosen only when it has a value and is strictly earlier
            // than RightCreatedDate, where a null RightCreatedDate compares as DateTime.MaxValue.
            // Otherwise RightCreatedDate is used, and it may be null. For example, right 3 with
            // created 5 gives 3, right 7 with created 5 gives 5, and right null with created 5
            // gives 5.
            if (right.GetValueOrDefault() < (rightCreatedDate ?? DateTime.MaxValue) ? right.HasValue : false)
            {
                earlierRight = right;
            }
            else
            {
                earlierRight = instanceFilter.RightCreatedDate;
            }
            right = earlierRight;
            // Only Started and Included restrict on creation from the left. Every other mode
            // leaves the left side open, so instances created before the window still qualify.
            switch (parameters.IntervalMatching)
            {
                case EIntervalMatching.Started:
                case EIntervalMatching.Included:
                {
                    left = parameters.TimeInterval.Left;
                    break;
                }

                default:
                {
                    left = null;
                    break;
                }
            }

            return new DateTimeRange(left, right);
        }

        /// <summary>
        /// Intersects the per-set changed-date windows. Each set's own IntervalMatching picks its
        /// rule.
        /// </summary>
        private static DateTimeRange GetContainerChangedInterval(IEnumerable<ProcessReaderParameters> allParameters,
            InternalInstanceFilter instanceFilter)
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            return allParameters
                .Select(parameters => GetContainerChangedInterval(parameters, instanceFilter, parameters.IntervalMatching))
                .Aggregate(DateTimeRange.Infinity,
                    (current, interval) =>
                        GetRangeIntersection(interval, current));
        }

        /// <summary>
        /// The matching mode is passed separately from the parameters so that
        /// GetExtendedIntervalFilter can evaluate a Default set as if it were Started.
        /// </summary>
        private static DateTimeRange GetContainerChangedInterval(ProcessReaderParameters parameters,
            InternalInstanceFilter instanceFilter, EIntervalMatching intervalMatching)
        {
            DateTime? cappedRight;
            DateTime? rightChangedDate;
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            if (instanceFilter == null)
            {
                throw new ArgumentNullException("instanceFilter");
            }
            // Default matching puts no bound on the changed date, which leaves the intersection
            // unchanged.
            if (intervalMatching == EIntervalMatching.Default)
            {
                return DateTimeRange.Infinity;
            }
            // Only Finished and Included cap the changed date with the set's own right bound.
            // Other modes rely on RightChangedDate alone.
            switch (intervalMatching)
            {
                case EIntervalMatching.Finished:
                case EIntervalMatching.Included:
                {
                    cappedRight = parameters.TimeInterval.Right;
                    break;
                }

                default:
                {
                    cappedRight = null;
                    break;
                }
            }
            DateTime? right = cappedRight;
            DateTime? changedDate = instanceFilter.RightChangedDate;
            // This is the same earlier-of rule as the created window. For example, Included with
            // [10, 20) and RightChangedDate 15 gives a right bound of 15, while Started with [10,
            // 20) and no RightChangedDate gives an open right side.
            if (right.GetValueOrDefault() < (changedDate ?? DateTime.MaxValue) ? right.HasValue : false)
            {
                rightChangedDate = right;
            }
            else
            {
                rightChangedDate = instanceFilter.RightChangedDate;
            }
            right = rightChangedDate;
            // Whatever the mode, the left bound is always the set's own left bound.
            return new DateTimeRange(parameters.TimeInterval.Left, right);
        }

        /// <summary>
        /// Produces one FullIntervalFilter per parameter set; the results are lazy and are rebuilt
        /// on each enumeration.
        /// </summary>
        public IEnumerable<ProcessFilter<TInstanceModel>> GetFullIntervalFilters(
            IEnumerable<ProcessReaderParameters> allParameters)
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            return allParameters.Select(parameters => GetFullIntervalFilter(parameters));
        }

        public ProcessFilter<TInstanceModel> GetFullIntervalFilter(ProcessReaderParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            // The filter receives the raw TimeInterval and mode; all matching logic lives in
            // FullIntervalFilter.IsStatisyCore.
            return new FullIntervalFilter(DataAccessor, parameters.TimeInterval, parameters.IntervalMatching);
        }

        /// <summary>
        /// Produces one extended interval filter per parameter set, lazily.
        /// </summary>
        public IEnumerable<ProcessFilter<TInstanceModel>> GetExtendedIntervalFilters(
            IEnumerable<ProcessReaderParameters> allParameters, InternalInstanceFilter instanceFilter)
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            return allParameters.Select(parameters => GetExtendedIntervalFilter(parameters, instanceFilter));
        }

        /// <summary>
        /// Chooses the window the extended filter checks, based on the set's mode; instanceFilter
        /// is only dereferenced in the Default branch.
        /// </summary>
        public ProcessFilter<TInstanceModel> GetExtendedIntervalFilter(ProcessReaderParameters parameters,
            InternalInstanceFilter instanceFilter)
        {
            DateTimeRange dateTimeRange;
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            switch (parameters.IntervalMatching)
            {
                // With Default matching, the window is computed as if the mode were Started. It
                // runs from the set's left bound to RightChangedDate, without the set's right
                // bound.
                case EIntervalMatching.Default:
                {
                    dateTimeRange = GetContainerChangedInterval(parameters, instanceFilter,
                        EIntervalMatching.Started);
                    break;
                }

                // With Intersected matching, the set's own window is used unchanged.
                case EIntervalMatching.Intersected:
                {
                    dateTimeRange = parameters.TimeInterval;
                    break;
                }

                // Every other mode gets Infinity, so the resulting filter marks itself empty.
                default:
                {
                    dateTimeRange = DateTimeRange.Infinity;
                    break;
                }
            }
            var interval = dateTimeRange;
            return new ExtendedFilterIntervalFilter(DataAccessor, interval, parameters.IntervalMatching);
        }

        /// <summary>
        /// Returns a single exclusion filter wrapped in a sequence. When hasSteps is false, the
        /// filter removes instances whose path touches any listed step. When hasSteps is true, it
        /// removes only instances whose path consists entirely of listed steps.
        /// </summary>
        public IEnumerable<ProcessFilter<TInstanceModel>> GetExcludeInstanceByStepsFilters(
            IEnumerable<int> excludeStepsFilter, bool hasSteps)
        {
            if (excludeStepsFilter == null)
            {
                throw new ArgumentNullException("excludeStepsFilter");
            }
            return Sequence.Single(new ExcludeInstanceByStepsFilter(DataAccessor, excludeStepsFilter, !hasSteps));
        }

        /// <summary>
        /// Uses the listed steps only when hasSteps is true. Otherwise the list stays empty, which
        /// yields an empty filter that excludes nothing.
        /// </summary>
        public ProcessFilter<TInstanceModel> GetExcludeStepsFilter(IEnumerable<int> excludeStepsFilter, bool hasSteps)
        {
            if (excludeStepsFilter == null)
            {
                throw new ArgumentNullException("excludeStepsFilter");
            }
            List<int> nums = new List<int>();
            if (hasSteps)
            {
                nums.AddRange(excludeStepsFilter);
            }
            // This filter always runs in the all-steps mode, because isAny is false.
            return new ExcludeInstanceByStepsFilter(DataAccessor, nums, false);
        }

        public IEnumerable<ProcessFilter<TInstanceModel>> GetStepPatternFilters(
            IEnumerable<ProcessReaderParameters> allParameters)
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            return allParameters.Select(parameters => GetStepPatternFilter(parameters));
        }

        /// <summary>
        /// Collects the set's step pattern plus each selected sub-path, drops empty sequences, and
        /// turns each remaining one into its string form.
        /// </summary>
        public ProcessFilter<TInstanceModel> GetStepPatternFilter(ProcessReaderParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            var stepsPatterns = Sequence.Single(new ProcessStepSequence(parameters.StepsPatternFilter))
                .Concat(parameters.SelectionFilter.SubPath).Where(item => item.Any())
                .Select(item => item.ToString());
            // If nothing is left, the filter is empty; otherwise an instance must contain every
            // pattern string.
            return new StepsPatternFilter(DataAccessor, stepsPatterns, parameters.CollapsePaths);
        }

        /// <summary>
        /// Flattens the two path filters produced for each parameter set into one sequence.
        /// </summary>
        public IEnumerable<ProcessFilter<TInstanceModel>> GetPathSelectionFilters(
            IEnumerable<ProcessReaderParameters> allParameters)
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            return allParameters.SelectMany<ProcessReaderParameters, ProcessFilter<TInstanceModel>>(parameters => GetPathSelectionFilters(parameters));
        }

        /// <summary>
        /// Always returns two filters. The first keeps instances whose path is in the selected
        /// paths combined with the positively selected swimlane paths. The second drops instances
        /// whose path belongs to a negatively selected swimlane. Either filter is empty when its
        /// path set is empty.
        /// </summary>
        public IEnumerable<ProcessFilter<TInstanceModel>> GetPathSelectionFilters(
            ProcessReaderParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            var selection = parameters.SelectionFilter.Paths.Select(item => item.ToString());

            var swimlanes = parameters.GetSwimlaneGroupsValues(Project);

            // Swimlane group ids not found in the set's SwimlaneGroups are skipped, and each found
            // group contributes all of its paths.
            var swimlanePathes = swimlanes.Values
                .Select(item => new { id = item, swimlaneGroup = parameters.SwimlaneGroups.GetItemOrDefault(item) })
                .Where(b => b.swimlaneGroup != null)
                .SelectMany(b => b.swimlaneGroup.Paths, (b, path) => path);

            var swilmaneSelection = Enumerable.Empty<string>();
            var excludeSwimlanes = Enumerable.Empty<string>();

            // When every swimlane is selected (IsAll), swimlanes do not narrow the paths in either
            // direction.
            if (!swimlanes.IsAll)
            {
                if (swimlanes.IsNegative)
                {
                    excludeSwimlanes = swimlanePathes;
                }
                else
                {
                    swilmaneSelection = swimlanePathes;
                }
            }
            // The selected paths and positive swimlane paths are merged by ConcatPaths, and the
            // result is an intersection when both are present.
            var pathSelectionFilter = new PathSelectionFilter(DataAccessor, ConcatPaths(selection, swilmaneSelection), parameters.CollapsePaths);

            var pathExcludeSwinlaneFilter = new PathSelectionFilter(DataAccessor, excludeSwimlanes,
                parameters.CollapsePaths, true);

            return new PathSelectionFilter[]
            {pathSelectionFilter, pathExcludeSwinlaneFilter};
        }

        /// <summary>
        /// When one side is empty, the other side is returned. When both are present, only swimlane
        /// paths that are also selected are kept. For example, selection {A, B} with swimlanes [B,
        /// C] gives [B].
        /// </summary>
        private static IEnumerable<string> ConcatPaths(IEnumerable<string> pathSelection, IEnumerable<string> swimlanes)
        {
            if (pathSelection == null)
            {
                throw new ArgumentNullException("pathSelection");
            }
            if (swimlanes == null)
            {
                throw new ArgumentNullException("swimlanes");
            }
            var selection = pathSelection.ToHashSet();
            // The swimlane paths are materialized because they are enumerated once by Any and
            // again by the returned Where.
            var swimlanePaths = swimlanes as ICollection<string> ?? swimlanes.ToList();
            if (!selection.Any())
            {
                return swimlanePaths;
            }
            if (!swimlanePaths.Any())
            {
                return selection;
            }
            return swimlanePaths.Where(path => selection.Contains(path));
        }

        /// <summary>
        /// Produces one transition filter per parameter set, lazily.
        /// </summary>
        public IEnumerable<ProcessFilter<TInstanceModel>> GetTransitionFilters(
            IEnumerable<ProcessReaderParameters> allParameters, ProcessGraph graph)
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            return allParameters.Select(parameters => GetTransitionFilter(parameters, graph));
        }

        public ProcessFilter<TInstanceModel> GetTransitionFilter(ProcessReaderParameters parameters,
            ProcessGraph graph)
        {
            // A null predicate, returned when the set selects no transition, makes the
            // TransitionFilter empty.
            var isSelectionTransition = GetTransiotionFilterFunc(parameters, graph);
            return new TransitionFilter(DataAccessor, isSelectionTransition);
        }

        /// <summary>
        /// Builds a predicate over consecutive (previous, current) step pairs. TransitionFilter
        /// feeds it null as the previous step before the first step and null as the current step
        /// after the last. This lets the predicate detect path starts and ends, and the graph
        /// supplies each step's neighbours.
        /// </summary>
        private static Func<int?, int?, bool> GetTransiotionFilterFunc(ProcessReaderParameters parameters,
            ProcessGraph graph)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            if (graph == null)
            {
                throw new ArgumentNullException("graph");
            }
            // No transition selected means no predicate and therefore no transition filtering.
            if (parameters.SelectionFilter.Transition.IsEmpty)
            {
                return null;
            }

            // These look up a step's successors and predecessors in the process graph by step
            // number.
            Func<int, IEnumerable<int>> nextSteps = number => graph[number].Next.Select(node => node.Key);
            Func<int, IEnumerable<int>> previousSteps = number => graph[number].Previous.Select(node => node.Key);

            var transition = parameters.SelectionFilter.Transition;
            // The transition's code selects one of four predicates, and any other code throws
            // InvalidOperationException naming the transition and the code.
            var code = transition.GetCode();
            Func<int?, int?, bool> func;
            switch (code)
            {
                case 2:
                {
                    // Matches when the previous step is the From step and the current step is not
                    // one of From's successors in the graph. For example, with From 3 and
                    // successors {4, 5}, the path 1, 3, 7 matches at the pair (3, 7). An
                    // end-of-path pair, where the current step is null, never matches.
                    func = (int? prev, int? curr) =>
                    {
                        List<int> fromNextSteps = nextSteps(transition.FromValue()).ToList();
                        if (transition.FromValue() != prev || !prev.HasValue || !curr.HasValue)
                        {
                            return false;
                        }
                        return !fromNextSteps.Contains(curr.Value);
                    };
                    break;
                }

                case 8:
                {
                    // Matches when the current step is the To step and either the path starts
                    // there or the previous step is not one of To's predecessors in the graph.
                    func = (int? prev, int? curr) =>
                    {
                        List<int> toPreviousSteps = previousSteps(transition.ToValue()).ToList();
                        if (transition.ToValue() != curr || !curr.HasValue)
                        {
                            return false;
                        }
                        if (!prev.HasValue)
                        {
                            return true;
                        }
                        return !toPreviousSteps.Contains(prev.Value);
                    };
                    break;
                }

                case 9:
                {
                    // Matches only a path whose first step is the To step: the previous step is
                    // null and the current step equals To.
                    func = (int? prev, int? curr) => !prev.HasValue && transition.ToValue() == curr && curr.HasValue;
                    break;
                }

                case 10:
                {
                    // Matches only the exact pair From followed directly by To, with both steps
                    // present.
                    func = (int? prev, int? curr) => transition.FromValue() == prev && prev.HasValue &&
                                                     transition.ToValue() == curr && curr.HasValue;
                    break;
                }

                default:
                {
                    throw new InvalidOperationException(string.Format("Invalid code generated! Value is \"{0}\", code is {1}.", transition, code));
                }
            }
            return func;
        }

        /// <summary>
        /// Builds the per-instance counterpart of the translation conditions. The filters for
        /// translated dimensions are grouped by dimension key, and each instance's translated value
        /// is checked against every filter in its group.
        /// </summary>
        public ProcessFilter<TInstanceModel> GetTranslationFilter(InternalInstanceFilter instanceFilter, IEnumerable<ProcessReaderParameters> allParameters, DimensionMetadataCollection dimensions)
        {
            if (instanceFilter == null)
            {
                throw new ArgumentNullException("instanceFilter");
            }
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            if (dimensions == null)
            {
                throw new ArgumentNullException("dimensions");
            }
            var translationFilters = GetDimensionFilters(instanceFilter, allParameters, dimensions, true).SelectMany(item => item.Value, (item, filter) => Pair.Create(item.Key, filter));

            var filter = GroupFilters(translationFilters);

            return new TranslationFilter(DataAccessor, filter);
        }

        /// <summary>
        /// Combines the instance filter's Conditions with every set's DimensionValueFilters. It
        /// keeps only keys known in the dimension metadata whose translation presence matches
        /// isTanslation: translated dimensions when it is true, plain ones when it is false.
        /// Unknown keys are dropped. The result stays lazy.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, ItemCollection<FilterValue>>> GetDimensionFilters(InternalInstanceFilter instanceFilter, IEnumerable<ProcessReaderParameters> allParameters, DimensionMetadataCollection dimensions, bool isTanslation)
        {
            if (instanceFilter == null)
            {
                throw new ArgumentNullException("instanceFilter");
            }

            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }

            if (dimensions == null)
            {
                throw new ArgumentNullException("dimensions");
            }

            return instanceFilter.Conditions
                .Concat(allParameters.SelectMany(parameters => parameters.DimensionValueFilters))
                .Select(item => new { item = item, dimension = dimensions.GetItemOrDefault(item.Key) })
                .Where(b => b.dimension != null && (isTanslation && b.dimension.Translation != null || !isTanslation && b.dimension.Translation == null))
                .Select(b => b.item);
        }

        /// <summary>
        /// Groups key/filter pairs into a dictionary from each key to a read-only list of all its
        /// filters, in input order.
        /// </summary>
        private static IReadOnlyDictionary<string, IReadOnlyCollection<FilterValue>> GroupFilters(
            IEnumerable<KeyValuePair<string, FilterValue>> filters)
        {
            if (filters == null)
            {
                throw new ArgumentNullException("filters");
            }
            return filters.GroupBy(item => item.Key, item => item.Value)
                .Select(
                    group =>
                        Pair.Create(group.Key, (IReadOnlyCollection<FilterValue>)group.ToReadOnlyList()))
                .ToDictionary();
        }

        /// <summary>
        /// Combines the instance-filter expression of every parameter set with AND, skipping sets
        /// whose expression is null. The combined expression becomes the ComplexFilter, and
        /// Conditions starts out empty.
        /// </summary>
        public InternalInstanceFilter GetInstanceFilter(IEnumerable<ProcessReaderParameters> allParameters)
        {
            if (allParameters == null)
            {
                throw new ArgumentNullException("allParameters");
            }
            ObjectExpression instanceFilterExpression = ObjectExpression.AndAll((
                from parameters in allParameters
                select new
                {
                    parameters = parameters,
                    expression = parameters.GetInstanceFiltersExpression(Project)
                }
                into b
                where b.expression != null
                select b.expression));

            return new InternalInstanceFilter()
            {
                ComplexFilter =
                    GetExpressionFilter(instanceFilterExpression),
                Conditions = new ItemMultiDictionary<string, FilterValue>()
            };
        }

        /// <summary>
        /// A null expression yields the shared EmptyFilter. Otherwise the expression visitor turns
        /// the expression into a function over the accessor and an instance, and isNegative is
        /// stored as the filter's IsInverted flag.
        /// </summary>
        public ProcessFilter<TInstanceModel> GetExpressionFilter(ObjectExpression instanceFilterExpression,
            bool isNegative = false)
        {
            if (instanceFilterExpression == null)
            {
                return EmptyFilter.Instance;
            }
            var instanceFilter = ProcessInstanceFilterVisitor<TInstanceModel, TStepModel>.GetFilter(instanceFilterExpression, DataAccessor, Project, Parameters);
            return new ExpressionFilter(DataAccessor, instanceFilter, isNegative);
        }

        /// <summary>
        /// Builds the step-level filter that drops individual steps, not instances, whose id is
        /// listed.
        /// </summary>
        public ProcessFilter<TStepModel> GetExcludeStepsFilter(IEnumerable<int> excludeSteps)
        {
            if (excludeSteps == null)
            {
                throw new ArgumentNullException("excludeSteps");
            }
            return new ExcludeStepFilter(DataAccessor, excludeSteps);
        }

        /// <summary>
        /// Infinity acts as the identity, so intersecting with it returns the other range
        /// unchanged. Otherwise the later left bound and the earlier right bound are taken, with an
        /// open bound on one side deferring to the other side. For example, [1, 5) and [3, 9) give
        /// [3, 5).
        /// </summary>
        private static DateTimeRange GetRangeIntersection(DateTimeRange first, DateTimeRange second)
        {
            if (first.IsInfinity)
            {
                return second;
            }
            if (second.IsInfinity)
            {
                return first;
            }
            DateTime? left = Max(first.Left, second.Left);
            DateTime? right = Min(first.Right, second.Right);
            // Disjoint ranges, such as [1, 5) and [7, 9), give left 7 and right 5. They collapse
            // to a MinValue-to-MinValue range, which no date satisfies under the half-open checks
            // used by the interval filters.
            if (left.GetValueOrDefault() > right.GetValueOrDefault() && left.HasValue & right.HasValue)
            {
                return new DateTimeRange(new DateTime?(DateTime.MinValue), new DateTime?(DateTime.MinValue));
            }
            return new DateTimeRange(left, right);
        }

        /// <summary>
        /// Treats null as "no bound", so a null input returns the other value; both null give null.
        /// </summary>
        private static DateTime? Max(DateTime? first, DateTime? second)
        {
            if (!first.HasValue)
            {
                return second;
            }
            if (!second.HasValue)
            {
                return first;
            }
            if (first.GetValueOrDefault() < second.GetValueOrDefault() || !first.HasValue | !second.HasValue)
            {
                return second;
            }
            return first;
        }

        /// <summary>
        /// This mirrors Max: a null input defers to the other value, and two values give the
        /// earlier one.
        /// </summary>
        private static DateTime? Min(DateTime? first, DateTime? second)
        {
            if (!first.HasValue)
            {
                return second;
            }
            if (!second.HasValue)
            {
                return first;
            }
            if (first.GetValueOrDefault() > second.GetValueOrDefault() || !first.HasValue | !second.HasValue)
            {
                return second;
            }
            return first;
        }

        /// <summary>
        /// Carries the instance-level conditions shared by the container-filter and in-memory
        /// filter builders.
        /// </summary>
        public sealed class InternalInstanceFilter
        {
            public InternalInstanceFilter()
            {
                ComplexFilter = EmptyFilter.Instance;
            }

            /// <summary>
            /// Null means no restriction; a value adds an equality condition.
            /// </summary>
            public bool? IsFinished { get; set; }

            public bool? IsViolated { get; set; }

            /// <summary>
            /// Only true has an effect: it adds a condition requiring reopened instances.
            /// </summary>
            public bool IsReopened { get; set; }

            /// <summary>
            /// When set, this caps the right bound of the created-date window; null leaves the
            /// set's own bound in effect.
            /// </summary>
            public DateTime? RightCreatedDate { get; set; }

            /// <summary>
            /// When set, this caps the right bound of the changed-date window; null leaves the
            /// mode's own cap in effect.
            /// </summary>
            public DateTime? RightChangedDate { get; set; }

            /// <summary>
            /// The constructor leaves this null. GetDimensionFilters enumerates it, so it must be
            /// assigned before the object reaches GetContainerFilters or GetTranslationFilter.
            /// </summary>
            public ItemMultiDictionary<string, FilterValue> Conditions { get; set; }

            /// <summary>
            /// This defaults to the shared EmptyFilter, so an instance filter without an expression
            /// imposes no complex condition.
            /// </summary>
            public ProcessFilter<TInstanceModel> ComplexFilter { get; set; }
        }

        /// <summary>
        /// Tests an instance's created and changed dates against a window according to the matching
        /// mode. The filter marks itself empty when the window is Infinity.
        /// </summary>
        private sealed class FullIntervalFilter : ProcessFilterWithAccessor<TInstanceModel, TInstanceModel, TStepModel>
        {
            public FullIntervalFilter(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, DateTimeRange interval, EIntervalMatching intervalMatching) : base(dataAccessor)
            {
                Interval = interval;
                IntervalMatching = intervalMatching;
                IsEmptyFilter = interval.IsInfinity;
            }

            DateTimeRange Interval
            {
                get; set;
            }

            private EIntervalMatching IntervalMatching { get; }

            protected override bool IsStatisyCore(TInstanceModel instance)
            {
                DateTime changedDate = DataAccessor.GetInstanceChanged(instance);
                DateTime createdDate = DataAccessor.GetInstanceCreated(instance);
                switch (IntervalMatching)
                {
                    // An instance must be created strictly before a right bound that is present.
                    // An unfinished instance then passes; a finished one also needs a left bound
                    // and a changed date at or after it. With [10, 20), an unfinished instance
                    // created at 12 passes, a finished one created at 5 and changed at 8 fails,
                    // and one created at 20 fails.
                    case EIntervalMatching.Default:
                        {
                            bool isFinished = DataAccessor.GetInstanceIsFinished(instance);
                            if (createdDate >= Interval.Right || !Interval.Right.HasValue)
                            {
                                return false;
                            }
                            if (!isFinished)
                            {
                                return true;
                            }
                            if (!Interval.Left.HasValue)
                            {
                                return false;
                            }
                            return changedDate >= Interval.Left.Value;
                        }

                    // An instance passes when either its created date or its changed date falls
                    // inside the window.
                    case EIntervalMatching.Intersected:
                        {
                            if (!IsDateInRange(createdDate, Interval.Left, Interval.Right))
                            {
                                return IsDateInRange(changedDate, Interval.Left, Interval.Right);
                            }
                            return true;
                        }

                    // An instance passes when its created date falls inside the window.
                    case EIntervalMatching.Started:
                        {
                            return IsDateInRange(createdDate, Interval.Left, Interval.Right);
                        }

                    case EIntervalMatching.Finished:
                        {
                            return IsDateInRange(createdDate, Interval.Left, Interval.Right);
                        }

                    // An instance passes only when both its created date and its changed date fall
                    // inside the window.
                    case EIntervalMatching.Included:
                        {
                            if (IsDateInRange(createdDate, Interval.Left, Interval.Right))
                            {
                                return IsDateInRange(changedDate, Interval.Left, Interval.Right);
                            }
                            return false;
                        }

                    // Any other mode lets every instance through.
                    default:
                        {
                            return true;
                        }
                }
            }

            /// <summary>
            /// This is a half-open test, start &lt;= date &lt; end, where a null bound is open. For
            /// example, with [10, 20), 10 is inside and 20 is not.
            /// </summary>
            private static bool IsDateInRange(DateTime date, DateTime? start, DateTime? end)
            {
                return (!start.HasValue || date >= start.Value) && (!end.HasValue || date < end.Value);
            }

            public override string ToString()
            {
                return string.Format("Full interval filter: Interval = {0}, IntervalMatching = {1}", Interval, IntervalMatching);
            }
        }

        /// <summary>
        /// Tests an instance's changed date, and in Intersected mode its created date as well,
        /// against the window chosen by GetExtendedIntervalFilter.
        /// </summary>
        private sealed class ExtendedFilterIntervalFilter :
                ProcessFilterWithAccessor<TInstanceModel, TInstanceModel, TStepModel>
        {
            public ExtendedFilterIntervalFilter(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, DateTimeRange interval, EIntervalMatching intervalMatching) : base(dataAccessor)
            {
                Interval = interval;
                IntervalMatching = intervalMatching;
                IsEmptyFilter = interval.IsInfinity;
            }

            DateTimeRange Interval
            {
                get; set;
            }

            private EIntervalMatching IntervalMatching { get; }

            protected override bool IsStatisyCore(TInstanceModel instance)
            {
                DateTime dateChanged = DataAccessor.GetInstanceChanged(instance);
                switch (IntervalMatching)
                {
                    // A finished instance needs a changed date inside the whole window. An
                    // unfinished one only needs a changed date before the right bound, because the
                    // left bound is dropped for it.
                    case EIntervalMatching.Default:
                        {
                            bool isFinished = DataAccessor.GetInstanceIsFinished(instance);
                            return IsDateInRange(dateChanged,
                                isFinished ? Interval.Left : default(DateTime?), Interval.Right);
                        }

                    // An instance passes when its created date or its changed date falls inside
                    // the window.
                    case EIntervalMatching.Intersected:
                        {
                            if (!IsDateInRange(DataAccessor.GetInstanceCreated(instance), Interval.Left, Interval.Right))
                            {
                                return IsDateInRange(dateChanged, Interval.Left, Interval.Right);
                            }
                            return true;
                        }

                    // Other modes pass everything, and GetExtendedIntervalFilter gives them an
                    // Infinity window, so the filter is also marked empty.
                    default:
                        {
                            return true;
                        }
                }
            }

            private static bool IsDateInRange(DateTime date, DateTime? start, DateTime? end)
            {
                return (!start.HasValue || date >= start.Value) && (!end.HasValue || date < end.Value);
            }

            public override string ToString()
            {
                return string.Format("Interval filter: Interval = {0}, IntervalMatching = {1}", Interval, IntervalMatching);
            }
        }

        /// <summary>
        /// Excludes an instance based on how its path overlaps a set of step ids. An empty step set
        /// marks the filter empty.
        /// </summary>
        private sealed class ExcludeInstanceByStepsFilter :
                        ProcessFilterWithAccessor<TInstanceModel, TInstanceModel, TStepModel>
        {
            public ExcludeInstanceByStepsFilter(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, IEnumerable<int> steps, bool isAny) : base(dataAccessor)
            {
                if (steps == null)
                {
                    throw new ArgumentNullException("steps");
                }
                Steps = steps.ToHashSet();
                IsAny = isAny;
                IsEmptyFilter = !Steps.Any();
            }

            HashSet<int> Steps
            {
                get; set;
            }

            private bool IsAny { get; }

            protected override bool IsStatisyCore(TInstanceModel item)
            {
                IReadOnlyList<int> instancePath = DataAccessor.GetInstancePath(item);
                // In all-steps mode, an instance is rejected when every step on its path is
                // listed. For example, with {2, 3}, path [2, 3] is rejected and [2, 4] is kept. An
                // empty path is also rejected, because All over no steps is true.
                if (!IsAny)
                {
                    return !instancePath.All(step => Steps.Contains(step));
                }
                // In any-step mode, a single listed step on the path rejects the instance, while
                // an empty path passes.
                return !instancePath.Any(step => Steps.Contains(step));
            }

            public override string ToString()
            {
                return string.Format("Exclude instance if {0} steps in: ({1})", (IsAny ? "any" : "all"),
                                     string.Join(", ", Steps.Select<int, int>(item => item)));
            }
        }

        /// <summary>
        /// Keeps instances whose path string contains every pattern as a substring. The collapsed
        /// or full path string is chosen by the collapse flag.
        /// </summary>
        private sealed class StepsPatternFilter :
                ProcessFilterWithAccessor<TInstanceModel, TInstanceModel, TStepModel>
        {
            public StepsPatternFilter(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, IEnumerable<string> stepPatterns, bool collapsePath) : base(dataAccessor)
            {
                StepsPatterns = stepPatterns.ToReadOnlyList();
                CollapsePath = collapsePath;
                IsEmptyFilter = !StepsPatterns.Any();
            }

            IReadOnlyCollection<string> StepsPatterns
            {
                get; set;
            }

            private bool CollapsePath { get; }

            protected override bool IsStatisyCore(TInstanceModel item)
            {
                var stringPath = CollapsePath ? DataAccessor.GetInstanceCollapsedPath(item) : DataAccessor.GetInstanceFullPath(item);
                // Matching is plain substring containment, so a pattern can match across step
                // boundaries in the path string.
                return StepsPatterns.All(filter => stringPath.Contains(filter));
            }

            public override string ToString()
            {
                return "Step patern filter: " + string.Join(", ", StepsPatterns.Select(item => string.Format("[{0}]", item)));
            }
        }

        /// <summary>
        /// Matches the instance's whole path string exactly against a set of paths. The negative
        /// flag inverts the result, and an empty set marks the filter empty.
        /// </summary>
        private sealed class PathSelectionFilter :
            ProcessFilterWithAccessor<TInstanceModel, TInstanceModel, TStepModel>
        {
            public PathSelectionFilter(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, IEnumerable<string> pathSelections, bool collapsePath, bool negative = false) : base(dataAccessor)
            {
                if (pathSelections == null)
                {
                    throw new ArgumentNullException("pathSelections");
                }
                PathSelection = pathSelections.ToHashSet();
                CollapsePath = collapsePath;
                Negative = negative;
                IsEmptyFilter = !PathSelection.Any();
            }

            HashSet<string> PathSelection
            {
                get; set;
            }

            private bool CollapsePath { get; }

            private bool Negative { get; }

            protected override bool IsStatisyCore(TInstanceModel item)
            {
                string instanceFullPath = CollapsePath
                                              ? DataAccessor.GetInstanceCollapsedPath(item)
                                              : DataAccessor.GetInstanceFullPath(item);
                if (!Negative)
                {
                    return PathSelection.Contains(instanceFullPath);
                }
                return !PathSelection.Contains(instanceFullPath);
            }

            public override string ToString()
            {
                return "Path selection filter: " + string.Join(", ", PathSelection.Select(item => string.Format("[{0}]", item)));
            }
        }

        /// <summary>
        /// Keeps instances whose step path contains at least one pair accepted by the transition
        /// predicate.
        /// </summary>
        private sealed class TransitionFilter :
                ProcessFilterWithAccessor<TInstanceModel, TInstanceModel, TStepModel>
        {
            public TransitionFilter(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, Func<int?, int?, bool> isSelectionTransition) : base(dataAccessor)
            {
                IsSelectionTransition = isSelectionTransition;
                IsEmptyFilter = IsSelectionTransition == null;
            }

            private Func<int?, int?, bool> IsSelectionTransition { get; }

            protected override bool IsStatisyCore(TInstanceModel item)
            {
                IReadOnlyList<int> instancePath = DataAccessor.GetInstancePath(item);
                return IsPathContainsTransition(instancePath);
            }

            /// <summary>
            /// For example, path [4, 6] is checked as the pairs (null, 4), (4, 6) and (6, null),
            /// and the first accepted pair ends the search. An empty path is checked only as (null,
            /// null).
            /// </summary>
            private bool IsPathContainsTransition(IReadOnlyCollection<int> path)
            {
                // The predicate is null only when the filter is marked empty, and this check
                // throws in that case.
                if (IsSelectionTransition == null)
                {
                    throw new InvalidOperationException("IsSelectionTransition == null");
                }
                int? previousStep = null;
                // The appended null is what presents the last step as a path end to the predicate.
                foreach (int? step in
                    path
                        .Cast<int?>()
                        .Concat(new int?[] { null }))
                {
                    if (IsSelectionTransition(previousStep, step))
                    {
                        return true;
                    }
                    previousStep = step;
                }
                return false;
            }

            public override string ToString()
            {
                return "Transition filter";
            }
        }

        /// <summary>
        /// Keeps an instance only when, for every translated dimension, the instance's translated
        /// value satisfies every filter of that dimension.
        /// </summary>
        private sealed class TranslationFilter :
            ProcessFilterWithAccessor<TInstanceModel, TInstanceModel, TStepModel>
        {
            public TranslationFilter(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, IEnumerable<KeyValuePair<string, IReadOnlyCollection<FilterValue>>> translationFilters) : base(dataAccessor)
            {
                if (translationFilters == null)
                {
                    throw new ArgumentNullException("translationFilters");
                }
                // The dimension accessor for each key is resolved once here, not on every
                // instance. No filter groups means the filter is empty.
                TranslationFilters =
                    translationFilters.Select(
                        item =>
                            Tuple.Create(DataAccessor.GetInstanceDimensionAccessor(item.Key),
                                (IReadOnlyCollection<FilterValue>)item.Value))
                                .ToReadOnlyList();
                IsEmptyFilter = !TranslationFilters.Any();
            }

            IReadOnlyCollection<Tuple<IProcessDimensionAccessor<TInstanceModel>, IReadOnlyCollection<FilterValue>>> TranslationFilters
            {
                get; set;
            }

            protected override bool IsStatisyCore(TInstanceModel item)
            {
                // The instance is rejected as soon as any filter rejects its translated value. For
                // example, with Region filtered by Equal("North"), an instance translated to
                // "South" fails.
                return !TranslationFilters
                       .Select(filters => new
                       {
                           filters = filters,
                           value = filters.Item1.GetTranslation(item)
                       })
                       .SelectMany(b => b.filters.Item2, (b, filter) => new
                       {
                           b = b,
                           filter = filter
                       })
                       .Where(b => !FilterValueExtensions.IsSatisfy(b.filter, b.b.value, EDatabaseType.MS_SQL_Server, null))
                       .Any();
            }

            public override string ToString()
            {
                return "Translation filter";
            }
        }

        /// <summary>
        /// A step-level filter that drops each step whose id is listed, whatever instance the step
        /// belongs to.
        /// </summary>
        private sealed class ExcludeStepFilter : ProcessFilterWithAccessor<TStepModel, TInstanceModel, TStepModel>
        {
            public ExcludeStepFilter(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, IEnumerable<int> steps) : base(dataAccessor)
            {
                if (steps == null)
                {
                    throw new ArgumentNullException("steps");
                }
                ExcludeSteps = steps.ToHashSet();
                IsEmptyFilter = !ExcludeSteps.Any();
            }

            HashSet<int> ExcludeSteps
            {
                get; set;
            }

            protected override bool IsStatisyCore(TStepModel item)
            {
                int step = DataAccessor.GetStepId(item);
                return !ExcludeSteps.Contains(step);
            }

            public override string ToString()
            {
                return "Exclude steps filter";
            }
        }

        /// <summary>
        /// Wraps a function built from an expression. This class derives from ProcessFilter
        /// directly, so it keeps its own accessor reference to pass to the function. A null
        /// function marks the filter empty.
        /// </summary>
        private sealed class ExpressionFilter : ProcessFilter<TInstanceModel>
        {
            public ExpressionFilter(ProcessAccessor<TInstanceModel, TStepModel> dataAccessor, Func<ProcessAccessor<TInstanceModel, TStepModel>, TInstanceModel, bool> filterFunction, bool isNegative = false)
            {
                DataAccessor = dataAccessor;
                FilterFunction = filterFunction;
                IsInverted = isNegative;
                IsEmptyFilter = filterFunction == null;
            }

            private Func<ProcessAccessor<TInstanceModel, TStepModel>, TInstanceModel, bool> FilterFunction { get; }
            private ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; }

            protected override bool IsStatisyCore(TInstanceModel item)
            {
                return FilterFunction(DataAccessor, item);
            }
        }

        /// <summary>
        /// Stateless filter that accepts every item and is always marked empty. The private
        /// constructor and static Instance give one shared object for each closed generic type of
        /// the builder.
        /// </summary>
        private sealed class EmptyFilter : ProcessFilter<TInstanceModel>
        {
            private EmptyFilter()
            {
                IsEmptyFilter = true;
            }
            
            public static EmptyFilter Instance { get; } = new EmptyFilter();
            protected override bool IsStatisyCore(TInstanceModel item)
            {
                return true;
            }
        }
    }
}
