/*
 * Holds a date range as FromDate and ToDate, built from two DateTime values or copied from a
 * DateTimeInterval's From and To.
 */
using System;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class DateFilter
    {
        #region public properties

        private DateTime _fromDate;
        private DateTime _toDate;

        [DataMember]
        public DateTime FromDate
        {
            get { return _fromDate; }
            set { _fromDate = value; }
        }

        [DataMember]
        public DateTime ToDate
        {
            get { return _toDate; }
            set { _toDate = value; }
        }

        #endregion

        #region public members

        /// <summary>
        /// Leaves both dates at default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public DateFilter()
        {
        }

        /// <summary>
        /// Both dates are stored as given, and their order is not checked.
        /// </summary>
        public DateFilter(DateTime fromDate, DateTime toDate)
        {
            FromDate = fromDate;
            ToDate = toDate;
        }

        public DateFilter([NotNull] DateTimeInterval interval)
        {
            // A null interval throws here instead of producing a filter with default dates.
            if (interval == null) throw new ArgumentNullException("interval");

            FromDate = interval.From;
            ToDate = interval.To;
        }

        #endregion
    }
}
