/*
 * Represents a named calendar: a base schedule, a set of temporary schedules, and per-date
 * exceptions that map a date to an optional time range. A static comparer decides equality on
 * identity and content, and the constructor either starts empty or copies another calendar's
 * contents under a new id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	[JsonIncludeType]
	public sealed class CustomCalendar
	{
		static CustomCalendar()
		{
			// Equality leaves out LastModificationDate, and it compares TempSchedules and
			// Exceptions without regard to their order.
			EqualityComparer = new ComparerBuilder<CustomCalendar>()
				.AddEquality(item => item.ObjectId)
				.AddEquality(item => item.Schedule, DataProcessing.Schedule.EqualityComparer)
				.AddEqualityUnordered(item => item.TempSchedules, TempSchedule.EqualityComparer)
				.AddEqualityUnordered(item => item.Exceptions)
				.ToEqualityComparer();
		}



		public CustomCalendar(ObjectId objectId, CustomCalendar other = null)
		{
			ObjectId = objectId;
			// When copying, the result gets new collection instances and cloned temporary
			// schedules, so adding or removing entries here does not change the source calendar's
			// collections.
			if (other != null)
			{
				Schedule = new Schedule(other.Schedule);
				TempSchedules = other.TempSchedules.Select(item => item.Clone()).ToItemCollection();
				Exceptions = new ItemSortedDictionary<DateTime, TimeRange?>(other.Exceptions);
			}
			else
			{
				Schedule = new Schedule();
				TempSchedules = new ItemCollection<TempSchedule>();
				Exceptions = new ItemSortedDictionary<DateTime, TimeRange?>();
			}
		}



		public static EqualityComparer<CustomCalendar> EqualityComparer { get; private set; }

		public string Name => ObjectId.Name;

		[DataMember]
		[JsonProperty]
		public ObjectId ObjectId { get; private set; }
		
		[DataMember]
		[JsonProperty]
		public Schedule Schedule { get; private set; }
		
		[DataMember]
		[JsonProperty]
		public ItemCollection<TempSchedule> TempSchedules { get; private set; }
		
		[DataMember]
		[JsonProperty]
		public ItemSortedDictionary<DateTime, TimeRange?> Exceptions { get; private set; }
		
		[DataMember]
		public DateTime LastModificationDate { get; set; }



		/// <summary>
		/// Returns null for null input. The copy keeps the source's ObjectId, and
		/// LastModificationDate stays at its default.
		/// </summary>
		public static CustomCalendar CreateCopy(CustomCalendar calendar)
		{
			return calendar == null ? null : new CustomCalendar(calendar.ObjectId, calendar);
		}
	}
}
