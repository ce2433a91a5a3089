/*
 * Holds one day's calculated calendar data: business flag, start and end times, next start, and
 * counts of business days and minutes before and after.
 */
using System;
namespace IxbeDor.Insight.DataProcessing
{
	internal sealed class CalculatedCalendarRow
	{
		/// <summary>
		/// Stores every argument as given, with no validation or derivation.
		/// </summary>
		public CalculatedCalendarRow(DateTime day, bool isBusiness, DateTime startTime, DateTime endTime, DateTime nextStart, int businessDaysBefore, int businessDaysAfter, int businessMinutesBefore, int businessMinutesAfter)
		{
			this.Day = day;
			this.IsBusiness = isBusiness;
			this.StartTime = startTime;
			this.EndTime = endTime;
			this.NextStart = nextStart;
			this.BusinessDaysBefore = businessDaysBefore;
			this.BusinessDaysAfter = businessDaysAfter;
			this.BusinessMinutesBefore = businessMinutesBefore;
			this.BusinessMinutesAfter = businessMinutesAfter;
		}

		public DateTime Day { get; }
		public bool IsBusiness { get; }
		public DateTime StartTime { get; }
		public DateTime EndTime { get; }
		/// <summary>
		/// The only settable property, so it can be changed after the row is built.
		/// </summary>
		public DateTime NextStart { get; set; }
		public int BusinessDaysBefore { get; }
		public int BusinessDaysAfter { get; }
		public int BusinessMinutesBefore { get; }
		public int BusinessMinutesAfter { get; }
	}
}
