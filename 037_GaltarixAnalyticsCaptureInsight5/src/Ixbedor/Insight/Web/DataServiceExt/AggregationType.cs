using System;
using System.CodeDom.Compiler;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common")]
    public enum AggregationType : int
    {
        Sum = 0,
        Average = 1,
        Count = 2,
        First = 3,
        Last = 4,
        Maximum = 5,
        Minimum = 6,
        CountDistinct = 7,
        OneStandardDeviation = 8,
        NumberOfDeviation = 9,
        Median = 10,
        Spread = 11,
    }
}
