/*
 * Area holds the sorted time axis of a series and turns lag lengths, given in days or months, into
 * row indexes on that axis. The constructor caps the searchable timeframe at the data's own span.
 * GetMax gives the upper bound for a random lag value. GetLag resolves a lag from a given row back
 * to the first row at or after the target moment. GetMaxLag finds the first row far enough from
 * the start for the largest lags to fit.
 */
using IxbeDor.Insight.Common.DataService;
using RegressionCalculator;
using System;
using System.Collections.Generic;

namespace LagsFinder
{
    class Area
    {
        private DateTime[] _times;
        private TimeSpan _maxTimeframe;

        public Area (DateTime[] timePoints, TimeSpan maxTimeframe)
        {
            if (!Sorted (timePoints))
            {
                throw new ArgumentException ("The data must be sorted by time");
            }

            _times = timePoints;
            // Whole days of the smaller of the data span and the requested limit; e.g. a 400.7-day
            // span with a 365-day limit gives 365 days.
            _maxTimeframe = TimeSpan.FromDays ((int)Math.Min ((timePoints [timePoints.Length - 1] - timePoints [0]).TotalDays,
                maxTimeframe.TotalDays));
        }

        private bool Sorted (DateTime[] timePoints)
        {
            for (int i = 1; i < timePoints.Length; i++)
            {
                if (timePoints [i] < timePoints [i - 1])
                {
                    return false;
                }
            }

            return true;
        }

        public int GetMax (ELagPeriod lagPeriod)
        {
            switch (lagPeriod)
            {
                case ELagPeriod.Day: return _maxTimeframe.Days;
                // Months are approximated as 30 days, so 365 days give 12.
                case ELagPeriod.Month: return _maxTimeframe.Days / 30;
                default: throw new ArgumentException ("Invalid lag period:" + lagPeriod.ToString ());
            }
        }

        internal int GetLag (int pointIndex, ELagPeriod period, int distance, ref bool approximate)
        {
            var moment = _times [pointIndex];

            switch (period)
            {
                case ELagPeriod.Day:
                    moment = moment.AddDays (-distance);
                    break;
                case ELagPeriod.Month:
                    moment = moment.AddMonths (-distance);
                    break;
            }

            List<DateTime> times = new List<DateTime> (_times);
            int index = times.FindIndex (point => point >= moment);

            if (!approximate && moment != times [index])
            {
                approximate = true;
            }

            return index;
        }

        internal int GetMaxLag (int days, int months)
        {
            List<DateTime> times = new List<DateTime> (_times);
            DateTime moment = days > months * 30 ? _times [0].AddDays (days) : _times [0].AddMonths (months);

            return times.FindIndex (point => point >= moment);
        }
    }
}
