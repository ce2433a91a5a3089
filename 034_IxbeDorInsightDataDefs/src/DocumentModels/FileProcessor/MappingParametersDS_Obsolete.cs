/*
 * Carries a single table name on top of the DocumentBase members, written as an XML attribute and
 * as a data contract member.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor 
{
    /// <summary>
    /// This class is Obsolete
    /// </summary>
    [Serializable]
    [DataContract]
    public class MappingParametersDS_Obsolete : DocumentBase
    {

        [XmlAttribute]
        [DataMember]
        public string Table { get; set; }


    }
}
