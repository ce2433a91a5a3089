/*
 * Overrides Name only to attach XML attribute and data contract markers, so the embedded table's
 * name serializes as an XML attribute.
 */
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    public sealed class EmbededDataSourceTable : DataSourceTable
    {
        [XmlAttribute]
        [DataMember]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }
    }
}
