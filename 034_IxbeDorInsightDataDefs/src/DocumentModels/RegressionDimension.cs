/*
 * Holds either a dimension id or a time interval for a regression. The two setters clear each
 * other, so at most one of the two is non-null at any time.
 */
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DataContract]
    public class RegressionDimension
    {
        private string _dimensionId;

        /// <summary>
        /// Starts as Default rather than null, so a fresh instance counts as having a time interval.
        /// </summary>
        private ETimeInterval? _timeInterval = Common.TypeUtils.ETimeInterval.Default;

        [DataMember]
        public ETimeInterval? TimeInterval
        {
            get { return _timeInterval; }
            set 
            {
                _timeInterval = value;
                // Clearing DimensionId passes null, which fails that setter's own check, so the
                // chain stops after one hop. For example, setting TimeInterval to Default sets
                // DimensionId to null, and TimeInterval stays at Default.
                if (TimeInterval != null)
                    DimensionId = null;
            }            
        }
        [DataMember]
        public string DimensionId
        {
            get { return _dimensionId; }
            set 
            {
                _dimensionId = value;
                if (DimensionId != null)
                    TimeInterval = null;
            }
            
        }
    }
}
