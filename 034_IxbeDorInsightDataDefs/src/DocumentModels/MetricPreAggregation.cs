/*
 * Holds the single time scale used to pre-aggregate a metric. It is written as an XML attribute,
 * and XmlSerializer leaves it out when it equals the enum's default value.
 */
using System;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
   [Serializable]
   [System.Runtime.Serialization.DataContract]
   public class MetricPreAggregation
   {
      private ETimeInterval _scale = default(ETimeInterval);

      [XmlAttribute]
      [System.ComponentModel.DefaultValue(default(ETimeInterval))]
      [System.Runtime.Serialization.DataMember]
      public ETimeInterval Scale
      {
         get { return _scale; }
         set { _scale = value; }
      }
   }
}
