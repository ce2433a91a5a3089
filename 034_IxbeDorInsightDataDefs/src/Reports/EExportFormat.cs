/*
 * Export format choices that the data contract writes by member name. Values run from
 * UnformattedXml at 0 to XmlExcel at 5, and no member has a Description.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
    [DataContract]
    public enum EExportFormat
    {
        [EnumMember]
        UnformattedXml,
        [EnumMember]
        FormattedExcel,
        [EnumMember]
        UnformattedCsv,
        [EnumMember]
        UnformattedTsv,

        // Names the service (012/035) reads
        [EnumMember]
        Excel,
        [EnumMember]
        XmlExcel
    }
}
