/*
 * Time break-down: Id always returns the constant "Time", so every time drill-down has the same
 * id. Frequency sets the interval length and is stored as an XML attribute.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Break-down by time intervals of the given length.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TimeDrillDown : BaseDrillDown
    {
        public const string TimeDrillDownId = "Time";

        [Browsable(false)]
        public override string Id
        {
            get { return TimeDrillDownId; }
        }

        [DataMember, XmlAttribute]
        public ETimeInterval Frequency { get; set; }
    }
}
