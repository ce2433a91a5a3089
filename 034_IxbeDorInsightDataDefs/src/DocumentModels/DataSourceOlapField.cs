using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DBCore.DBMetadata;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A level (or measure) of an OLAP cube as a data source field: its caption, unique name,
    /// hierarchy, position in the cube's result and level kind.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DataSourceOlapField : DataSourceField
    {
        [DataMember]
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Unique name of the level, e.g. [Date].[Calendar].[Month].
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string FullName { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Hierarchy { get; set; }

        /// <summary>
        /// 1-based position of the field in the cube's result rows.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int SerialNumber { get; set; }

        /// <summary>
        /// Level type as the server names it (LevelTypeEnum name, e.g. TimeMonths).
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string LevelType { get; set; }

        [DataMember]
        [XmlAttribute]
        public bool IsKey { get; set; }

        [DataMember]
        public List<OlapLevelProperty> LevelProperties { get; set; }
    }
}
