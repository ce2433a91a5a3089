using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.TranslationTables;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A translation table: the texts shown for the ids of a dimension, read by its mapping
    /// (dynamic) or entered as static elements, optionally per locale.
    /// </summary>
    [XmlRoot("TranslationTable")]
    [DataContract(IsReference = true)]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "TranslationTable", DocumentBuilder = typeof(TranslationTableBuilder))]
    public class TranslationTable : RepositoryDocument, IDBMappingDocument, IDimensionItemsHolder, IDBTable, IDBName, IIdentifiable, IDocumentMarker
    {
        public const string TableKindAttribute = "TranslationTableType";

        private DimensionItemCollection _items = new DimensionItemCollection();
        private DBMapping _dbMapping = new DBMapping();
        private List<TranslationTableElement> _staticElements = new List<TranslationTableElement>();

        [XmlAttribute, DataMember]
        public string DBName { get; set; }

        [XmlArray, DataMember]
        public DimensionItemCollection Items
        {
            get { return _items; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                _items = value;
            }
        }

        [DataMember]
        [NotNull]
        public DBMapping DBMapping
        {
            get { return _dbMapping; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                _dbMapping = value;
            }
        }

        [XmlAttribute, DataMember]
        public ETranslationTableKind TableKind { get; set; }

        /// <summary>
        /// Rows of a static table.
        /// </summary>
        [XmlArray, DataMember]
        public List<TranslationTableElement> StaticElements
        {
            get { return _staticElements; }
            set { _staticElements = value ?? new List<TranslationTableElement>(); }
        }

        /// <summary>
        /// Texts are kept per locale, each in a table of its own.
        /// </summary>
        [XmlAttribute, DataMember]
        public bool IsLocalizable { get; set; }

        /// <summary>
        /// Show every value of the table, also those no event uses.
        /// </summary>
        [XmlAttribute, DataMember]
        public bool ShowAllValues { get; set; }

        /// <summary>
        /// The table may miss ids the events use.
        /// </summary>
        [XmlAttribute, DataMember]
        public bool Incomplete { get; set; }

        /// <summary>
        /// Field the values are ordered by ("Item Id" orders by id).
        /// </summary>
        [XmlAttribute, DataMember]
        public string OrderByField { get; set; }

        [XmlIgnore]
        public string TimeDimensionId
        {
            get { return null; }
        }

        [XmlIgnore]
        public bool StoreDataToDatabase
        {
            get { return true; }
        }

        [XmlIgnore]
        public bool IsInsertSelectQuery
        {
            get { return false; }
        }

        /// <summary>
        /// Rows are kept in the table's own table only when it stores its data.
        /// </summary>
        EEventSavingMode IDBMappingDocument.SaveEventToRepository => StoreDataToDatabase ? EEventSavingMode.Save : EEventSavingMode.DontSave;

        bool IDBMappingDocument.RebuildIndexes => false;

        [XmlIgnore]
        public bool IsDirectQuery { get; set; }

        [XmlIgnore]
        public string TableName
        {
            get { return DBName; }
        }

        [XmlIgnore]
        public Guid DocumentId
        {
            get { return Id; }
        }

        [XmlIgnore]
        string IDBTable.Id
        {
            get { return Name; }
        }

        [XmlIgnore]
        IEnumerable<IDBField> IDBTable.Fields
        {
            get { return Items.Cast<IDBField>(); }
        }

        bool IDBTable.ContainsField([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");
            return Items.Contains(fieldId);
        }

        IDBField IDBTable.GetFieldById([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");
            return Items[fieldId];
        }

        /// <summary>
        /// The kind stored in a translation table descriptor's attributes; Dynamic when none is.
        /// </summary>
        public static ETranslationTableKind GetTableKind(DocumentDescriptor descriptor)
        {
            if (descriptor == null) throw new ArgumentNullException("descriptor");
            ETranslationTableKind kind;
            var attribute = descriptor.Attributes == null ? null : descriptor.Attributes.FirstOrDefault(a => a.Name == TableKindAttribute);
            return attribute != null && Enum.TryParse(attribute.Value, out kind) ? kind : ETranslationTableKind.Dynamic;
        }
    }
}
