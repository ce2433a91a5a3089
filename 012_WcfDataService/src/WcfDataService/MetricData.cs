/*
 * Data contract for metric data, pairing a list of dimension items as columns with value rows
 * stored as object arrays.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace WcfDataService
{
    [Serializable]
    [DataContract]
    public class MetricData
    {
        [DataMember]
        public List<DimensionItem> Columns { get; set; }

        [DataMember]
        public List<object[]> Values { get; set; }
    }
}
