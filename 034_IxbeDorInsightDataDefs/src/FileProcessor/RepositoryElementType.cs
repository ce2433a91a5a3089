/*
 * Repository element kinds numbered from 1, with no 0 member; XmlEnum makes XML serialization
 * write the digits instead of the names.
 */
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum RepositoryElementType
    {
        [XmlEnum("1")]
        Company = 1, 

        [XmlEnum("2")]
        File = 2,

        [XmlEnum("3")]
        Template = 3,

        [XmlEnum("4")]
        Batch = 4
    }
}
