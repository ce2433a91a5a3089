/*
 * Carries clustering settings as plain properties with no checks: the chosen dimensions, a
 * sensitivity level, power and density values, and three on/off switches. A new instance starts
 * with an empty dimension list, so callers can add definitions to it directly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.ClusterAnalysis
{
    /// <summary>
    /// Clustering settings; the fields give the defaults. ShowClusters, RegroupNominal and
    /// ChoseBestDim carry a DataMember, so they are kept on serialization.
    /// </summary>
    [DataContract]
    public class ClusterConfiguration
    {
        /// <summary>
        /// These defaults come from field initializers. A DataContractSerializer does not run field
        /// initializers when it creates an instance, so after deserialization any member missing
        /// from the data stays at its type default (null list, 0, false) rather than these values.
        /// </summary>
        private List<ClusterDimensionDefinition> _dimensions                 = new List<ClusterDimensionDefinition>();
        private ESensitivity                     _sensitivity                = ESensitivity._200;
        private double                           _power                      = 0.08;
        private double                           _density                    = 0.5;
        private bool                             _showClusters               = true;
        private bool                             _regroupNominal             = true;
        private bool                             _choseBestDim               = true;

        #region Public Properties
        [DataMember]
        public List<ClusterDimensionDefinition> Dimensions
        {
            get { return _dimensions; }
            set { _dimensions = value; }
        }

        [DataMember()]
        public ESensitivity Sensitivity
        {
            get { return _sensitivity; }
            set { _sensitivity = value; }
        }

        [DataMember()]
        public double Power
        {
            get { return _power; }
            set { _power = value; }
        }

        [DataMember()]
        public double Density
        {
            get { return _density; }
            set { _density = value; }
        }

        [DataMember()]
        public bool ShowClusters
        {
            get { return _showClusters; }
            set { _showClusters = value; }
        }
        
        [DataMember()]
        public bool RegroupNominal
        {
            get { return _regroupNominal; }
            set { _regroupNominal = value; }
        }

        [DataMember()]
        public bool ChoseBestDim
        {
            get { return _choseBestDim; }
            set { _choseBestDim = value; }
        }
        #endregion
    }
}
