/*
 * Holds a record's table definition: a column name, field items that can never be set to null, a
 * time field id, storage settings and a saving mode. Explicit interface members expose it as a
 * database table, with the document name as the table id, the Guid as its document id, and fields
 * looked up in Items by field id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A record (event) definition without its mapping: its table, fields, time field and how
    /// its events are saved.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class LightRecordDocument : RepositoryDocument, IDimensionItemsHolder, ITimedDimensionHolder, IDBTable, IDBName, IStorableDocument
    {
        private DimensionItemCollection _items = new DimensionItemCollection();

        [XmlAttribute, DataMember]
        public string DBName { get; set; }

        /// <summary>
        /// The record's fields; never null.
        /// </summary>
        [XmlArray, DataMember]
        public DimensionItemCollection Items
        {
            get { return _items; }
            set
            {
                // Keeping Items non-null lets the table members below use it without null checks.
                if (value == null) throw new ArgumentNullException("value");
                _items = value;
            }
        }

        [XmlAttribute, DataMember]
        public virtual string TimeDimensionId { get; set; }

        [DataMember]
        public DocumentStorageSettings StorageSettings { get; set; }

        /// <summary>
        /// How the record's events are saved (not at all, appended, overwritten, read on demand).
        /// </summary>
        [XmlAttribute, DataMember]
        public EEventSavingMode SaveEventToRepository { get; set; }

        [XmlIgnore]
        public virtual bool StoreDataToDatabase
        {
            // Only the Save and Overwrite modes write events to the database; every other mode
            // yields false.
            get { return SaveEventToRepository == EEventSavingMode.Save || SaveEventToRepository == EEventSavingMode.Overwrite; }
        }

        [XmlIgnore]
        public string TableName
        {
            // Mirrors DBName, so it is null until a column name is set.
            get { return DBName; }
        }

        [XmlIgnore]
        Guid IDBTable.DocumentId
        {
            get { return Id; }
        }

        [XmlIgnore]
        string IDBTable.Id
        {
            // The table's string id is the document name, not the Guid, which DocumentId gives.
            get { return Name; }
        }

        [XmlIgnore]
        IEnumerable<IDBField> IDBTable.Fields
        {
            // The cast is lazy, so each enumeration reflects Items as it is then.
            get { return Items.Cast<IDBField>(); }
        }

        bool IDBTable.ContainsField([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");
            // The lookup is by field id, not by item reference.
            return Items.Contains(fieldId);
        }

        IDBField IDBTable.GetFieldById([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");
            return Items[fieldId];
        }
    }
}
