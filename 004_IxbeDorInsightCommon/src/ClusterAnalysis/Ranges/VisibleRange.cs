/*
 * Abstract base for a cluster's bound in one dimension, carrying its description, series id and an
 * additional flag. Subclasses supply GetRelativePower and IsIntersectedBy. Each shown override
 * casts its argument to its own type, so the argument must be the same subclass. The KnownType
 * list lets a DataContractSerializer read and write the three shown subclasses through members
 * typed as VisibleRange.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.ClusterAnalysis.Ranges
{
    [DataContract]
    [KnownType(typeof(NominalRange))]
    [KnownType(typeof(NumericRange))]
    [KnownType(typeof(DateTimeRange))]
    public abstract class VisibleRange
    {
        #region Class Fields

        private string _dimensionDescription;
        private Guid   _seriesId;
        private bool   _isAdditional;

        #endregion Class Fields

        #region Class Properties

        [DataMember]
        public string DimensionDescription
        {
            get { return _dimensionDescription; }
            set { _dimensionDescription = value; }
        }
        
        [DataMember]
        public Guid SeriesId
        {
            get { return _seriesId; }
            set { _seriesId = value; }
        }

        /// <summary>
        /// Cluster.FindRange ignores ranges with this flag set.
        /// </summary>
        [DataMember]
        public bool IsAdditional
        {
            get { return _isAdditional; }
            set { _isAdditional = value; }
        }

        #endregion Class Properties

        #region Class Methods

        public abstract double GetRelativePower(VisibleRange aEntireRange);
        public abstract bool IsIntersectedBy(VisibleRange aRange);

        protected VisibleRange(string aDimensionDescription, Guid seriesId, bool isAdditional)
        {
            _dimensionDescription  = aDimensionDescription;
            _seriesId              = seriesId;
            _isAdditional          = isAdditional;
        }

        #endregion Class Methods

        public override string ToString()
        {
            return _dimensionDescription;
        }
    }
}
