/*
 * Wraps an ascending array of time points and answers index questions about it. The constructor
 * caps the usable timeframe. GetMax turns that cap into a count of days or 30-day months. GetLag
 * and GetMaxLag map a shifted moment back to the first index at or after it.
 */
namespace LagsFinder
{
	using System;
	using System.Collections.Generic;
	
	internal class Area
	{
		private DateTime[] _times;
		private TimeSpan _maxTimeframe;
		/// <summary>
		/// Rejects unsorted input. The timeframe is the smaller of the data span and maxTimeframe,
		/// cut to whole days, so a 45.7-day span with a 60-day cap gives 45.
		/// </summary>
		public Area(DateTime[] timePoints, TimeSpan maxTimeframe)
		{
			if (!Sorted(timePoints))
			{
				throw new ArgumentException("The data must be sorted by time");
			}
			_times = timePoints;
			
			_maxTimeframe = TimeSpan.FromDays((int)Math.Min((timePoints[timePoints.Length - 1] - timePoints[0]).TotalDays, maxTimeframe.TotalDays));
		}

		private bool Sorted(DateTime[] timePoints)
		{
			for (int i = 1; i < timePoints.Length; i++)
			{
				if (timePoints[i] < timePoints[i - 1])
				{
					return false;
				}
			}

			return true;
		}

		public int GetMax(ELagPeriod lagPeriod)
		{
			switch (lagPeriod)
			{
				case ELagPeriod.Day:
					return _maxTimeframe.Days;
				case ELagPeriod.Month:
					// Months are counted as 30 days each, so 45 days gives 1.
					return _maxTimeframe.Days / 30;
				default:
					throw new ArgumentException("Invalid lag period:" + lagPeriod);
			}
		}

		/// <summary>
		/// Steps back distance days or calendar months from the point and returns the first index
		/// whose time is at or after that moment. approximate is only ever turned on here, so one
		/// flag can be carried through several calls.
		/// </summary>
		internal int GetLag(int pointIndex, ELagPeriod period, int distance, ref bool approximate)
		{
			DateTime moment = _times[pointIndex];
			switch (period)
			{
				case ELagPeriod.Day:
					moment = moment.AddDays(-distance);
					break;
				case ELagPeriod.Month:
					moment = moment.AddMonths( -distance);
					break;
			}

			List<DateTime> times = new List<DateTime>(_times);
			int result = times.FindIndex(point => point >= moment);			
			if (!approximate && moment != times[result])
			{
				approximate = true;
			}

			return result;
		}

		internal int GetMaxLag(int days, int months)
		{
			List<DateTime> times = new List<DateTime>(_times);
			// Uses whichever of the day and month shifts reaches later. Returns -1 if the moment
			// lies past the last time.
			var moment = _times[0].AddDays(days) > _times[0].AddMonths(months) ? _times[0].AddDays(days) : _times[0].AddMonths(months);
			return times.FindIndex(point => point >= moment);
		}
	}
}
