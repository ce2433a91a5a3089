/*
 * Builds a reflected description of a model type from its class attributes and public properties,
 * and turns it into the ObjectMetadata that matches the type's ObjectId. The constructor does all
 * the work: it reads the required attributes, sorts each property into process path or steps,
 * metric, dimension, weight or row time, orders all fields by index, and only then builds Metadata
 * from those collections. Instance caches one description per type in a shared concurrent
 * dictionary. Equality and hashing go by ModelType alone.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Concurrent;
using Ixbedor.Insight.Node.Model;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Every property is set in the constructor, and the Get*Metadata methods read Fields, Metrics
    /// and RowTime, so they only give full results once construction has finished.
    /// </summary>
    internal sealed class ModelMetadata : IEquatable<ModelMetadata>
    {
        #region Static

        private static readonly LogWriter Log = LogWriter.Create(typeof(ModelMetadata), false);

        /// <summary>
        /// Process-wide cache keyed by model type; GetOrAdd may run the factory more than once
        /// under concurrent first calls, but only one result is stored and returned to all callers.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ModelMetadata> Metadatas = new ConcurrentDictionary<Type, ModelMetadata>();

        /// <summary>
        /// Wraps GetCustomAttribute&lt;T&gt;, which throws AmbiguousMatchException when T appears
        /// more than once, so the attribute must be present exactly once.
        /// </summary>
        internal static T GetRequiredAttribute<T>(MemberInfo info)
            where T: Attribute
        {
            if(info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            var attribute = info.GetCustomAttribute<T>();
            if(attribute == null)
            {
                throw new InvalidOperationException(
                    $"Required attribute {typeof(T)} not found on {info}");
            }
            return attribute;
        }

        /// <summary>
        /// Goes through the cache, whereas calling the public constructor directly builds a
        /// separate instance; such instances still compare equal because equality uses ModelType
        /// only.
        /// </summary>
        public static ModelMetadata Instance(Type modelType)
        {
            if(modelType == null)
            {
                throw new ArgumentNullException(nameof(modelType));
            }

            return Metadatas.GetOrAdd(modelType, type => new ModelMetadata(type));
        }

        #endregion

        public ModelMetadata(Type modelType)
        {
            if(modelType == null)
            {
                throw new ArgumentNullException(nameof(modelType));
            }

            Log.Print("Creating ModelMetadata for {0}", modelType);
            ModelType = modelType;

            // ObjectPlan, ObjectId and DbName are mandatory, so a model type lacking any of them
            // fails here with InvalidOperationException.
            var objectPlanAttribute = GetRequiredAttribute<ObjectPlanAttribute>(ModelType);
            ObjectPlanKey = objectPlanAttribute.Key;
            IsComplete = objectPlanAttribute.IsComplete;
            ObjectId = ObjectIdAttribute.GetObjectId(GetRequiredAttribute<ObjectIdAttribute>(ModelType));
            DbName = GetRequiredAttribute<DbNameAttribute>(ModelType).Value;
            // Optional; without it MetricKind and the interval stay null, and
            // GetMetricPoolMetadata and GetMetricMetadata later throw.
            var metricPoolAttribute = ModelType.GetCustomAttribute<MetricPoolAttribute>();
            if(metricPoolAttribute != null)
            {
                MetricKind = metricPoolAttribute.MetricKind;
                MetricPoolCalculationInterval = metricPoolAttribute.CalculationInterval;
            }
            Fields = new FieldModelMetadataCollection();
            Dimensions = new FieldModelMetadataCollection();
            RowTimes = new FieldModelMetadataCollection();
            Metrics = new ObjectModelMetadataCollection<MetricModelMetadata>();
            // The hash set collapses LinkedProcess attributes that yield the same ObjectId.
            LinkedProcesses = ModelType.GetCustomAttributes<LinkedProcessAttribute>().Select(attrubute => LinkedProcessAttribute.GetObjectId(attrubute)).ToHashSet().AsReadOnly();
            
            var items = new System.Collections.Generic.List<FieldModelMetadata>();
            // Public instance properties, inherited public ones included, are scanned; non-public
            // properties never become fields.
            foreach(var property in modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Path and steps properties are kept out of Fields; if several properties carry
                // one of these attributes, the one enumerated last wins.
                if(property.IsDefined(typeof(ProcessPathAttribute)))
                {
                    ProcessPathProperty = property;
                    continue;
                }
                if(property.IsDefined(typeof(ProcessStepsAttribute)))
                {
                    ProcessStepsProperty = property;
                    continue;
                }

                FieldModelMetadata metadata;
                // A property with its own ObjectId becomes a metric and skips the dimension,
                // weight and row time checks, but the same instance is still added to Fields
                // below.
                if(property.IsDefined(typeof(ObjectIdAttribute)))
                {
                    var metricModelMetadata = new MetricModelMetadata(property);
                    metadata = metricModelMetadata;
                    Metrics.Add(metricModelMetadata);
                }
                else
                {
                    metadata = new FieldModelMetadata(property);
                    // Kinds other than Dimension and Weight are not put in a dedicated collection,
                    // though they still go into Fields.
                    switch(metadata.Metadata.Kind)
                    {
                        case DimensionPurpose.Dimension:
                            Dimensions.Add(metadata);
                            break;
                        case DimensionPurpose.Weight:
                            // At most one weight field per model; a second one aborts
                            // construction.
                            if (Weight != null)
                            {
                                throw new InvalidOperationException("Weight != null");
                            }
                            Weight = metadata;
                            break;
                    }

                    var rowTimeAttribute = property.GetCustomAttribute<RowTimeAttribute>();
                    if(rowTimeAttribute != null)
                    {
                        // Only one non-custom row time is allowed and it becomes RowTime; custom
                        // row times are collected in RowTimes only, so RowTime can be null while
                        // RowTimes is not empty.
                        if(!rowTimeAttribute.IsCustom)
                        {
                            if(RowTime != null)
                            {
                                throw new InvalidOperationException("RowTime != null");
                            }
                            RowTime = metadata;
                        }
                        RowTimes.Add(metadata);
                    }
                }
                items.Add(metadata);
            }

            // Fields follow the declared Index rather than reflection order; OrderBy is stable, so
            // fields with equal Index keep the order GetProperties returned.
            Fields.AddRange(items.OrderBy(field => field.Index));

            // Runs last because each builder reads the Fields, RowTime and Metrics collections
            // filled above; any other object type throws.
            switch (ObjectId.ObjectType)
            {
                case ObjectType.Record:
                    Metadata = GetRecordMetadata();
                    break;
                case ObjectType.MetricPool:
                    Metadata = GetMetricPoolMetadata();
                    break;
                case ObjectType.TranslationTable:
                    Metadata = GetTranslationTableMetadata();
                    break;
                case ObjectType.Process:
                    Metadata = GetProcessMetadata();
                    break;
                default:
                    throw new InvalidOperationException($"Unsupported ObjectType: {ObjectId.ObjectType}, ModelType = {ModelType}.");
            }
        }

        #region Properties

        public Type ModelType { get; private set; }

        public string ObjectPlanKey { get; private set; }

        public bool IsComplete { get; private set; }

        public ObjectId ObjectId { get; private set; }

        public string DbName { get; private set; }

        public ObjectMetadata Metadata { get; private set; }

        public MetricKind? MetricKind { get; private set; }

        public Frequency? MetricPoolCalculationInterval { get; private set; }
        
        public FieldModelMetadataCollection Fields { get; private set; }

        public FieldModelMetadata RowTime { get; private set; }

        public FieldModelMetadataCollection RowTimes { get; private set; }

        public FieldModelMetadata Weight { get; private set; }

        public FieldModelMetadataCollection Dimensions { get; private set; }

        public FieldModelMetadataCollection ProcessAttributes { get; private set; }

        public FieldModelMetadataCollection ProcessProperties { get; private set; }

        public PropertyInfo ProcessPathProperty { get; private set; }

        public PropertyInfo ProcessStepsProperty { get; private set; }

        public ObjectModelMetadataCollection<MetricModelMetadata> Metrics { get; private set; }

        public ReadOnlyHashSet<ObjectId> LinkedProcesses { get; }

        #endregion

        #region RecordObjectMetadata

        /// <summary>
        /// Every field, metrics included, is passed as a dimension; the row time key is null when
        /// no non-custom row time exists.
        /// </summary>
        public RecordObjectMetadata GetRecordMetadata()
        {
            var dimensions = Fields.Select(item => item.Metadata);
            return new RecordObjectMetadata(ObjectId, DbName, false, dimensions, RowTime?.Metadata.Key);
        }

        #endregion

        #region MetricPoolObjectMetadata

        /// <summary>
        /// Valid only for types carrying MetricPoolAttribute; each metric is described through
        /// GetMetricMetadata, so the checks there apply to every entry.
        /// </summary>
        public MetricPoolObjectMetadata GetMetricPoolMetadata()
        {
            if(MetricKind == null)
            {
                throw new InvalidOperationException("MetricKind == null");
            }
            if (MetricPoolCalculationInterval == null)
            {
                throw new InvalidOperationException("MetricPoolCalculationInterval == null");
            }

            var dimensions = Fields.Select(item => item.Metadata);
            var metrics = Metrics.Select(item => GetMetricMetadata(item.ObjectId));

            return new MetricPoolObjectMetadata(ObjectId, DbName, MetricKind.Value, dimensions, metrics, MetricPoolCalculationInterval.Value);
        }

        public MetricObjectMetadata GetMetricMetadata(ObjectId objectId)
        {
            // Only metric ids are accepted, since the id is used to look up the metric among this
            // pool's Metrics.
            if(objectId.ObjectType != ObjectType.Metric)
            {
                throw new ArgumentException("objectId.ObjectType != ObjectType.Metric", nameof(objectId));
            }

            if (MetricKind == null)
            {
                throw new InvalidOperationException("MetricKind == null");
            }
            if (MetricPoolCalculationInterval == null)
            {
                throw new InvalidOperationException("MetricPoolCalculationInterval == null");
            }

            var metric = Metrics[objectId];
            // Keeps every non-metric field plus only the requested metric, and the weight field
            // only for a weighted average. Example: fields A (dimension), W (weight), M1 (Sum), M2
            // (Average) give A, M1 for M1 and A, W, M2 for M2. The reference check works
            // because the same instance was added to both Metrics and Fields.
            var dimensions = Fields.Where(item => (item.Metadata.Kind != DimensionPurpose.Value || ReferenceEquals(item, metric))
                && (item.Metadata.Kind != DimensionPurpose.Weight || metric.Aggregation == AggregationKind.Average)).Select(item => item.Metadata);

            // The metric is stored under its own field DbName, not the pool's DbName, and inherits
            // the pool's kind and calculation interval.
            return new MetricObjectMetadata(objectId, metric.Metadata.DbName, MetricKind.Value, dimensions, metric.Aggregation, metric.ByTimeAggregation, MetricPoolCalculationInterval.Value);

        }

        #endregion

        #region TranslationTableMetadata

        public TranslationTableObjectMetadata GetTranslationTableMetadata()
        {
            var dimensions = Fields.Select(item => item.Metadata);

            return new TranslationTableObjectMetadata(ObjectId, DbName, dimensions);
        }

        #endregion

        #region ProcessObjectMetadata

        public ProcessObjectMetadata GetProcessMetadata()
        {
            string stepsDbName;
            // Steps live in the table named by the step model type's DbName when that attribute is
            // present, which then must itself carry a DbName; otherwise steps share the process's
            // own DbName.
            var processStepModelTypeAttribute = ModelType.GetCustomAttribute<ProcessStepModelTypeAttribute>();
            if (processStepModelTypeAttribute != null)
            {
                stepsDbName = GetRequiredAttribute<DbNameAttribute>(processStepModelTypeAttribute.Value).Value;
            }
            else
            {
                stepsDbName = DbName;
            }
            var attributes = Fields.Select(item => item.Metadata);

            return new ProcessObjectMetadata(ObjectId, DbName, stepsDbName, attributes);
        }

        #endregion

        #region ToLogString

        /// <summary>
        /// Produces a header line with the identity and optional metric pool settings, then one
        /// indented line per field in Fields order.
        /// </summary>
        public string ToLogString()
        {
            // f stands for this function itself, so nested Nullable types unwrap recursively; for
            // example int? renders as "Int32?" and string as "String".
            var getTypeName = Lambda.Y<Type, string>(f =>
            {
                return type =>
                {
                    var nullableType = Nullable.GetUnderlyingType(type);
                    if (nullableType == null)
                    {
                        return type.Name;
                    }
                    return $"{f(nullableType)}?";
                };
            });

            var builder = new LogBuilder();
            // Placeholder {1} is ModelType, so it appears after DbName in the output even though
            // it is the second argument.
            builder.AppendFormat(false, "< ObjectPlanKey: \"{0}\", ObjectId: {2}, DbName: \"{3}\", ModelType: \"{1}\", IsComplete: {4}", ObjectPlanKey, ModelType, ObjectId, DbName, IsComplete);
            if (MetricKind != null)
            {
                builder.AppendFormat(false, ", MetricKind = {0}", MetricKind);
            }
            if (MetricPoolCalculationInterval != null)
            {
                builder.AppendFormat(false, ", CalculationInterval = {0}", MetricPoolCalculationInterval);
            }
            builder.AppendDelimeter();

            using(builder.Indent())
            {
                foreach (var item in Fields)
                {
                    // The arrow suffix appears only for a non-empty optimization plan; the null
                    // otherwise formats as nothing.
                    var optimization = (item.Optimization != DimensionOptimizationPlan.Empty) ? $" -> {{ {item.Optimization} }}" : null;
                    // RowTime is tagged only when the field's kind is not already Time, so a
                    // Time-kind row time shows just "Time".
                    var kind = ((item.Metadata.Kind != DimensionPurpose.Time) && ReferenceEquals(item, RowTime))
                            ? $"{item.Metadata.Kind}, RowTime"
                            : item.Metadata.Kind.ToString();
                    // Metric lines add the aggregation and, when present, the by-time aggregation
                    // after a bar, giving "kind, aggregation|byTime".
                    if(item is MetricModelMetadata metric)
                    {
                        kind = $"{kind}, {metric.Aggregation}";
                        if (metric.ByTimeAggregation != null)
                        {
                            kind = $"{kind}|{metric.ByTimeAggregation.GetValueOrDefault()}";
                        }
                    }
                    builder.AppendFormat(
                        "{0} : {1} ({2}) [{3} : {4}, \"{5}\"]{6}",
                        item.PropertyInfo.Name,
                        getTypeName(item.PropertyInfo.PropertyType),
                        kind,
                        item.Metadata.Key,
                        item.Metadata.Type,
                        item.Metadata.DbName,
                        optimization
                    );
                }
            }
            builder.Append("/>", true);
            return builder.ToString();
        }

        #endregion

        #region IEquatable<ModelMetadata>

        /// <summary>
        /// obj that is not a ModelMetadata becomes null, so Equals returns false.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as ModelMetadata);

        /// <summary>
        /// Hash matches equality by hashing only ModelType.
        /// </summary>
        public override int GetHashCode() => ModelType.GetHashCode();

        public bool Equals(ModelMetadata other) => (other != null) && (other.ModelType == ModelType);

        /// <summary>
        /// object.Equals settles the null cases first, so two nulls are equal and a single null is
        /// not, before it calls the virtual Equals.
        /// </summary>
        public static bool operator ==(ModelMetadata left, ModelMetadata right) => object.Equals(left, right);

        public static bool operator !=(ModelMetadata left, ModelMetadata right) => !(left == right);

        #endregion

    }
}
