/*
 * Wraps a container of process instance rows and a container of step rows, and exposes typed
 * delegates that read their standard process fields. The constructor first builds one dictionary
 * of dimension accessors per container, keyed by dimension metadata key, creating each accessor by
 * reflection for the dimension's runtime value type. The typed selectors are then pulled out of
 * those dictionaries, so that order is required. The path and step-list properties named in the
 * instance metadata get compiled getter and setter delegates instead. WithTranslations returns a
 * new accessor that shares the delegates but swaps in translated copies of the dimension accessors
 * whose keys appear in the supplied map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services.Processes
{
    /// <summary>
    /// Every property is get-only, so an instance does not change after construction; applying
    /// translations builds a new instance instead.
    /// </summary>
    internal sealed class ProcessAccessor<TInstanceModel, TStepModel>
    {
        /// <summary>
        /// Both containers are required. The selector lines below index the accessor dictionaries
        /// by fixed process metadata keys and cast to an exact value type, so a container lacking
        /// one of those dimensions fails on lookup, and a dimension that resolves to another type
        /// fails the cast.
        /// </summary>
        public ProcessAccessor(RowContainer<TInstanceModel> instances, RowContainer<TStepModel> steps)
        {
            if (instances == null) throw new System.ArgumentNullException(nameof(instances));
            if (steps == null) throw new System.ArgumentNullException(nameof(steps));

            Instances = instances;
            Steps = steps;

            // Must run before the selector lines below, which read these dictionaries.
            InstanceDimensionAccessors = GetDimensionAccessors(Instances);
            StepDimensionAccessors = GetDimensionAccessors(Steps);

            // Path and step list come from plain properties named by the instance metadata rather
            // than from dimensions, so they use compiled expression delegates.
            GetInstancePath = GetPropertyGetter<TInstanceModel, IReadOnlyList<int>>(Instances.Metadata.ProcessPathProperty);
            // Instance and step selectors share keys such as InstanceId, Step and IsViolator but
            // look them up in separate dictionaries, so each container needs its own dimension for
            // each key.
            GetInstanceId = GetInstanceSelector<Guid>(ProcessMetadata.InstanceId.Key);
            GetInstanceOrdinal = GetInstanceSelector<int>(ProcessMetadata.Ordinal.Key);
            GetInstanceIsReopened = GetInstanceSelector<bool>(ProcessMetadata.IsReopened.Key);
            GetInstanceFullPath = GetInstanceSelector<string>(ProcessMetadata.FullPath.Key);
            GetInstanceCollapsedPath = GetInstanceSelector<string>(ProcessMetadata.CollapsedPath.Key);
            GetInstanceViolator = GetInstanceSelector<bool>(ProcessMetadata.IsViolator.Key);
            GetInstanceIsFinished = GetInstanceSelector<bool>(ProcessMetadata.IsFinished.Key);
            GetInstanceCreated = GetInstanceSelector<DateTime>(ProcessMetadata.Created.Key);
            GetInstanceChanged = GetInstanceSelector<DateTime>(ProcessMetadata.Changed.Key);
            GetInstanceStep = GetInstanceSelector<int>(ProcessMetadata.Step.Key);
            // Getter and setter target the same property, so UpdateStepList writes where
            // GetInstanceSteps reads.
            GetInstanceSteps = GetPropertyGetter<TInstanceModel, IReadOnlyCollection<TStepModel>>(Instances.Metadata.ProcessStepsProperty);
            SetInstanceSteps = GetPropertySetter<TInstanceModel, IReadOnlyCollection<TStepModel>>(Instances.Metadata.ProcessStepsProperty);

            GetStepInstanceId = GetStepSelector<Guid>(ProcessMetadata.InstanceId.Key);
            GetStepName = GetStepSelector<string>(ProcessMetadata.StepName.Key);
            GetKey = GetStepSelector<string>(ProcessMetadata.Key.Key);
            // Reads the Step dimension, the same key GetInstanceStep uses on the instance
            // container.
            GetStepId = GetStepSelector<int>(ProcessMetadata.Step.Key);
            GetStepIsViolator = GetStepSelector<bool>(ProcessMetadata.IsViolator.Key);
            GetStepIsFinished = GetStepSelector<bool>(ProcessMetadata.IsFinished.Key);
            GetStepCreated = GetStepSelector<DateTime>(ProcessMetadata.Created.Key);
            GetStepChanged = GetStepSelector<DateTime>(ProcessMetadata.Changed.Key);
            GetStepPreviousTime = GetStepSelector<DateTime?>(ProcessMetadata.PreviousTime.Key);
            GetStepPreviousStep = GetStepSelector<int?>(ProcessMetadata.PreviousStep.Key);
            GetStepOrdinal = GetStepSelector<int>(ProcessMetadata.Ordinal.Key);

            // Starts with no translations, and every accessor is the untranslated one built above.
            Translations = Sequence.EmptyReadOnlyDictionary<string, ReadOnlyDictionary<object, object>>();
        }

        /// <summary>
        /// Called only by WithTranslations. Containers and typed selectors are the same delegate
        /// instances as in other, not taken from the translated accessors; only the dimension
        /// accessors are rebuilt.
        /// </summary>
        private ProcessAccessor(
            ProcessAccessor<TInstanceModel, TStepModel> other,
            ReadOnlyDictionary<string, ReadOnlyDictionary<object, object>> translations)
        {
            if (other == null) throw new System.ArgumentNullException(nameof(other));
            if (translations == null) throw new System.ArgumentNullException(nameof(translations));

            Instances = other.Instances;
            Steps = other.Steps;

            GetInstancePath = other.GetInstancePath;
            GetInstanceId = other.GetInstanceId;
            GetInstanceOrdinal = other.GetInstanceOrdinal;
            GetInstanceIsReopened = other.GetInstanceIsReopened;
            GetInstanceFullPath = other.GetInstanceFullPath;
            GetInstanceCollapsedPath = other.GetInstanceCollapsedPath;
            GetInstanceViolator = other.GetInstanceViolator;
            GetInstanceIsFinished = other.GetInstanceIsFinished;
            GetInstanceCreated = other.GetInstanceCreated;
            GetInstanceChanged = other.GetInstanceChanged;
            GetInstanceStep = other.GetInstanceStep;
            GetInstanceSteps = other.GetInstanceSteps;
            SetInstanceSteps = other.SetInstanceSteps;

            GetStepInstanceId = other.GetStepInstanceId;
            GetStepName = other.GetStepName;
            GetKey = other.GetKey;
            GetStepId = other.GetStepId;
            GetStepIsViolator = other.GetStepIsViolator;
            GetStepIsFinished = other.GetStepIsFinished;
            GetStepCreated = other.GetStepCreated;
            GetStepChanged = other.GetStepChanged;
            GetStepPreviousTime = other.GetStepPreviousTime;
            GetStepPreviousStep = other.GetStepPreviousStep;
            GetStepOrdinal = other.GetStepOrdinal;

            // For each instance dimension, a translation map under the same key replaces the
            // accessor with a translated copy; a missing key gives null, and the original accessor
            // is kept. Example: with translations holding a single key, only that dimension's
            // accessor is copied and all the others are shared with other.
            InstanceDimensionAccessors = other.InstanceDimensionAccessors
                .Select(
                    instance => new
                    {
                        instance,
                        translation = translations.GetValueOrDefault(instance.Key)
                    })
                .Select(
                    b => new
                    {
                        b,
                        accessor = b.translation == null ? b.instance.Value : b.instance.Value
                                .CreateCopyWithTranslations(b.translation)
                    })
                .Select(b => Pair.Create(b.b.instance.Key, b.accessor))
                .ToDictionary()
                .ToReadOnly();

            // Same rule for step dimensions; a key present in the map is applied on both the
            // instance and the step side.
            StepDimensionAccessors = other.StepDimensionAccessors
                .Select(step => new {step, translation = translations.GetValueOrDefault(step.Key)})
                .Select(
                    b => new
                    {
                        b,
                        accessor =
                        b.translation == null ? b.step.Value : b.step.Value.CreateCopyWithTranslations(b.translation)
                    })
                .Select(b => Pair.Create(b.b.step.Key, b.accessor))
                .ToDictionary()
                .ToReadOnly();

            // Holds only the new map, not merged with other.Translations, although the accessors
            // start from other's, which may already be translated copies.
            Translations = translations;
        }

        public RowContainer<TInstanceModel> Instances { get; }

        public RowContainer<TStepModel> Steps { get; }

        public Func<TInstanceModel, Guid> GetInstanceId { get; }

        public Func<TInstanceModel, DateTime> GetInstanceCreated { get; }

        public Func<TInstanceModel, DateTime> GetInstanceChanged { get; }

        public Func<TInstanceModel, bool> GetInstanceIsFinished { get; }

        public Func<TInstanceModel, int> GetInstanceStep { get; }

        public Func<TInstanceModel, IReadOnlyList<int>> GetInstancePath { get; }

        public Func<TInstanceModel, bool> GetInstanceViolator { get; }

        public Func<TInstanceModel, int> GetInstanceOrdinal { get; }

        public Func<TInstanceModel, bool> GetInstanceIsReopened { get; }

        public Func<TInstanceModel, string> GetInstanceFullPath { get; }

        public Func<TInstanceModel, string> GetInstanceCollapsedPath { get; }

        public Func<TInstanceModel, IReadOnlyCollection<TStepModel>> GetInstanceSteps { get; }

        /// <summary>
        /// Private, so step lists change only through UpdateStepList, which rejects null arguments.
        /// </summary>
        private Action<TInstanceModel, IReadOnlyCollection<TStepModel>> SetInstanceSteps { get; }

        public Func<TStepModel, Guid> GetStepInstanceId { get; }

        public Func<TStepModel, string> GetStepName { get; }

        public Func<TStepModel, string> GetKey { get; }

        public Func<TStepModel, bool> GetStepIsViolator { get; }

        public Func<TStepModel, bool> GetStepIsFinished { get; }

        public Func<TStepModel, int> GetStepId { get; }

        public Func<TStepModel, DateTime> GetStepCreated { get; }

        public Func<TStepModel, DateTime> GetStepChanged { get; }

        public Func<TStepModel, DateTime?> GetStepPreviousTime { get; }

        public Func<TStepModel, int?> GetStepPreviousStep { get; }

        public Func<TStepModel, int> GetStepOrdinal { get; }

        /// <summary>
        /// Keyed by dimension metadata key, with one accessor per dimension of the instance
        /// container.
        /// </summary>
        private IReadOnlyDictionary<string, IProcessDimensionAccessor<TInstanceModel>>
            InstanceDimensionAccessors
        { get; }

        private IReadOnlyDictionary<string, IProcessDimensionAccessor<TStepModel>> StepDimensionAccessors { get; }

        /// <summary>
        /// Empty for an accessor from the public constructor; otherwise the map passed to
        /// WithTranslations.
        /// </summary>
        public ReadOnlyDictionary<string, ReadOnlyDictionary<object, object>> Translations { get; }

        /// <summary>
        /// Throws KeyNotFoundException naming the id when no instance dimension has it;
        /// TryGetInstanceDimensionAccessor tests for it without throwing.
        /// </summary>
        public IProcessDimensionAccessor<TInstanceModel> GetInstanceDimensionAccessor(string dimensionId)
        {
            IProcessDimensionAccessor<TInstanceModel> accessor;
            if(!TryGetInstanceDimensionAccessor(dimensionId, out accessor)) { throw new System.Collections.Generic.KeyNotFoundException($"Accessor for dimension \"{dimensionId}\" not found."); }

            return accessor;
        }

        public bool TryGetInstanceDimensionAccessor(string dimensionId,
            out IProcessDimensionAccessor<TInstanceModel> accessor)
            => InstanceDimensionAccessors.TryGetValue(dimensionId, out accessor);

        /// <summary>
        /// Step-side counterpart, with the same lookup and error behaviour.
        /// </summary>
        public IProcessDimensionAccessor<TStepModel> GetStepDimensionAccessor(string dimensionId)
        {
            IProcessDimensionAccessor<TStepModel> accessor;
            if(!TryGetStepDimensionAccessor(dimensionId, out accessor)) { throw new System.Collections.Generic.KeyNotFoundException($"Accessor for dimension \"{dimensionId}\" not found."); }

            return accessor;
        }

        public bool TryGetStepDimensionAccessor(string dimensionId,
            out IProcessDimensionAccessor<TStepModel> accessor)
            => StepDimensionAccessors.TryGetValue(dimensionId, out accessor);

        /// <summary>
        /// Replaces the instance's step collection through the compiled setter, converting the
        /// sequence with ToReadOnlyList because the property is typed as IReadOnlyCollection.
        /// </summary>
        public void UpdateStepList(TInstanceModel instance, IEnumerable<TStepModel> steps)
        {
            if (instance == null) throw new System.ArgumentNullException(nameof(instance));
            if (steps == null) throw new System.ArgumentNullException(nameof(steps));

            SetInstanceSteps(instance, steps.ToReadOnlyList());
        }

        /// <summary>
        /// Leaves this accessor unchanged; the result shares its containers and typed delegates. A
        /// null map throws ArgumentNullException from the private constructor.
        /// </summary>
        public ProcessAccessor<TInstanceModel, TStepModel> WithTranslations(
            ReadOnlyDictionary<string, ReadOnlyDictionary<object, object>> translations)
        {
            return new ProcessAccessor<TInstanceModel, TStepModel>(this, translations);
        }

        /// <summary>
        /// The stored accessor was created as ProcessDimensionAccessor&lt;TInstanceModel, runtime
        /// type&gt;, so the cast succeeds only when that runtime type is exactly TValue. For
        /// example, an Ordinal dimension resolving to long would fail the cast to int.
        /// </summary>
        private Func<TInstanceModel, TValue> GetInstanceSelector<TValue>(string dimensionId)
            =>
                ((ProcessDimensionAccessor<TInstanceModel, TValue>)
                    InstanceDimensionAccessors[dimensionId]).Selector;

        private Func<TStepModel, TValue> GetStepSelector<TValue>(string dimensionId)
            =>
                ((ProcessDimensionAccessor<TStepModel, TValue>)
                 StepDimensionAccessors[dimensionId]).Selector;

        /// <summary>
        /// Builds accessors by reflection because each value type is only known at run time from
        /// the dimension metadata. Example: a dimension whose metadata type resolves to int on the
        /// step container produces ProcessDimensionAccessor&lt;TStepModel, int&gt;, constructed
        /// with the dimension and the container's Optimizations. Each anonymous object nests the
        /// previous one as b, so b.b.b.b.dimension is the original dimension.
        /// </summary>
        private IReadOnlyDictionary<string, IProcessDimensionAccessor<TModel>> GetDimensionAccessors<TModel>(
            RowContainer<TModel> container)
        {
            if (container == null) throw new System.ArgumentNullException(nameof(container));

            return container
                .Metadata
                .Dimensions
                .Select(dimension => new { dimension, rowType = typeof(TModel)})
                .Select(b => new { b, valueType = b.dimension.Metadata.Type.GetRuntimeType()})
                .Select(b => new { b, contextType = typeof(ProcessDimensionAccessor<,>).MakeGenericType(b.b.rowType, b.valueType) })
                .Select(b => new { b, context = (IProcessDimensionAccessor<TModel>)System.Activator.CreateInstance(b.contextType, b.b.b.dimension, container.Optimizations) })
                .Select(b => Pair.Create(b.b.b.b.dimension.Metadata.Key, b.context))
                .ToDictionary()
                .AsReadOnly();
        }

        /// <summary>
        /// Compiles the property access once, so later calls read the property without per-call
        /// reflection.
        /// </summary>
        private static Func<TModel, TValue> GetPropertyGetter<TModel, TValue>(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null) throw new System.ArgumentNullException(nameof(propertyInfo));

            var modelParameter = System.Linq.Expressions.Expression.Parameter(typeof(TModel));
            return System.Linq.Expressions.Expression
                .Lambda<Func<TModel, TValue>>(
                    System.Linq.Expressions.Expression.Property(modelParameter, propertyInfo),
                    modelParameter)
                .Compile();
        }

        /// <summary>
        /// Uses the property's set accessor, which SetMethod returns even when it is non-public; a
        /// property without a setter gives null here, and building the call then throws.
        /// </summary>
        private static Action<TModel, TValue> GetPropertySetter<TModel, TValue>(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null) throw new System.ArgumentNullException(nameof(propertyInfo));

            var modelParameter = System.Linq.Expressions.Expression.Parameter(typeof(TModel));
            var valueParameter = System.Linq.Expressions.Expression.Parameter(typeof(TValue));

            var setter = propertyInfo.SetMethod;
            return System.Linq.Expressions.Expression
                .Lambda<Action<TModel, TValue>>(
                    System.Linq.Expressions.Expression.Call(modelParameter, setter, valueParameter),
                    modelParameter,
                    valueParameter)
                .Compile();
        }
    }
}
