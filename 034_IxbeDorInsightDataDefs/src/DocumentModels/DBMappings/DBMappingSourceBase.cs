using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// One source of a mapping tree: the table or document read, under which alias, the links of
    /// its fields to the document's items, its derived fields and filters, and the sources joined
    /// to it. SourceDocument is stored as the reference kind of the document read.
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(DocumentReference<DataSourceTable>)), XmlInclude(typeof(DocumentReference<DataSourceTable>))]
    [KnownType(typeof(DocumentReference<RecordDocument>)), XmlInclude(typeof(DocumentReference<RecordDocument>))]
    [KnownType(typeof(DocumentReference<TranslationTable>)), XmlInclude(typeof(DocumentReference<TranslationTable>))]
    [KnownType(typeof(DocumentReference<MetricPool>)), XmlInclude(typeof(DocumentReference<MetricPool>))]
    public abstract class DBMappingSourceBase
    {
        private MappingSourceCollection _joinedSources = new MappingSourceCollection();
        private MappingSourceLinkCollection _links = new MappingSourceLinkCollection();
        private DerivedFieldCollection _derivedFields = new DerivedFieldCollection();
        private List<AdditionalParameters> _additionalParameters = new List<AdditionalParameters>();
        private List<OrderByField> _orderByFields = new List<OrderByField>();
        private List<string> _keyFields = new List<string>();
        private FieldTransformationCollection _transformations = new FieldTransformationCollection();

        /// <summary>
        /// The table or document the source reads.
        /// </summary>
        [DataMember]
        [XmlElement("Record", typeof(DocumentReference<RecordDocument>)), XmlElement("TranslationTable", typeof(DocumentReference<TranslationTable>)), XmlElement("DataSourceTable", typeof(DocumentReference<DataSourceTable>)), XmlElement("DerivedMetric", typeof(DocumentReference<DerivedMetric>)), XmlElement("MetricPool", typeof(DocumentReference<MetricPool>)), XmlElement("OnDemandMetric", typeof(DocumentReference<OnDemandMetric>)), XmlElement("PreProcessedMetric", typeof(DocumentReference<PreProcessedMetric>)), XmlElement("Process", typeof(DocumentReference<Process.Process>))]
        public virtual DocumentReferenceBase SourceDocument { get; set; }

        [DataMember, XmlAttribute]
        public string Alias { get; set; }

        /// <summary>
        /// The alias, or the source document's name when no alias is set; statements refer to
        /// the source by it.
        /// </summary>
        [XmlIgnore]
        public string AliasOrName
        {
            get
            {
                if (!string.IsNullOrEmpty(Alias))
                {
                    return Alias;
                }
                return SourceDocument == null ? null : SourceDocument.Name;
            }
        }

        [DataMember]
        public MappingSourceCollection JoinedSources
        {
            get { return _joinedSources; }
            set { _joinedSources = value ?? new MappingSourceCollection(); }
        }

        /// <summary>
        /// Links of the source's fields to the items of the mapped document.
        /// </summary>
        [DataMember]
        public MappingSourceLinkCollection Links
        {
            get { return _links; }
            set { _links = value ?? new MappingSourceLinkCollection(); }
        }

        [DataMember]
        public DerivedFieldCollection DerivedFields
        {
            get { return _derivedFields; }
            set { _derivedFields = value ?? new DerivedFieldCollection(); }
        }

        /// <summary>
        /// Condition joining this source to its parent.
        /// </summary>
        [DataMember]
        public BaseStatement JoinCondition { get; set; }

        [DataMember]
        public SqlJoinType JoiningType { get; set; }

        /// <summary>
        /// JoinSingleQuery: the joined source is read in its parent's query.
        /// </summary>
        [DataMember]
        public SqlQueryHint QueryHint { get; set; }

        [DataMember]
        public ERelationContentType RelationType { get; set; }

        [DataMember]
        public BaseStatement DataFilter { get; set; }

        [DataMember]
        public BaseStatement TimeFilter { get; set; }

        [DataMember]
        public List<AdditionalParameters> AdditionalParameters
        {
            get { return _additionalParameters; }
            set { _additionalParameters = value ?? new List<AdditionalParameters>(); }
        }

        [DataMember]
        public List<OrderByField> OrderByFields
        {
            get { return _orderByFields; }
            set { _orderByFields = value ?? new List<OrderByField>(); }
        }

        /// <summary>
        /// Ids of the source's fields that form its key.
        /// </summary>
        [DataMember]
        public List<string> KeyFields
        {
            get { return _keyFields; }
            set { _keyFields = value ?? new List<string>(); }
        }

        /// <summary>
        /// SQL functions applied to fields of the source, keyed by field id.
        /// </summary>
        [DataMember]
        public FieldTransformationCollection Transformations
        {
            get { return _transformations; }
            set { _transformations = value ?? new FieldTransformationCollection(); }
        }

        /// <summary>
        /// The data source the source's table is read from.
        /// </summary>
        public abstract DataSource GetDataSource();

        /// <summary>
        /// The SQL function applied to the field, or null.
        /// </summary>
        public string GetTransformationForField(string fieldId)
        {
            FieldTransformation transformation;
            return _transformations.TryGetItem(fieldId, out transformation) ? transformation.Function : null;
        }

        /// <summary>
        /// The source followed by every source joined below it (depth first).
        /// </summary>
        public IEnumerable<DBMappingSourceBase> Sources(bool returnRoot)
        {
            return LinqExtension.RootAsEnumerable(this, s => s.JoinedSources, returnRoot);
        }

        public IEnumerable<DBMappingSourceBase> RootAsEnumerable(Func<DBMappingSourceBase, IEnumerable<DBMappingSourceBase>> getItems, bool returnRoot = true)
        {
            return LinqExtension.RootAsEnumerable(this, getItems, returnRoot);
        }

        public override string ToString()
        {
            return AliasOrName;
        }
    }
}
