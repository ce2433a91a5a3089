/*
 * Defines the base metric document and a forecast-error metric derived from it. A metric holds a
 * collection of dimension items. Through IDBTable it acts as a database table whose fields are its
 * browsable dimensions without the time dimension, followed by three predefined columns for row
 * time, value and weight. CheckDocument validates a metric before saving. It collects errors from
 * each dimension, from duplicate Ids or DBNames, from a missing result format, and from cyclic
 * references that the repository reports for the documents returned by GetUsedDocuments.
 * ForecastErrorMetric reads its time dimension, storage settings and result format from the
 * standard metric it is based on, and it ignores assignments to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [XmlRoot("Metric")]
    [IxbeDor.Insight.DataDefs.DAL.LightDocument(typeof(DerivedMetric))]
    [IxbeDor.Insight.DataDefs.DAL.LightDocument(typeof(PreProcessedMetric))]
    [IxbeDor.Insight.DataDefs.DAL.LightDocument(typeof(ForecastMetric))]
    [IxbeDor.Insight.DataDefs.DAL.LightDocument(typeof(OlapMetric))]
    [IxbeDor.Insight.DataDefs.DAL.LightDocument(typeof(OnDemandMetric))]
    [System.Runtime.Serialization.DataContract(IsReference = true)]
    [DAL.DocumentSerialization(DAL.DocumentSerializationEngine.Xml, Category = "Metric")]
    public class Metric : RepositoryDocument, IDimensionItemsHolder, IDBTable, IDBName, ICheckDocument
    {
        /// <summary>
        /// Ids of the three predefined fields, each paired with its database column name and type
        /// kind in PredefinedFields.
        /// </summary>
        public const string TimeKey = "Row Time";
        public const string ValueKey = "Value";
        public const string WeightKey = "Weight";

        public const ETypeKind ValueTypeKind = ETypeKind.Float;
        public const ETypeKind WeightTypeKind = ETypeKind.Int;
        public const ETypeKind TimeTypeKind = ETypeKind.DateTime;

        /// <summary>
        /// Static, so a single collection is shared by all metric instances and appended to every
        /// metric's table fields.
        /// </summary>
        protected static readonly DimensionItemCollection PredefinedFields = new DimensionItemCollection
        {
            new DimensionItem
            {
                Id = TimeKey,
                DBName = "__IntervalStartTime",
                Type = TimeTypeKind
            },
            new DimensionItem
            {
                Id = ValueKey,
                DBName = "__Result",
                Type = ValueTypeKind
            },
            new DimensionItem
            {
                Id = WeightKey,
                DBName = "__Weight",
                Type = WeightTypeKind
            }
        };
        private DimensionItemCollection _dimensions = new DimensionItemCollection();
        private string _dbName;

        /// <summary>
        /// Serialized under the data member name "items". The setter rejects null, so in this base
        /// class the getter never returns null.
        /// </summary>
        [XmlArray, DataMember(Name = "items")]
        public virtual DimensionItemCollection Dimensions
        {
            get { return _dimensions; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                _dimensions = value;
            }
        }

        /// <summary>
        /// Always true here; derived metrics may override it.
        /// </summary>
        [XmlIgnore]
        public virtual bool StoreDataToDatabase
        {
            get { return true; }
        }

        /// <summary>
        /// Base metrics have no time dimension: the getter returns null and the setter drops any
        /// value, including one read during deserialization.
        /// </summary>
        [XmlIgnore, DataMember]
        public virtual string TimeDimensionId
        {
            get { return null; }
            set { }
        }

        [XmlIgnore]
        DimensionItemCollection IDimensionItemsHolder.Items
        {
            get { return Dimensions; }
            set { Dimensions = value; }
        }

        [DataMember]
        public virtual InsightObjectReference<Format> ResultFormat { get; set; }

        /// <summary>
        /// The base getter throws InvalidOperationException, so any metric type whose kind is read
        /// has to override it.
        /// </summary>
        public virtual KPITypeData.EKPIKind MetricKind
        {
            get
            {
                throw new InvalidOperationException("Need to be implemented in concreet metric class");
            }
        }

        /// <summary>
        /// The table is named by DBName, while IDBTable.Id below returns the document Name.
        /// </summary>
        public string TableName
        {
            get { return DBName; }
        }

        /// <summary>
        /// Only items whose Purpose is Dimension qualify; other items stay in Dimensions but are
        /// left out of the table fields.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<DimensionItem> BrowsableDimensions
        {
            get { return Dimensions.Where(d => d.Purpose == DimensionPurpose.Dimension); }
        }

        [XmlIgnore]
        public virtual string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first, all at Error level under
        /// DocumentError.Save. For example, two dimensions with Id "Region" and display names A and
        /// B give the single error "Fields A, B have same Id"; each duplicate group yields one
        /// error, whatever its size.
        /// </summary>
        public virtual List<DocumentErrorArgs> CheckDocument(IDocumentStorage repository)
        {
            var errors = new List<DocumentErrorArgs>();

            // Each dimension validates itself against the repository, and the cast requires every
            // dimension item to implement ICheckDocument.
            errors.AddRange(Dimensions.Cast<ICheckDocument>().SelectMany(d => d.CheckDocument(repository)));
            errors.AddRange(Dimensions.GroupBy(f => f.Id).Where(g => g.Count() > 1)
                .Select(dimensions =>
                    new DocumentErrorArgs(DocumentError.Save,
                                          String.Format("Fields {0} have same Id", String.Join(", ", dimensions.Select(i => i.DisplayName))),
                                          EProblemLevel.Error)));

            errors.AddRange(Dimensions.GroupBy(f => f.DBName).Where(g => g.Count() > 1)
                .Select(dimensions =>
                    new DocumentErrorArgs(DocumentError.Save,
                                          String.Format("Fields {0} have same DBName", String.Join(", ", dimensions.Select(i => i.DisplayName))),
                                          EProblemLevel.Error)));

            if (ResultFormat == null)
            {
                errors.Add(new DocumentErrorArgs
                    (
                    DocumentError.Save,
                    "Result format is not set.",
                    EProblemLevel.Error));
            }

            // Distinct drops repeated references before the repository is asked. The base
            // GetUsedDocuments yields nothing, so the cyclic check runs only for types that
            // override it.
            var refs = GetUsedDocuments().Distinct().ToList();

            if (refs.Count > 0)
            {
                // Guid.Empty means no cycle was found. Any other result is looked up among refs to
                // put that document's name into the message.
                var errRef = repository.CheckCyclicRelations(Id, refs.Select(d => d.Id).ToArray());
                if (errRef != Guid.Empty)
                {
                    var doc = refs.First(d => d.Id == errRef);
                    var msg =
                        string.Format("Cyclic documents relation error. Document '{0}' can't be used", doc.Name);
                    errors.Add(new DocumentErrorArgs(DocumentError.Save, msg, EProblemLevel.Error));
                }

            }

            return errors;
        }

        /// <summary>
        /// Extension point for derived metrics to list the documents they depend on; the base
        /// metric depends on none.
        /// </summary>
        protected virtual IEnumerable<DocumentReferenceBase> GetUsedDocuments()
        {
            yield break;
        }

        public Guid DocumentId
        {
            get { return Id; }
        }

        /// <summary>
        /// Explicit implementation: as an IDBTable, the metric's Id is its Name, not its Guid Id or
        /// its DBName.
        /// </summary>
        string IDBTable.Id
        {
            get { return Name; }
        }

        [XmlAttribute, System.ComponentModel.DefaultValue(null), DataMember]
        public string DBName
        {
            get { return _dbName; }
            set { _dbName = value; }
        }

        [XmlIgnore]
        IEnumerable<IDBField> IDBTable.Fields
        {
            get
            {
                // The time dimension of this metric is left out. The predefined fields are always
                // appended after the browsable dimensions.
                var timeDimension = (this as ITimedDimensionHolder)?.TimeDimensionId ?? TimeDimensionId;
                // Example: browsable dimensions Date and Region with time dimension Date give
                // Region, Row Time, Value, Weight.
                var fields =
                    BrowsableDimensions.Where(d => d.Id != timeDimension)
                        .Concat(PredefinedFields);

                return fields.Cast<IDBField>();
            }
        }

        /// <summary>
        /// Searches the metric's own dimensions first and then the predefined fields, so "Value" is
        /// found even though it is not a dimension.
        /// </summary>
        bool IDBTable.ContainsField([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");

            return Dimensions.Contains(fieldId) || PredefinedFields.Contains(fieldId);
        }

        IDBField IDBTable.GetFieldById([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");

            // A dimension takes precedence over a predefined field with the same id.
            return Dimensions.GetItemOrDefault(fieldId) ??
                   PredefinedFields[fieldId];
        }
    }

    /// <summary>
    /// Stores only its own dimensions and a reference to a standard metric; its time dimension,
    /// storage settings and result format come from that metric's loaded document.
    /// </summary>
    [Serializable, DataContract]
    [XmlRoot("Metric")]
    [DAL.DocumentSerialization(DAL.DocumentSerializationEngine.Xml, Category = "MetricForecastError")]
    public class ForecastErrorMetric : Metric, IStorableDocument
    {
        private DocumentReference<StandardMetric> _basedOnMetric;
        /// <summary>
        /// This is a separate backing field that starts as an empty collection, and the override
        /// accepts null. The base class storage is not used by this type.
        /// </summary>
        private DimensionItemCollection _dimensions = new DimensionItemCollection();

        public ForecastErrorMetric()
        { }

        public ForecastErrorMetric(Guid guid, string name)
        {
            Id = guid;
            Name = name;
        }

        /// <summary>
        /// Written to XML as element BasedOnDocument_Metric. The reference's Document has to be
        /// loaded for the derived properties to return values.
        /// </summary>
        [XmlElement("BasedOnDocument_Metric", typeof(DocumentReference<StandardMetric>)), DataMember]
        public DocumentReference<StandardMetric> BasedOnMetric { get { return _basedOnMetric; } set { _basedOnMetric = value; } }


        [XmlIgnore]
        public override string TimeDimensionId
        {
            get
            {
                // Null when the reference or its loaded document is missing; assignments still go
                // to the inherited setter, which discards them.
                if (BasedOnMetric == null || BasedOnMetric.Document == null)
                {
                    return null;
                }
                return BasedOnMetric.Document.TimeDimensionId;
            }
        }

        /// <summary>
        /// Read-only in effect: the setter ignores the value, and the getter follows the based-on
        /// metric, returning null when that metric is not loaded.
        /// </summary>
        [XmlIgnore]
        public DocumentStorageSettings StorageSettings
        {
            get
            {
                var basedonMetric = BasedOnMetric;
                if (basedonMetric == null || basedonMetric.Document == null)
                {
                    return null;
                }
                return basedonMetric.Document.StorageSettings;
            }
            set
            {
            }
        }

        [DataMember]
        public override DimensionItemCollection Dimensions { get { return _dimensions; }
            set { _dimensions = value; } }

        /// <summary>
        /// Delegates the same way as StorageSettings. Because the result is null without a loaded
        /// based-on metric, CheckDocument then reports "Result format is not set."
        /// </summary>
        public override InsightObjectReference<Format> ResultFormat
        {
            get
            {
                if (BasedOnMetric == null || BasedOnMetric.Document == null)
                {
                    return null;
                }

                return BasedOnMetric.Document.ResultFormat;
            }
            set
            {
            }
        }

    }
}
