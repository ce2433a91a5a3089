using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "DataSourceTable", DocumentBuilder = typeof(DataSourceTableBuilder))]
    [XmlInclude(typeof(DataSourceWSMethod))] // support for web service method
#if !_NET_35_
    [KnownType(typeof(DataSourceWSMethod))]
    [DataContract(IsReference = true)]
    [XmlInclude(typeof(OlapDataSourceTable))]
    [KnownType(typeof(OlapDataSourceTable))]
#endif
    public class DataSourceTable : DocumentBase, IDBTable, IFieldList
    {
        #region Private Fields...
        /// <summary>
        /// The _fields
        /// </summary>
        private DataSourceFieldCollection _fields = new DataSourceFieldCollection();
        #endregion

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <value>The fields.</value>
        [XmlArray]
#if !_NET_35_
        [DataMember(Name = "items")]
#endif
        public DataSourceFieldCollection Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        #region IFieldList Members..
        List<DataSourceField> IFieldList.Fields
        {
            get { return Fields.ToList(); }
        }
        #endregion Field List..

        #region IDBTable Members...
        bool IDBTable.ContainsField([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");

            return _fields.Contains(fieldId);
        }

        IDBField IDBTable.GetFieldById([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");

            return Fields[fieldId];
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        string IDBTable.Id => Name;

        /// <summary>
        /// Gets the name of the DB.
        /// </summary>
        /// <value>The name of the DB.</value>
        string IDBTable.DBName => Name;

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <value>The fields.</value>
        IEnumerable<IDBField> IDBTable.Fields => _fields.Cast<IDBField>();

        public void AddField(DataSourceField item)
        {
            _fields.Add(item);
        }
        #endregion


        #region IDBObject Members...

        Guid IDBTable.DocumentId => Id;
        #endregion IDBObject Members..

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public string TableName => Name.Substring(Name.IndexOf('.') + 1);

        /// <summary>
        /// Gets the name of the schema.
        /// </summary>
        /// <value>The name of the schema.</value>
        /// <remarks>
        /// It might be empty if schema name is not specified
        /// </remarks>
        public string SchemaName
        {
            get
            {
                int index = Name.IndexOf('.');
                return index > 0 ? Name.Substring(0, index) : string.Empty;
            }
        }

        #region Object Members

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
