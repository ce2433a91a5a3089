/*
 * Builds metadata objects for records, translation tables, metric pools, metrics and processes
 * from project documents. Instance methods resolve a project for each SourceId through the
 * Projects delegate, load the typed document through that project's accessor, and pass it to
 * static builders. The static overloads take a document directly. GetMetadata(SourceId, ObjectId)
 * picks a builder by ObjectType and stores its result in a dictionary keyed by the (source,
 * object) pair. The two Create factories set up the delegate for either one fixed project or a
 * resolver that serves many.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class MetadataService
    {
        /// <summary>
        /// Only stores the resolver, so nothing is resolved or built until a lookup runs. A null
        /// resolver fails at once.
        /// </summary>
        public MetadataService(Func<SourceId, Project> projects)
        {
            if (projects == null)
                throw new ArgumentNullException(nameof(projects));

            this.Projects = projects;
            // Keys are Tuple pairs, which compare by their SourceId and ObjectId components, so
            // two equal ids built separately map to the same entry.
            this.Items = new ConcurrentDictionary<Tuple<SourceId, ObjectId>, ObjectMetadata>();
        }

        /// <summary>
        /// Called for every project and document lookup made by the instance methods. The Create
        /// factories decide whether it serves one project or many.
        /// </summary>
        private Func<SourceId, Project> Projects { get; set; }
        private ConcurrentDictionary<Tuple<SourceId, ObjectId>, ObjectMetadata> Items { get; set; }

        /// <summary>
        /// Key, name and database name of the synthetic value field that is appended to on-demand
        /// process metrics.
        /// </summary>
        private const string ProcessMetricValueKey = "Value";

        /// <summary>
        /// Goes through the same stored path as GetMetadata(SourceId, ObjectId).
        /// </summary>
        public ObjectMetadata this[SourceId sourceId, ObjectId objectId]
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetMetadata(sourceId, objectId); }
        }


        /// <summary>
        /// Pins the service to one project: the resolver returns that project for its own SourceId
        /// and throws InvalidOperationException for a source that differs, so metadata for other
        /// sources can't be built.
        /// </summary>
        public static MetadataService Create(Project project)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            return new MetadataService(sourceId =>
            {
                if (sourceId == null)
                    throw new ArgumentNullException(nameof(sourceId));
                if (sourceId != project.SourceId)
                    throw new InvalidOperationException(
                        $"Source \"{sourceId}\" does not equal specified project \"{project.SourceId}\".");
                return project;
            });
        }

        /// <summary>
        /// Resolves each source by its ProjectId and ProjectName. The service adds no project
        /// caching of its own, so every document load asks the resolver again.
        /// </summary>
        public static MetadataService Create(IProjectResolver projects)
        {
            if (projects == null)
                throw new ArgumentNullException(nameof(projects));
            return new MetadataService(sourceId =>
            {
                if (sourceId == null)
                    throw new ArgumentNullException(nameof(sourceId));
                return projects.GetProject(sourceId.ProjectId, sourceId.ProjectName);
            });
        }


        /// <summary>
        /// Resolves the project, creates a fresh accessor for T and indexes it by the object id.
        /// Nothing here is kept.
        /// </summary>
        private T GetDocument<T>(SourceId sourceId, ObjectId objectId) where T : class, IIdentifiable
        {
            return this.Projects(sourceId).CreateAccessor<T>()[objectId];
        }


        private static T GetDocument<T>(IIdentifiable document) where T : class, IIdentifiable
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            var result = document as T;
            if (result == null)
                throw new ArgumentException($"Can not cast document of type {document.GetType()} to {typeof(T)}.",
                    nameof(document));
            return result;
        }


        /// <summary>
        /// Returned rather than thrown, so callers can write "throw ..." and a switch default ends
        /// without needing a return.
        /// </summary>
        private static Exception CreateUnsupportedObjectTypeException(ObjectId objectId)
        {
            return new InvalidOperationException($"Unsupported type: {objectId.ObjectType}.");
        }


        private static Exception CreateUnsupportedObjectTypeException(ObjectId objectId, ObjectType type)
        {
            return new InvalidOperationException($"Unsupported type: {objectId.ObjectType}, {type} expected.");
        }


        /// <summary>
        /// The instance getters call this before any project lookup, so an id of the wrong kind
        /// fails fast; for example, a Metric id passed to GetRecord.
        /// </summary>
        private static void VerifyObjectType(ObjectId objectId, ObjectType type)
        {
            if (objectId.ObjectType != type)
                throw CreateUnsupportedObjectTypeException(objectId, type);
        }

        /// <summary>
        /// An unsupported type throws before Items is touched, so nothing is stored for it. Later
        /// calls with equal ids get the stored instance, so changes made to the document after the
        /// first call are not seen here.
        /// </summary>
        public ObjectMetadata GetMetadata(SourceId sourceId, ObjectId objectId)
        {
            if (sourceId == null)
                throw new ArgumentNullException(nameof(sourceId));

            // Held as a delegate rather than a value, so the builder and its document load are
            // handed to the dictionary call instead of running here.
            Func<ObjectMetadata> create;
            switch (objectId.ObjectType)
            {
                case ObjectType.Record:
                    create = () => GetRecord(sourceId, objectId);
                    break;
                case ObjectType.TranslationTable:
                    create = () => GetTranslationTable(sourceId, objectId);
                    break;
                case ObjectType.MetricPool:
                    create = () => GetMetricPool(sourceId, objectId);
                    break;
                case ObjectType.Metric:
                    create = () => GetMetric(sourceId, objectId);
                    break;
                case ObjectType.Process:
                    create = () => GetProcess(sourceId, objectId);
                    break;
                default:
                    throw CreateUnsupportedObjectTypeException(objectId);
            }

            var key = Tuple.Create(sourceId, objectId);
            // IDictionary has no GetOrAdd of its own, so the cast routes the call to an extension
            // that accepts the parameterless create delegate. ConcurrentDictionary's own overloads
            // take either a value or a factory that receives the key.
            return ((IDictionary<Tuple<SourceId, ObjectId>, ObjectMetadata>)this.Items).GetOrAdd(key, create);
        }


        /// <summary>
        /// Nothing is stored on this path, and the ObjectId is derived from the document itself.
        /// </summary>
        public static ObjectMetadata GetMetadata(IIdentifiable document)
        {
            var objectId = ObjectId.Create(document);
            return GetMetadata(document, objectId);
        }

        /// <summary>
        /// The explicit casts tie the ObjectType to the document class. A mismatch, such as a
        /// Process id given with a record document, throws InvalidCastException. Nothing is stored.
        /// </summary>
        public static ObjectMetadata GetMetadata(IIdentifiable document, ObjectId objectId)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            switch (objectId.ObjectType)
            {
                case ObjectType.Record:
                    return GetRecord((RecordDocument)document, objectId);
                case ObjectType.TranslationTable:
                    return GetTranslationTable((DataDefs.DocumentModels.TranslationTable)document, objectId);
                case ObjectType.MetricPool:
                    return GetMetricPool((MetricPool)document, objectId);
                case ObjectType.Metric:
                    return GetMetric((Metric)document, objectId);
                case ObjectType.Process:
                    return GetProcess((DataDefs.Process.Process)document, objectId);
                default:
                    throw CreateUnsupportedObjectTypeException(objectId);
            }
        }


        /// <summary>
        /// Fetches the document through the project's accessor for the id's type and builds its
        /// metadata without storing it.
        /// </summary>
        public static ObjectMetadata GetMetadata(Project project, ObjectId objectId)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            return GetMetadata(project.GetAccessor(objectId.ObjectType).Get<IIdentifiable>(objectId), objectId);
        }

        #region Record

        /// <summary>
        /// The result's ObjectId is rebuilt from the loaded document's Id and Name by the public
        /// overload; the objectId argument is not used for it.
        /// </summary>
        public RecordObjectMetadata GetRecord(SourceId sourceId, ObjectId objectId)
        {
            if (sourceId == null)
                throw new ArgumentNullException(nameof(sourceId));

            VerifyObjectType(objectId, ObjectType.Record);

            return GetRecord(GetDocument<RecordDocument>(sourceId, objectId));
        }


        public static RecordObjectMetadata GetRecord(RecordDocument document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            // The type is set to Record regardless of anything else in the document.
            var objectId = new ObjectId(document.Id, document.Name, ObjectType.Record);
            return GetRecord(document, objectId);
        }

        private static RecordObjectMetadata GetRecord(RecordDocument document, ObjectId objectId)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            // The time field is picked by TimeDimensionId inside the RecordObjectMetadata
            // constructor. An empty id means the record has no time field.
            return new RecordObjectMetadata(objectId, document.DBName, document.IsVirtual(), document.Fields(),
                document.TimeDimensionId);
        }

        #endregion

        #region TranslationTable

        /// <summary>
        /// As with GetRecord, the result carries an ObjectId rebuilt from the loaded document's Id
        /// and Name.
        /// </summary>
        public TranslationTableObjectMetadata GetTranslationTable(SourceId sourceId, ObjectId objectId)
        {
            if (sourceId == null)
                throw new ArgumentNullException(nameof(sourceId));

            VerifyObjectType(objectId, ObjectType.TranslationTable);

            return GetTranslationTable(GetDocument<DataDefs.DocumentModels.TranslationTable>(sourceId, objectId));
        }


        public static TranslationTableObjectMetadata GetTranslationTable(DataDefs.DocumentModels.TranslationTable document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            var objectId = new ObjectId(document.Id, document.Name, ObjectType.TranslationTable);
            return GetTranslationTable(document, objectId);
        }

        private static TranslationTableObjectMetadata GetTranslationTable(DataDefs.DocumentModels.TranslationTable document,
            ObjectId objectId)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            return new TranslationTableObjectMetadata(objectId, document.DBName, document.Fields());
        }

        #endregion

        #region MetricPool

        /// <summary>
        /// Supplies a loader so that generated metrics without an attached Document are fetched as
        /// StandardMetric from the same source.
        /// </summary>
        public MetricPoolObjectMetadata GetMetricPool(SourceId sourceId, ObjectId objectId)
        {
            if (sourceId == null)
                throw new ArgumentNullException(nameof(sourceId));

            VerifyObjectType(objectId, ObjectType.MetricPool);

            return GetMetricPool(GetDocument<MetricPool>(sourceId, objectId), objectId,
                id => GetDocument<StandardMetric>(sourceId, id));
        }


        /// <summary>
        /// No loader is passed here, so every generated metric must already carry its Document. A
        /// missing one reaches GetMetric as null and throws ArgumentNullException.
        /// </summary>
        public static MetricPoolObjectMetadata GetMetricPool(MetricPool document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            var objectId = new ObjectId(document.Id, document.Name, ObjectType.MetricPool);
            return GetMetricPool(document, objectId);
        }


        private static MetricPoolObjectMetadata GetMetricPool(MetricPool document, ObjectId objectId,
            Func<ObjectId, StandardMetric> func = null)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            // The pool's kind comes from its template and later sets IsVirtual through
            // MetricObjectMetadata.IsObjectVirtual.
            MetricKind kind = document.Template.Kind();
            // This sequence is lazy: documents are fetched and metric metadata is built only when
            // it is enumerated, which happens inside the MetricPoolObjectMetadata constructor, so
            // load failures surface there.
            var metrics = document.GeneratedMetrics.Select(item =>
                {
                    // An attached document is used first. Otherwise the optional loader is called
                    // with the metric id built from the reference; with no loader the value stays
                    // null.
                    var value = item.Document ?? func?.Invoke(ObjectId.Metric(item));
                    return new {reference = item, metric = value};
                })
                .Select(item => GetMetric((Metric) item.metric));

            IStorableDocument storableDocument = document.Template;
            // Only pools that store data get an interval, taken from the template viewed as
            // IStorableDocument. Any other pool gets null.
            Frequency? interval = document.StoreDataToDatabase ? storableDocument.CalculationInterval().ToFrequency() : (Frequency?)null;
            return new MetricPoolObjectMetadata(objectId, document.DBName, kind, document.Fields(), metrics, interval);
        }

        #endregion

        #region Metric

        /// <summary>
        /// Unlike GetRecord, this keeps the caller's objectId in the result.
        /// </summary>
        public MetricObjectMetadata GetMetric(SourceId sourceId, ObjectId objectId)
        {
            if (sourceId == null)
                throw new ArgumentNullException(nameof(sourceId));

            VerifyObjectType(objectId, ObjectType.Metric);

            return GetMetric(GetDocument<Metric>(sourceId, objectId), objectId);
        }


        public static MetricObjectMetadata GetMetric(Metric document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            var objectId = new ObjectId(document.Id, document.Name, ObjectType.Metric);
            return GetMetric(document, objectId);
        }

        private static MetricObjectMetadata GetMetric(Metric document, ObjectId objectId)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            var aggregationKind = document.GetAggregationKind();
            IEnumerable<DimensionMetadata> fields;
            ObjectId? parentId = null;

            var metricKind = document.Kind();
            // On-demand process metrics are the only kind given a parent: the owning process's id
            // becomes ParentId, and a synthetic Value field is appended whose type follows the
            // metric's result type.
            if (metricKind == MetricKind.ProcessOnDemand)
            {
                // Throws InvalidCastException if a document reports ProcessOnDemand but is not a
                // ProcessMetric.
                var metric = (ProcessMetric) document;
                parentId = metric.Process.ObjectId();

                var value = GetProcessMetricValue(metric);
                fields = document.Fields().Append(value);
            }
            else
            {
                fields = document.Fields();
            }

            // Special time aggregation applies only to StandardMetric documents that store data.
            // Any other metric gets null.
            var standardMetric = document as StandardMetric;
            var timeAggregate = standardMetric != null && document.StoreDataToDatabase
                ? standardMetric.GetSpecialTimeAggregationKind()
                : null;
            // Likewise, the interval is null unless the metric is stored.
            Frequency? interval = document.StoreDataToDatabase ? document.CalculationInterval().ToFrequency() : (Frequency?)null;
            return new MetricObjectMetadata(objectId, document.DBName, metricKind, fields, aggregationKind, timeAggregate,
                interval, parentId);
        }


        /// <summary>
        /// Shared instances: every on-demand process metric reuses one of these two objects instead
        /// of getting a new field.
        /// </summary>
        private static readonly DimensionMetadata ProcessMetricInt =
            new DimensionMetadata(ProcessMetricValueKey, ProcessMetricValueKey, ProcessMetricValueKey, MetadataType.Int,
                DimensionPurpose.Value);


        private static readonly DimensionMetadata ProcessMetricFloat =
            new DimensionMetadata(ProcessMetricValueKey, ProcessMetricValueKey, ProcessMetricValueKey,
                MetadataType.Float, DimensionPurpose.Value);


        /// <summary>
        /// An Int result type maps to the Int field; every other result type falls through to the
        /// Float field.
        /// </summary>
        public static DimensionMetadata GetProcessMetricValue(ProcessMetric metric)
        {
            if (metric == null)
                throw new ArgumentNullException(nameof(metric));

            var type = metric.ResultType();
            return type == ETypeKind.Int ? ProcessMetricInt : ProcessMetricFloat;
        }

        #endregion

        #region Process

        /// <summary>
        /// Keeps the caller's objectId, as GetMetric does.
        /// </summary>
        public ProcessObjectMetadata GetProcess(SourceId sourceId, ObjectId objectId)
        {
            if (sourceId == null)
                throw new ArgumentNullException(nameof(sourceId));

            VerifyObjectType(objectId, ObjectType.Process);

            return GetProcess(GetDocument<DataDefs.Process.Process>(sourceId, objectId), objectId);
        }


        public static ProcessObjectMetadata GetProcess(DataDefs.Process.Process document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            var objectId = new ObjectId(document.Id, document.Name, ObjectType.Process);
            return GetProcess(document, objectId);
        }

        private static ProcessObjectMetadata GetProcess(DataDefs.Process.Process document, ObjectId objectId)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            // StepDBName becomes the steps table name; ProcessObjectMetadata rejects an empty one.
            return new ProcessObjectMetadata(objectId, document.DBName, document.StepDBName, document.Fields());
        }

        #endregion

        #region Project

        /// <summary>
        /// Passes through to the resolver chosen at construction. With Create(Project), only the
        /// pinned source succeeds.
        /// </summary>
        public Project GetProject(SourceId sourceId)
        {
            if (sourceId == null)
                throw new ArgumentNullException(nameof(sourceId));

            return this.Projects(sourceId);
        }

        #endregion
    }
}
