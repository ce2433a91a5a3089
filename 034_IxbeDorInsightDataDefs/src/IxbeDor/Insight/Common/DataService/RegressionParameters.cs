/*
 * Regression statistics usable with both data contract and [Serializable] formatting; most values
 * are float, while FSignificance and PValues are double.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.DataService
{
    [DataContract]
    [Serializable]
    public class RegressionParameters
    {
        [DataMember]
        public float[] Coefficients { get; set; }

        [DataMember]
        public float R_Square { get; set; }

        [DataMember]
        public float R_SquareAdjusted { get; set; }

        [DataMember]
        public float F { get; set; }

        [DataMember]
        public double FSignificance { get; set; }

        [DataMember]
        public float Error { get; set; }

        [DataMember]
        public float SigmaSquare { get; set; }

        /// <summary>
        /// ErrorFreedomDegree and ModelFreedomDegree lack DataMember, so data contract
        /// serialization drops them and they arrive as zero.
        /// </summary>
        public int ErrorFreedomDegree { get; set; }

        public int ModelFreedomDegree { get; set; }

        [DataMember]
        public Boolean isAdequate { get; set; }

        [DataMember]
        public int ObservationsCount { get; set; }

        [DataMember]
        public double[] PValues { get; set; }
    }
}
