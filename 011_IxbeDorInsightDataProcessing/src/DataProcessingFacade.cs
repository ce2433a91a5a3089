/*
 * Turns user-facing filter and selection options into internal filter objects and database query
 * expression trees. For process filters, the public ToExpression either returns the options'
 * advanced expression as is, or copies the options into a ProcessInstanceFilter and then builds
 * one AND of ObjectExpression predicates against process metadata looked up from the project. For
 * selection options, the initializer copies the instance id, step paths, sub-path, step and
 * transition into a ProcessSelectionFilter. Null options make both initializers return false and
 * make the public ToExpression return null.
 */
using System;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.DataProcessing
{
    public static class DataProcessingFacade
    {
        #region ProcessFilter       
        /// <summary>
        /// Creates an empty filter and fills it. The bool from InitializeFromOptions is dropped, so
        /// null options give a filter that keeps only its constructor defaults.
        /// </summary>
        private static ProcessInstanceFilter ToProcessInstanceFilter(this ProcessFilterOptions options)
        {
            var result = new ProcessInstanceFilter();

            result.InitializeFromOptions(options);

            return result;
        }

        /// <summary>
        /// Clears each collection before refilling it, so calling this twice on the same filter
        /// does not pile up entries. A null filter throws. Null options return false and leave the
        /// filter untouched.
        /// </summary>
        private static bool InitializeFromOptions(this ProcessInstanceFilter value, ProcessFilterOptions options)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (options == null)
            {
                return false;
            }

            // Turns a pair of opposing checkboxes into a tri-state. If both are set or both are
            // clear, the result is null, meaning no restriction. Otherwise it is the first flag:
            // (true, false) gives true and (false, true) gives false.
            Func<bool, bool, bool?> selection = (@true, @false) => @true == @false ? (null as bool?) : @true;

            value.IsFinished = selection(options.FinishedProcessed, options.OngoingProcesses);
            value.IsViolated = selection(options.AnyViolations, options.PerfectProcesses);
            value.IsReopened = options.ReOpened;

            value.MissingSteps.Clear();

            // The criterion is added only when the source list is present and non-empty. The whole
            // sequence is handed over in one Add call.
            if (options.MissingSteps != null && options.MissingSteps.Any())
            {
                value.MissingSteps.Add(options.MissingSteps);
            }

            value.RepeatedSteps.Clear();

            if (options.StepExists != null && options.StepExists.Any())
            {
                value.RepeatedSteps.Add(options.StepExists);
            }

            value.LifeTimes.Clear();

            // The period text is parsed with ToPeriod only when present. An empty value adds no
            // lifetime rule.
            if (!options.OpenMoreThan.IsNullOrEmpty())
            {
                value.LifeTimes.Add(options.OpenMoreThan.ToPeriod());
            }

            value.SleepTimes.Clear();

            if (!options.NoActionsMoreThan.IsNullOrEmpty())
            {
                value.SleepTimes.Add(options.NoActionsMoreThan.ToPeriod());
            }

            value.HasNotReachSteps.Clear();

            // The rule is kept only if it is enabled, a step is chosen and a duration is given. If
            // any part is missing, the rule is dropped without an error.
            if (options.HasntReachStepEnable)
            {
                if (options.HasntReachStep.HasValue && !options.HasntReachStepMoreThan.IsNullOrEmpty())
                {
                    var item = new StepDuration(options.HasntReachStep.Value, options.HasntReachStepMoreThan.ToPeriod());

                    value.HasNotReachSteps.Add(item);
                }
            }

            value.TransitionsBetweenSteps.Clear();

            // All of these must be present for a transition rule to be added: the enable flag, a
            // from step, a to step and a duration.
            if (options.TransitionBetweenStepsEnable)
            {
                if (options.TransitionBetweenStepFrom.HasValue)
                {
                    if (options.TransitionBetweenStepTo.HasValue && !options.TransitionBetweenStepsTookMoreThan.IsNullOrEmpty())
                    {
                        var item = new TransitionDuration(options.TransitionBetweenStepFrom.Value, options.TransitionBetweenStepTo.Value, options.TransitionBetweenStepsTookMoreThan.ToPeriod());

                        value.TransitionsBetweenSteps.Add(item);
                    }
                }
            }

            value.Conditions.Clear();

            // Groups conditions by field path, so each field maps to its list of operator/value
            // pairs. ToExpression later expands each pair into its own predicate.
            var search = options.Conditions.GroupBy(item => item.FieldPath, item => new FilterValue(item.OperatorType, item.Values));

            value.Conditions.Add(search);

            value.Pattern.Clear();

            // A null pattern is replaced by an empty sequence, so the Pattern.Any() check in
            // ToExpression adds nothing.
            value.Pattern.Add(options.Pattern ?? Enumerable.Empty<int>());

            value.SwimlaneGroups.Clear();

            value.SwimlaneGroups.Add(options.SwimlaneGroups?.Select(ObjectId.Create));

            value.InstanceFilters.Clear();

            // Each process filter becomes a pair of its document's process id and its own id.
            // ToExpression turns each pair into an InstanceFilter expression.
            value.InstanceFilters.Add(options.ProcessFilters?.Select(item => Tuple.Create(item.Document.Process.ObjectId(), item.ObjectId())));

            return true;
        }
        /// <summary>
        /// Builds one predicate per populated criterion and ANDs them. Criteria that are null or
        /// empty add nothing. Both arguments are required.
        /// </summary>
        internal static ObjectExpression ToExpression(this ProcessInstanceFilter filter, ProcessObjectMetadata metadata)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            // Builds a reference to a process property from a metadata key and type. Translation
            // is applied only for dimension conditions; the built-in fields below pass false.
            Func<MetadataItem<string>, bool, ProcessPropertyExpression> property =
                (item, applyTranslation) => ObjectExpression.ProcessProperty(metadata.ObjectId, item.Key, applyTranslation, item.Type);

            // Wraps an expression in a database date-add call. DateAddOptions gives the function
            // (Item1) and a unit multiplier (Item2), and the amount is count × Item2; for example,
            // a multiplier of 7 and a count of 2 give 14. The result type is DateTime, with the
            // nullability of the input.
            Func<ObjectExpression, Frequency, int, DatabaseFunctionExpression> dateAdd = (expr, frequency, count) =>
            {
                var timeInterval = SqlExtensions.DateAddOptions(frequency.ToTimeInterval());

                var func = ObjectExpression.DatabaseFunction(timeInterval.Item1, MetadataType.DateTime.WithIsNullable(expr.Type.IsNullable), expr, ObjectExpression.Constant(count * timeInterval.Item2));

                return func;
            };

            var boolFalse = ObjectExpression.Constant(false);

            // True gives IsFinished != false, false gives IsFinished == false, and null adds no
            // predicate. The violation flag below follows the same scheme.
            var isFinished = filter.IsFinished == true ? (ObjectExpression)ObjectExpression.NotEqual(property(ProcessMetadata.IsFinished, false), boolFalse) :
                filter.IsFinished == false ? ObjectExpression.Equal(property(ProcessMetadata.IsFinished, false), boolFalse) : null;

            var isViolated = filter.IsViolated == true ? (ObjectExpression)ObjectExpression.NotEqual(property(ProcessMetadata.IsViolator, false), boolFalse) :
                filter.IsViolated == false ? ObjectExpression.Equal(property(ProcessMetadata.IsViolator, false), boolFalse) : null;

            // Reads a process attribute rather than a property. Only true adds a predicate; false
            // means no restriction.
            var isReOpened = filter.IsReopened ? ObjectExpression.NotEqual(ObjectExpression.ProcessAttribute(metadata.ObjectId, ProcessMetadata.IsReopened.Key), boolFalse) : null;

            // All missing steps go into a single expression rather than one per step.
            var hasNotReachedSteps = filter.MissingSteps.Any() ?
                ObjectExpression.ProcessFilterMissingSteps(metadata.ObjectId, filter.MissingSteps.Select(item => ObjectExpression.Constant(item))) : null;

            var repeatedSteps = filter.RepeatedSteps.Select(item =>
                ObjectExpression.ProcessFilterStepExists(metadata.ObjectId, ObjectExpression.Constant(item.Key), ObjectExpression.Constant(item.Value)));

            // Matches processes whose Created + period is before now, i.e. older than the period.
            // Example: created on day 1 with a 3-day period gives day 4, which is before a "now"
            // of day 5, so it matches. DateTime.Now is read when the list is built below.
            var createdMoreThan = filter.LifeTimes.Select(item =>
                ObjectExpression.LessThan(dateAdd(property(ProcessMetadata.Created, false), item.Frequency, item.Length), ObjectExpression.Constant(DateTime.Now)));

            var notChangedMoreThan = filter.SleepTimes.Select(item =>
                ObjectExpression.LessThan(dateAdd(property(ProcessMetadata.Changed, false), item.Frequency, item.Length), ObjectExpression.Constant(DateTime.Now)));

            // Each entry requires both that the step is still missing and that Changed + duration
            // is before now. The two checks are combined with And.
            var missingStepMoreThan = filter.HasNotReachSteps
                .Select(item => new { item, missingStep = ObjectExpression.ProcessFilterMissingSteps(metadata.ObjectId, Enumerable.Repeat(ObjectExpression.Constant(item.Step), 1)) })
                .Select(a => new { a, noActionsMoreThan = ObjectExpression.LessThan(dateAdd(property(ProcessMetadata.Changed, false), a.item.Duration.Frequency, a.item.Duration.Length), ObjectExpression.Constant(DateTime.Now)) })
                .Select(a => ObjectExpression.And(a.a.missingStep, a.noActionsMoreThan));

            // Unlike the lifetime rules, the duration is passed as two constants, the interval
            // unit cast to int and the length, instead of going through dateAdd.
            var transitionTookMoreThan = filter.TransitionsBetweenSteps.Select(item =>
                ObjectExpression.ProcessFilterTransitionBetweenSteps(
                metadata.ObjectId,
                ObjectExpression.Constant(item.Start),
                ObjectExpression.Constant(item.Stop),
                ObjectExpression.Constant((int)item.Duration.Frequency.ToTimeInterval()),
                ObjectExpression.Constant(item.Duration.Length)));

            // Builds the predicate for one field condition from the dimension found under the
            // field key. Translated dimensions convert values as ETypeKind.Empty instead of the
            // dimension's own kind. The left side is always requested with translation applied.
            Func<string, FilterValue, ObjectExpression> filterValue = (key, item) =>
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                var dimension = metadata.Dimensions[key];

                var valueTypeKind = dimension.Translation == null ? dimension.Type.Kind : ETypeKind.Empty;

                Func<object, object> convert = (value) => ValueConverter.ConvertValue(value, valueTypeKind);

                var left = property(dimension, true);

                // Single-value operators read only Values[0]; Between and Range read Values[0] and
                // Values[1]. Range is half-open: for 10 and 20, a value of 10 matches and 20 does
                // not.
                switch (item.FilterType)
                {
                    case EFilterType.Equal:
                        return ObjectExpression.Equal(left, ObjectExpression.Constant(convert(item.Values[0])));
                    case EFilterType.EqualsIgnoreCase:
                        return ObjectExpression.Equal(left, ObjectExpression.Constant(convert(item.Values[0])), true);
                    case EFilterType.NotEqual:
                        return ObjectExpression.NotEqual(left, ObjectExpression.Constant(convert(item.Values[0])));
                    case EFilterType.Less:
                        return ObjectExpression.LessThan(left, ObjectExpression.Constant(convert(item.Values[0])));
                    case EFilterType.LessOrEqual:
                        return ObjectExpression.LessThanOrEqual(left, ObjectExpression.Constant(convert(item.Values[0])));
                    case EFilterType.Greater:
                        return ObjectExpression.GreaterThan(left, ObjectExpression.Constant(convert(item.Values[0])));
                    case EFilterType.GreaterOrEqual:
                        return ObjectExpression.GreaterThanOrEqual(left, ObjectExpression.Constant(convert(item.Values[0])));
                    // These text operators skip the typed conversion and build LIKE patterns from
                    // the string form. For "abc", Starts gives "abc%", Ends gives "%abc" and
                    // Includes gives "%abc%". Like uses the value as given, so the caller supplies
                    // any wildcards.
                    case EFilterType.Starts:
                        return ObjectExpression.Like(left, ValueConverter.ToString(item.Values[0]) + '%');
                    case EFilterType.Ends:
                        return ObjectExpression.Like(left, '%' + ValueConverter.ToString(item.Values[0]));
                    case EFilterType.Includes:
                        return ObjectExpression.Like(left, '%' + ValueConverter.ToString(item.Values[0]) + '%');
                    case EFilterType.Like:
                        return ObjectExpression.Like(left, ValueConverter.ToString(item.Values[0]));
                    case EFilterType.IsNotNull:
                        return ObjectExpression.IsNotNull(left);
                    case EFilterType.IsNull:
                        return ObjectExpression.IsNull(left);
                    case EFilterType.Between:
                        return ObjectExpression.Between(left, ObjectExpression.Constant(convert(item.Values[0])), ObjectExpression.Constant(convert(item.Values[1])));
                    case EFilterType.Range:
                        return ObjectExpression.And(
                            ObjectExpression.GreaterThanOrEqual(left, ObjectExpression.Constant(convert(item.Values[0]))),
                            ObjectExpression.LessThan(left, ObjectExpression.Constant(convert(item.Values[1]))));
                    // Every value in the list is converted and becomes one constant of the IN
                    // list.
                    case EFilterType.WhereIn:
                        return ObjectExpression.In(left, item.Values.Select(v => ObjectExpression.Constant(convert(v))));
                    case EFilterType.WhereNotIn:
                        return ObjectExpression.NotIn(left, item.Values.Select(v => ObjectExpression.Constant(convert(v))));
                    // An unknown filter type throws the exception built by
                    // FilterValue.UnexpectedFilterType.
                    default:
                        throw FilterValue.UnexpectedFilterType(item);
                }
            };

            // Pattern and swimlane groups each yield at most one expression. They are wrapped as
            // sequences so they can be concatenated with the other criteria.
            var pattern = filter.Pattern.Any() ? Sequence.Single(ObjectExpression.ProcessFilterPattern(metadata.ObjectId, filter.Pattern)) : Enumerable.Empty<ObjectExpression>();
            var swimlaneGroups = filter.SwimlaneGroups.Any() ? Sequence.Single(ObjectExpression.SwimlaneGroups(metadata.ObjectId, filter.SwimlaneGroups)) : Enumerable.Empty<ObjectExpression>();
            // Flattens the grouped conditions, giving one predicate per field/value pair.
            var conditions = filter.Conditions.SelectMany(condition => condition.Value, (condition, item) => filterValue(condition.Key, item));
            var instanceFilters = filter.InstanceFilters.Select(item => ObjectExpression.InstanceFilter(item.Item1, item.Item2));

            // Drops the null single predicates and appends the sequences. ToList runs the lazy
            // selects here, so DateTime.Now and filterValue are evaluated at this point.
            var expressions = new [] { isFinished, isViolated, isReOpened, hasNotReachedSteps }
                .Where(item => item != null)
                .Concat(repeatedSteps)
                .Concat(createdMoreThan)
                .Concat(notChangedMoreThan)
                .Concat(missingStepMoreThan)
                .Concat(transitionTookMoreThan)
                .Concat(conditions)
                .Concat(pattern)
                .Concat(swimlaneGroups)
                .Concat(instanceFilters)
                .ToList();

            return ObjectExpression.AndAll(expressions);
        }
        /// <summary>
        /// Public entry point. A project is required, and null options return null. An advanced
        /// expression takes priority over every simple option. Otherwise the metadata comes from
        /// project.Processes[processId].
        /// </summary>
        public static ObjectExpression ToExpression(this ProcessFilterOptions options, Project project, ObjectId processId)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (options == null)
            {
                return null;
            }

            if (options.AdvancedExpression != null)
            {
                return options.AdvancedExpression.AsObjectExpression(project, processId);
            }

            var metadata = MetadataService.GetProcess(project.Processes[processId]);

            return options.ToProcessInstanceFilter().ToExpression(metadata);
        }
        #endregion

        #region ProcessSelection

        /// <summary>
        /// Creates an empty selection filter and fills it. The initializer's bool result is dropped
        /// here as well.
        /// </summary>
        public static ProcessSelectionFilter ToProcessSelectionFilter(this ProcessSelectionOptions options)
        {
            var result = new ProcessSelectionFilter();

            result.InitializeFromOptions(options);

            return result;
        }

        /// <summary>
        /// Unlike the process filter initializer, this one does not clear Paths first. New paths
        /// are added to whatever the filter already holds.
        /// </summary>
        public static bool InitializeFromOptions(this ProcessSelectionFilter value, ProcessSelectionOptions options)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (options == null)
            {
                return false;
            }

            // Guid.Empty stands for "no instance" and becomes null.
            value.InstanceId = options.InstanceId != Guid.Empty ? options.InstanceId : (Guid?)null;

            if (options.Paths != null && options.Paths.Any())
            {
                foreach (var path in options.Paths)
                {
                    // Null or empty paths are skipped, so each stored ProcessStepSequence has at
                    // least one step.
                    if (path != null && path.Any())
                    {
                        value.Paths.Add(new ProcessStepSequence(path));
                    }
                }
            }

            if (options.SubPath != null && options.SubPath.Any())
            {
                value.SubPath = new ProcessStepSequence(options.SubPath);
            }

            value.Step = options.Step;

            value.Transition = GetTransitionSelection(options.Transition);

            return true;
        }

        /// <summary>
        /// Null gives the default TransitionSelection. OnlyFirstStep makes From an Optional that
        /// holds null, which is different from a default, unset Optional. Example: OnlyFirstStep
        /// false, From 3 and To absent give From = Optional(3) with To unset.
        /// </summary>
        private static TransitionSelection GetTransitionSelection(SelectiedTransition value)
        {
            return value == null ? default(TransitionSelection) : new TransitionSelection(
                value.OnlyFirstStep ? (Optional<int?>)(int?)null : value.From.HasValue ? new Optional<int?>(value.From.Value) : default(Optional<int?>),
                value.To.HasValue ? new Optional<int?>(value.To.Value) : default(Optional<int?>));
        }

        #endregion
    }
}
