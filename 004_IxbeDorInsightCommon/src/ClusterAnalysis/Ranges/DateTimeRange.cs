/*
 * A numeric range whose bounds are OLE Automation date numbers; MinDate and MaxDate convert Min
 * and Max with DateTime.FromOADate. Power and intersection come unchanged from NumericRange.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.ClusterAnalysis.Ranges
{
    [DataContract]
    public class DateTimeRange : NumericRange
    {
        public DateTimeRange(string aDimensionDescription, Guid seriesId, bool isAdditional, double aMin, double aMax):base(aDimensionDescription, seriesId, isAdditional, aMin, aMax)
    {
    }

        public DateTime MinDate
        {
            get
            {
                return DateTime.FromOADate(Min);
            }
        }

        public DateTime MaxDate
        {
            get
            {
                return DateTime.FromOADate(Max);
            }
        }

        /// <summary>
        /// Shows the converted dates in the current culture's format rather than the raw numbers.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}; {1}]", this.MinDate, this.MaxDate);
        }
    }
}
