using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A group of OLAP fields (the cube's dimensions or measures, a dimension, a hierarchy); the
    /// fields may be lists again.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DataSourceOlapFieldList : DataSourceField, IFieldList
    {
        private DataSourceFieldCollection _fieldsCollection = new DataSourceFieldCollection();

        [DataMember]
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Dimension type as the server names it (e.g. Time).
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string DimensionType { get; set; }

        [DataMember]
        [XmlArray]
        public DataSourceFieldCollection FieldsCollection
        {
            get { return _fieldsCollection; }
            set { _fieldsCollection = value ?? new DataSourceFieldCollection(); }
        }

        [XmlIgnore]
        public List<DataSourceField> Fields
        {
            get { return _fieldsCollection.ToList(); }
        }

        public void AddField(DataSourceField item)
        {
            _fieldsCollection.Add(item);
        }

        /// <summary>
        /// The OLAP field with the id, searched through the nested lists too; null when none.
        /// </summary>
        public DataSourceOlapField GetField(string fieldId)
        {
            return AllFields().FirstOrDefault(field => field.Id == fieldId);
        }

        /// <summary>
        /// The OLAP field with the unique name, searched through the nested lists too; null when
        /// none.
        /// </summary>
        public DataSourceOlapField GetFieldByFullName(string fullName)
        {
            return AllFields().FirstOrDefault(field => field.FullName == fullName);
        }

        private IEnumerable<DataSourceOlapField> AllFields()
        {
            foreach (DataSourceField field in _fieldsCollection)
            {
                var olapField = field as DataSourceOlapField;
                if (olapField != null)
                {
                    yield return olapField;
                    continue;
                }
                var fieldList = field as DataSourceOlapFieldList;
                if (fieldList != null)
                {
                    foreach (DataSourceOlapField inner in fieldList.AllFields())
                    {
                        yield return inner;
                    }
                }
            }
        }
    }
}
