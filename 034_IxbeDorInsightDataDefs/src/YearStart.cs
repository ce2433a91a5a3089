/*
 * A data contract naming the month in which a calendar's year starts.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
	[DataContract]
	public sealed class YearStart
	{
		[DataMember] 
		public Guid CalendarId { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public int Month { get; set; }

		public override string ToString()
		{
			// Uses invariant month names. GetMonthName accepts 1 to 13, so any other Month throws.
			return String.Format("{0} - starts from <{1}>", this.Name, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(this.Month));
		}
	}
}
