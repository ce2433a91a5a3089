using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace WcfDataService.Code.MetricsMart
{
    /// <summary>
    /// The answer of MetricsMartDataService.GetResult: the column names and the rows, each row holding
    /// one cell per name in the same order.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:metrics-mart")]
    public sealed class MetricsMartResult
    {
        public MetricsMartResult()
        {
            Columns = new string[0];
            Rows = new object[0][];
        }

        public MetricsMartResult(IEnumerable<string> names, IEnumerable<object[]> rows)
        {
            Columns = names.ToArray();
            Rows = rows.ToArray();
        }

        [DataMember(Order = 0)]
        public string[] Columns { get; set; }

        [DataMember(Order = 1)]
        public object[][] Rows { get; set; }
    }
}
