/*
 * Data contract holding a regression result: coefficients, R2, adjusted R2, p-values and
 * observation count, all serialized.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.DataService
{
    [DataContract]
    public class RegressionAnalyseResult
    {
        [DataMember]
        public double[] Coefficients { get; set; }

        [DataMember]
        public double R2 { get; set; }

        [DataMember]
        public double AdjustedR2 { get; set; }

        [DataMember]
        public double[] PValues { get; set; }

        [DataMember]
        public int Observations { get; set; }
    }
}
