/*
 * Compiles a process filter expression tree into a delegate that decides whether one process
 * instance row passes the filter. GetFilter creates two LINQ parameter expressions (accessor and
 * row) and hands them to a visitor. The visitor walks the tree and pushes one LINQ expression per
 * node onto the base class stack, which is finally reduced to a single bool. Process-specific
 * nodes become calls to the private static predicates below, which are located by reflection and
 * run once per row when the compiled delegate is invoked. Nested filter definitions are either
 * inlined through a child visitor that shares the same parameter expressions, or wrapped as a
 * prebuilt RowContainerProcessFilter constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services.Processes
{
    /// <summary>
    /// Visitor that turns process filter nodes into LINQ expressions over a ProcessAccessor and a
    /// TInstanceModel row. Its constructor is private, so instances come only from GetFilter and
    /// from the nested-definition case in VisitInstanceFilter.
    /// </summary>
    internal sealed class ProcessInstanceFilterVisitor<TInstanceModel, TStepModel> : ObjectExpressionToLinqConverter
    {
        /// <summary>
        /// Wraps the parameters in a VisitorState, whose constructor rejects a missing
        /// DataAccessor, DataAccessorParameter, ModelParameter or Project before any visiting
        /// starts.
        /// </summary>
        private ProcessInstanceFilterVisitor(Parameters parameters)
            : base(new VisitorState(parameters))
        {
        }

        /// <summary>
        /// Hides the base State with the derived type; the cast holds because the constructor
        /// always passes a VisitorState.
        /// </summary>
        private new VisitorState State
        {
            get { return (VisitorState) base.State; }
        }

        /// <summary>
        /// Builds and compiles the delegate once per filter, so the cost is paid at build time
        /// rather than per row. Some nodes embed objects taken from dataAccessor as constants, such
        /// as dimension accessors and its Instances. Passing a different accessor when the delegate
        /// is called would therefore mix values from both accessors.
        /// </summary>
        public static Func<ProcessAccessor<TInstanceModel, TStepModel>, TInstanceModel, bool> GetFilter(
            ObjectExpression expression,
            ProcessAccessor<TInstanceModel, TStepModel> dataAccessor,
            Project project,
            ProcessReaderParameters parameters,
            IFormatProvider formatProvider = null)
        {
            if (dataAccessor == null)
                throw new ArgumentNullException("dataAccessor");

            // These two parameter instances are shared by every generated call and must be the
            // same objects bound by the lambda below; otherwise Compile fails with an
            // unbound-variable error.
            var accessor = Expression.Parameter(
                typeof(ProcessAccessor<TInstanceModel, TStepModel>),
                "dataAccessor");

            var row = Expression.Parameter(
                typeof(TInstanceModel),
                "row");

            // ReaderParameters may be null here, and later visits check for that case; Locale then
            // falls back to an empty string. A null project is rejected by VisitorState.
            var linqParameters = new Parameters
            {
                Project = project,
                Locale = parameters?.Locale ?? String.Empty,
                FormatProvider = formatProvider,
                DataAccessor = dataAccessor,
                ReaderParameters = parameters,
                DataAccessorParameter = accessor,
                ModelParameter = row
            };

            var visitor = new ProcessInstanceFilterVisitor<TInstanceModel, TStepModel>(linqParameters);

            var lambdaExpression = Expression.Lambda<Func<ProcessAccessor<TInstanceModel, TStepModel>, TInstanceModel, bool>>(
                visitor.GetFilterExpression(expression),
                accessor,
                row);

            return lambdaExpression.Compile();
        }

        /// <summary>
        /// BeginBlock/EndBlock bracket the nodes pushed by this visit; Single throws if the tree
        /// left zero or several expressions instead of exactly one.
        /// </summary>
        private Expression GetFilterExpression(ObjectExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            Stack.BeginBlock();

            Visit(expression);

            return ProcessInstanceFilterVisitor.ConvertToBool(Stack.EndBlock().Single());
        }

        /// <summary>
        /// Only process properties and attributes are valid value sources here; any other metadata
        /// kind throws. Setting continueVisiting to false stops the base class from also visiting
        /// the node's children.
        /// </summary>
        protected override void OnMetadataItemVisiting(MetadataItemExpression expression, out bool continueVisiting)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            if (expression.Kind != ObjectExpressionKind.ProcessProperty &&
                expression.Kind != ObjectExpressionKind.ProcessAttribute)
            {
                throw ObjectExpression.UnexpectedKind(expression);
            }

            continueVisiting = false;

            var dimension = State.Dimensions[expression.Key];
            // Translation is used only when both the expression asks for it and the dimension has
            // one. For example, with ApplyTranslation true but no Translation, GetValue and the
            // plain type are used.
            bool applyTranslation = expression.ApplyTranslation && dimension.Translation != null;

            // With translation, the type comes from the end of the translation chain; without it,
            // an explicit expression type overrides the dimension's own type.
            MetadataType type = applyTranslation
                ? GetTranslationDimension(dimension.Translation).Type
                : expression.Type ?? dimension.Type;

            // The per-dimension accessor is fetched once at build time and embedded as a constant,
            // so each row only pays for the GetValue or GetTranslation call.
            var dimensionAccessor = Expression.Constant(State.DataAccessor.GetInstanceDimensionAccessor(expression.Key));

            var method = applyTranslation ? GetTranslationMethod : GetValueMethod;
            var invoke = Expression.Call(dimensionAccessor, method, State.ModelParameter);

            // Converts the call result to the runtime type of the chosen metadata type, so
            // operators applied by parent nodes see correctly typed operands.
            var valueExpression = InMemoryFunctions.ExpressionConvert(invoke, type.GetRuntimeType());

            Stack.Add(valueExpression);
        }

        /// <summary>
        /// Any node kind without its own override is rejected, which limits process filters to the
        /// kinds handled in this class.
        /// </summary>
        protected override void VisitDefault(ObjectExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            throw ObjectExpression.UnexpectedKind(expression);
        }

        /// <summary>
        /// The step ids must be constants: each is unboxed to int at build time, and a non-int
        /// constant throws InvalidCastException. An empty list gives an empty set, and every row
        /// then passes.
        /// </summary>
        protected override void VisitProcessFilterMissingSteps(ProcessFilterMissingStepsExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            var steps = Expression.Constant(
                expression.Steps.Select(item => (int) item.GetConstantValue().Value).ToHashSet());

            var function = Expression.Call(
                IsSatisfyMisingStepsMethod,
                State.DataAccessorParameter,
                State.ModelParameter,
                steps);

            Stack.Add(function);
        }

        protected override void VisitProcessFilterStepRepetition(ProcessFilterStepRepetitionExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // Step and Count are converted as sub-expressions, so they need not be constants, but
            // they must have type int to match IsSatisfyStepExists or Expression.Call throws.
            var step = ConvertExpression(expression.Step);
            var count = ConvertExpression(expression.Count);

            var function = Expression.Call(
                IsSatisfyStepExistsMethod,
                State.DataAccessorParameter,
                State.ModelParameter,
                step,
                count);

            Stack.Add(function);
        }

        protected override void VisitProcessFilterTransitionBetweenSteps(ProcessFilterTransitionBetweenStepsExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            var from = ConvertExpression(expression.From);
            var to = ConvertExpression(expression.To);
            // The interval value is converted to ETimeInterval so it matches the predicate's
            // parameter type; the at-most flag is fixed as a constant at build time.
            var interval = Expression.Convert(ConvertExpression(expression.IntervalFrequency), typeof(ETimeInterval));
            var length = ConvertExpression(expression.IntervalLength);
            var useAtMostCalculation = Expression.Constant(expression.UseAtMostCalculation);

            var function = Expression.Call(
                IsStisfyTransitionBetweenStepsMethod,
                State.DataAccessorParameter,
                State.ModelParameter,
                from,
                to,
                interval,
                length,
                useAtMostCalculation);

            Stack.Add(function);
        }

        protected override void VisitProcessFilterPattern(ProcessFilterPatternExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // A pattern with no steps places no restriction, so it becomes the constant true
            // instead of a regex call.
            if (!expression.Steps.Any())
            {
                VisitTrue(ObjectExpression.True);

                return;
            }

            // The regex is built once here and embedded as a constant, so every row is matched
            // against the same instance.
            var pattern = Expression.Constant(
                ProcessInstanceFilterVisitor.GetPatternRegex(
                    expression.Steps.Select(item => ProcessExtensions.GetStepFromExpression(item))));

            var function = Expression.Call(
                IsSatisfyStepsPatternMethod,
                State.DataAccessorParameter,
                State.ModelParameter,
                pattern);

            Stack.Add(function);
        }

        protected override void VisitSwimlaneGroups(SwimlaneGroupsExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // Swimlane groups supplied by the reader take precedence when non-empty. Otherwise
            // they are built from the project's groups under the expression's process.
            var swimlaneGroups =
                State.ReaderParameters != null && State.ReaderParameters.SwimlaneGroups.Any()
                    ? State.ReaderParameters.SwimlaneGroups
                    : new QuerySwimlaneGroupCollection(
                        State.Project.SwimlaneGroups.GetAllByParent(expression.ProcessId).Select(item => QuerySwimlaneGroup.Create(item)));

            var swimlaneGroupKeys = swimlaneGroups.Keys();

            // Resolves the positive selection against the known group keys plus the id used for
            // "other" groups, yielding an all, none, or explicit (possibly negative) set.
            var set = expression.Items.Positive()
                .Resolve(swimlaneGroupKeys, ProcessMetadata.OtherSwimlaneGroupObjectId);

            // Selecting every group or none needs no per-row work and becomes a constant true or
            // false.
            if (set.IsAll)
            {
                VisitTrue(ObjectExpression.True);

                return;
            }

            if (set.IsNone)
            {
                VisitFalse(ObjectExpression.False);

                return;
            }

            // Flattens the paths of all selected groups into one hash set, so the per-row test is
            // a single Contains lookup.
            var paths = Expression.Constant(
                set.Values
                    .Select(item => new {item, swimlaneGroup = swimlaneGroups[item]})
                    .SelectMany(b => b.swimlaneGroup.Paths, (b, path) => path)
                    .ToHashSet());

            // Without reader parameters, full paths are compared rather than collapsed ones.
            var collapsePath = Expression.Constant(State.ReaderParameters?.CollapsePaths ?? false);

            Expression function = Expression.Call(
                IsSatisfyPathSetMethod,
                State.DataAccessorParameter,
                State.ModelParameter,
                paths,
                collapsePath);

            // A negative set lists the excluded groups, so the membership test is inverted. For
            // example, a set excluding group A yields NOT(path in A's paths).
            if (set.IsNegative)
                function = Unary(ObjectExpressionKind.Not, function);

            Stack.Add(function);
        }

        protected override void VisitInstanceFilter(InstanceFilterExpression expression)
        {
            // Definitions supplied by the reader take precedence; otherwise the definition
            // document is loaded from the project by the expression's ObjectId.
            var definition = State.ReaderParameters?.ProcessFilterDefinitions.GetItemOrDefault(expression.ObjectId) ??
                             QueryProcessFilterDefinition.Create(
                                 State.GetDocument<ProcessFilterDefinition>(expression.ObjectId, expression),
                                 State.Project);

            var filterExpression = definition?.Expression;
            Expression function;
            // A definition without an expression restricts nothing, so it becomes TrueExpression.
            if (filterExpression != null)
            {
                // A definition from a process other than the one being read is not compiled
                // against this accessor. It requires precomputed ProcessFilterValues keyed by
                // process and definition, and throws when they are absent.
                if (State.ReaderParameters != null && definition.ProcessId != State.ReaderParameters.ObjectId)
                {
                    var key = ProcessFilterKey.Create(definition.ProcessId, definition.ObjectId);

                    ProcessFilterValues parameters;
                    if (!State.ReaderParameters.ProcessFilterValues.TryGetItem(key, out parameters))
                    {
                        throw new InvalidOperationException(
                            $"ProcessFilterValues for Process Filter Definition {definition.ObjectId} of Process {definition.ProcessId} not found");
                    }

                    // Builds the filter once at build time over this accessor's instances and
                    // embeds it as a constant that is evaluated per row.
                    var filter = Expression.Constant(
                        RowContainerProcessFilter<TInstanceModel>.Create(
                            RowContainerProcessFilterContext<TInstanceModel>.Create(State.DataAccessor.Instances),
                            definition.ProcessId,
                            parameters,
                            null));

                    function = Expression.Call(IsSatisfyProcessFilterValuesMethod, filter, State.ModelParameter);
                }
                else
                {
                    // The child visitor reuses this visitor's accessor and parameter expressions,
                    // so the expression it returns plugs directly into the same lambda body.
                    var parameters = new Parameters
                    {
                        DataAccessor = State.DataAccessor,
                        ReaderParameters = State.ReaderParameters,
                        ModelParameter = State.ModelParameter,
                        DataAccessorParameter = State.DataAccessorParameter
                    };

                    // Copies the remaining base state, such as the project, onto the child's
                    // parameters before it is validated.
                    State.CopyTo(parameters);

                    // Filter definition is supposed to have no scope variables
                    parameters.KnownVariables.Clear();

                    var converter = new ProcessInstanceFilterVisitor<TInstanceModel, TStepModel>(parameters);

                    function = converter.GetFilterExpression(filterExpression);
                }
            }
            else
                function = TrueExpression;

            Stack.Add(function);
        }

        /// <summary>
        /// Function arguments pass through unchanged; this visitor does no per-function rewriting.
        /// </summary>
        protected override Expression[] ProcessArguments(string functionName, Expression[] arguments)
        {
            return arguments;
        }

        /// <summary>
        /// Follows the "Name" dimension of each translation table recursively until it reaches one
        /// with no further translation, and returns that dimension.
        /// </summary>
        private DimensionMetadata GetTranslationDimension(MetadataReference translationReference)
        {
            if (translationReference == null)
                throw new ArgumentNullException("translationReference");

            var tableMetadata = State.Project.TranslationTables[translationReference.Id];

            var dimension = tableMetadata.Dimensions()["Name"];

            return dimension.Translation == null ? dimension : GetTranslationDimension(dimension.Translation);
        }

        /// <summary>
        /// Each predicate is located by name among this closed generic type's non-public static
        /// methods when the type is initialized; First throws if the name no longer matches.
        /// </summary>
        private static readonly MethodInfo IsStisfyTransitionBetweenStepsMethod =
            typeof (ProcessInstanceFilterVisitor<TInstanceModel, TStepModel>)
                .GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .First(item => item.Name == "IsSatisfyTransitionBetweenSteps");

        /// <summary>
        /// Walks the instance's steps in ordinal order. The first occurrence of start sets the
        /// start date, and the first later occurrence of stop decides the result. When start equals
        /// stop, the second occurrence is the one compared. A stop seen before any start is
        /// ignored, and a missing start or later stop gives false. If the threshold falls three
        /// days after start and stop changed four days after, the at-most mode gives false and the
        /// other mode true; a change exactly at the threshold fails in both modes.
        /// </summary>
        private static bool IsSatisfyTransitionBetweenSteps(
            ProcessAccessor<TInstanceModel, TStepModel> dataAccessor,
            TInstanceModel row,
            int start,
            int stop,
            ETimeInterval interval,
            int length,
            bool useAtMostCalculation)
        {
            if (dataAccessor == null)
                throw new ArgumentNullException("dataAccessor");

            if (row == null)
                throw new ArgumentNullException("row");

            var steps = dataAccessor.GetInstanceSteps(row);

            DateTime? fromDate = null;

            foreach (var instanceStep in steps.OrderBy(step => dataAccessor.GetStepOrdinal(step)))
            {
                if (!fromDate.HasValue && dataAccessor.GetStepId(instanceStep) == start)
                {
                    fromDate = dataAccessor.GetStepChanged(instanceStep);
                }
                else if (fromDate.HasValue && dataAccessor.GetStepId(instanceStep) == stop)
                {
                    var frequency = interval.ToFrequency();
                    var toDate = dataAccessor.GetStepChanged(instanceStep);
                    var thresholdDate = fromDate.Value.Add(frequency, length);

                    return useAtMostCalculation ? toDate < thresholdDate : toDate > thresholdDate;
                }
            }

            return false;
        }


        private static readonly MethodInfo IsSatisfyMisingStepsMethod =
            typeof (ProcessInstanceFilterVisitor<TInstanceModel, TStepModel>)
                .GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .First(item => item.Name == "IsSatisfyMisingSteps");

        /// <summary>
        /// True when none of the step ids on the instance path is in the set, so any single
        /// forbidden step rejects the row.
        /// </summary>
        private static bool IsSatisfyMisingSteps(
            ProcessAccessor<TInstanceModel, TStepModel> dataAccessor,
            TInstanceModel row,
            HashSet<int> steps)
        {
            if (dataAccessor == null)
                throw new ArgumentNullException("dataAccessor");

            if (row == null)
                throw new ArgumentNullException("row");

            if (steps == null)
                throw new ArgumentNullException("steps");

            var instanceSteps = dataAccessor.GetInstancePath(row);

            return
                !instanceSteps
                    .Any(step => steps.Contains(step));
        }

        private static readonly MethodInfo IsSatisfyStepExistsMethod =
            typeof (ProcessInstanceFilterVisitor<TInstanceModel, TStepModel>)
                .GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .First(item => item.Name == "IsSatisfyStepExists");

        /// <summary>
        /// Counts how often the step occurs on the instance path and requires strictly more than
        /// count. For example, count 0 means at least once and count 1 means at least twice.
        /// </summary>
        private static bool IsSatisfyStepExists(
            ProcessAccessor<TInstanceModel, TStepModel> dataAccessor,
            TInstanceModel row,
            int step,
            int count)
        {
            if (dataAccessor == null)
                throw new ArgumentNullException("dataAccessor");

            if (row == null)
                throw new ArgumentNullException("row");

            var instanceSteps = dataAccessor.GetInstancePath(row);

            return
                instanceSteps
                    .Count(s => s == step) > count;
        }

        private static readonly MethodInfo IsSatisfyPathSetMethod =
            typeof (ProcessInstanceFilterVisitor<TInstanceModel, TStepModel>)
                .GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .First(item => item.Name == "IsSatisfyPathSet");

        /// <summary>
        /// Exact string membership of the instance path, taking the collapsed or the full form
        /// according to collapsePath.
        /// </summary>
        private static bool IsSatisfyPathSet(
            ProcessAccessor<TInstanceModel, TStepModel> dataAccessor,
            TInstanceModel row,
            HashSet<string> paths,
            bool collapsePath)
        {
            if (dataAccessor == null)
                throw new ArgumentNullException("dataAccessor");

            if (row == null)
                throw new ArgumentNullException("row");

            if (paths == null)
                throw new ArgumentNullException("paths");

            string path = collapsePath ? dataAccessor.GetInstanceCollapsedPath(row) : dataAccessor.GetInstanceFullPath(row);

            return paths.Contains(path);
        }

        private static readonly MethodInfo IsSatisfyStepsPatternMethod =
            typeof(ProcessInstanceFilterVisitor<TInstanceModel, TStepModel>)
            .GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
            .First(item => item.Name == "IsSatisfyStepsPattern");

        /// <summary>
        /// Matches the regex against the full path, never the collapsed one, whatever the reader's
        /// collapse setting.
        /// </summary>
        private static bool IsSatisfyStepsPattern(
            ProcessAccessor<TInstanceModel, TStepModel> dataAccessor,
            TInstanceModel row,
            Regex pattern)
        {
            if (dataAccessor == null)
                throw new ArgumentNullException("dataAccessor");

            if (row == null)
                throw new ArgumentNullException("row");

            if (pattern == null)
                throw new ArgumentNullException("pattern");

            var path = dataAccessor.GetInstanceFullPath(row);

            return pattern.IsMatch(path);
        }

        private static readonly MethodInfo IsSatisfyProcessFilterValuesMethod =
            typeof (ProcessInstanceFilterVisitor<TInstanceModel, TStepModel>)
                .GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .First(item => item.Name == "IsSatisfyProcessFilterValues");

        /// <summary>
        /// An empty filter passes every row without evaluating IsSatisfy.
        /// </summary>
        private static bool IsSatisfyProcessFilterValues(RowContainerProcessFilter<TInstanceModel> filter,
            TInstanceModel row)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");

            if (row == null)
                throw new ArgumentNullException("row");

            return filter.IsEmpty || filter.IsSatisfy(row);
        }

        /// <summary>
        /// Looked up on the interface with an exact TInstanceModel parameter. If no such overload
        /// exists, this is null and building a metadata item call throws.
        /// </summary>
        private static readonly MethodInfo GetValueMethod =
            typeof (IProcessDimensionAccessor<TInstanceModel>).GetMethod("GetValue", new[] {typeof (TInstanceModel)});

        private static readonly MethodInfo GetTranslationMethod =
            typeof (IProcessDimensionAccessor<TInstanceModel>).GetMethod("GetTranslation", new[] {typeof (TInstanceModel)});

        /// <summary>
        /// Input to the visitor: GetFilter fills these in alongside the base parameters, and
        /// VisitorState validates them.
        /// </summary>
        public class Parameters : ObjectExpressionVisitor<Expression>.Parameters
        {
            public ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; set; }

            public ProcessReaderParameters ReaderParameters { get; set; }

            public ParameterExpression DataAccessorParameter { get; set; }

            public ParameterExpression ModelParameter { get; set; }
        }

        /// <summary>
        /// Holds the validated parameters for one visit. Dimensions is read through the accessor's
        /// instance metadata on each access rather than copied.
        /// </summary>
        new private class VisitorState : ObjectExpressionVisitor<Expression>.VisitorState
        {
            public VisitorState(Parameters parameters)
                : base(parameters)
            {
                if (parameters == null)
                    throw new ArgumentNullException("parameters");

                if (parameters.DataAccessor == null)
                    throw new ArgumentException("parameters.DataAccessor == null", "parameters");

                if (parameters.DataAccessorParameter == null)
                    throw new ArgumentException("parameters.DataAccessorParameter == null", "parameters");

                if (parameters.ModelParameter == null)
                    throw new ArgumentException("parameters.ModelParameter == null", "parameters");

                if (parameters.Project == null)
                    throw new ArgumentException("parameters.Project == null", "parameters");

                DataAccessor = parameters.DataAccessor;
                ReaderParameters = parameters.ReaderParameters;
                DataAccessorParameter = parameters.DataAccessorParameter;
                ModelParameter = parameters.ModelParameter;
            }

            public ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; }

            public ProcessReaderParameters ReaderParameters { get; }

            public DimensionMetadataCollection Dimensions
            {
                get { return DataAccessor.Instances.Metadata.Metadata.Dimensions; }
            }

            public ParameterExpression DataAccessorParameter { get; }

            public ParameterExpression ModelParameter { get; }
        }
    }
}
