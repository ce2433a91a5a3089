using System.Runtime.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.Common.DataService
{
    /// <summary>
    /// One coefficient of a lagged regression: the factor and the lag (count of periods of the
    /// given interval) of its input series. The intercept has no lag.
    /// </summary>
    [DataContract]
    public class RegressionCoefficient
    {
        [DataMember]
        public float Coefficient { get; set; }

        [DataMember]
        public ETimeInterval Period { get; set; }

        [DataMember]
        public int PeriodValue { get; set; }
    }
}
