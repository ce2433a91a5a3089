using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DBCore.Sap;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// An OLAP cube as a data source table: its "Dimensions" and "Measures" field lists, sample
    /// date captions (used to recognise the date formats) and SAP BW variables.
    /// </summary>
    [DataContract]
    [Serializable]
    public class OlapDataSourceTable : DataSourceTable
    {
        public const string DimensionsFieldId = "Dimensions";
        public const string MeasuresFieldId = "Measures";

        private DataSourceStringCollection _dateValues = new DataSourceStringCollection();

        /// <summary>
        /// Name of the cube on the server.
        /// </summary>
        [DataMember]
        public string TechnicalName { get; set; }

        /// <summary>
        /// A sample caption of each date level (by the level's unique name).
        /// </summary>
        [DataMember]
        public DataSourceStringCollection DateValues
        {
            get { return _dateValues; }
            set { _dateValues = value ?? new DataSourceStringCollection(); }
        }

        [DataMember]
        public List<SapVariable> SapVariables { get; set; }

        [XmlIgnore]
        public DataSourceOlapFieldList Dimentions
        {
            get { return Fields.GetItemOrDefault(DimensionsFieldId, null) as DataSourceOlapFieldList; }
        }

        [XmlIgnore]
        public DataSourceOlapFieldList Measures
        {
            get { return Fields.GetItemOrDefault(MeasuresFieldId, null) as DataSourceOlapFieldList; }
        }

        /// <summary>
        /// The levels of the date dimension's hierarchy, in the cube's order.
        /// </summary>
        public List<DataSourceOlapField> GetTimeFields(string dateTimeField, string levelName)
        {
            DataSourceOlapFieldList dimensions = Dimentions;
            if (dimensions == null)
            {
                throw new ArgumentException("The cube has no dimensions.");
            }
            var dateDimension = dimensions.FieldsCollection.GetItemOrDefault(dateTimeField, null) as DataSourceOlapFieldList;
            if (dateDimension == null)
            {
                throw new ArgumentException(string.Format("The cube has no date dimension '{0}'.", dateTimeField));
            }
            return dateDimension.FieldsCollection.OfType<DataSourceOlapField>().Where(field => field.Hierarchy == levelName).ToList();
        }
    }
}
