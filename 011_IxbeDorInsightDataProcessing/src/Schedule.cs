/*
 * Holds a weekly schedule mapping each day of the week to an optional time range, where null means
 * no range for that day. Construction always seeds all seven days, Monday first, so reading,
 * enumeration and equality see a fixed set of keys. Add only overwrites days already present and
 * never adds new keys. The private Ranges dictionary is the single store and is the member that
 * the JSON and data contract attributes serialize. The day properties, the indexer and enumeration
 * all go through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class Schedule : IEnumerable<KeyValuePair<DayOfWeek, TimeRange?>>
	{
		static Schedule()
		{
			// Two schedules are equal when their Ranges compare equal as collections of day and
			// range pairs.
			EqualityComparer = Comparers.Create<Schedule, ICollection<KeyValuePair<DayOfWeek, TimeRange?>>>(
				value => value.Ranges, Comparers.Collection<KeyValuePair<DayOfWeek, TimeRange?>>());
		}

		public Schedule()
		{
			// Seeding every day with null fixes the key set before any Add call, and it gives
			// enumeration its Monday-to-Sunday order.
			Ranges = new ItemOrderedDictionary<DayOfWeek, TimeRange?>(7)
			{
				{ DayOfWeek.Monday, null },
				{ DayOfWeek.Tuesday, null },
				{ DayOfWeek.Wednesday, null },
				{ DayOfWeek.Thursday, null },
				{ DayOfWeek.Friday, null },
				{ DayOfWeek.Saturday, null },
				{ DayOfWeek.Sunday, null },
			};
		}

		public Schedule(IEnumerable<KeyValuePair<DayOfWeek, TimeRange?>>? schedule)
			: this()
		{
			// A null source leaves all seven days null instead of throwing, unlike Add, which
			// rejects null.
			if (schedule != null)
				Add(schedule);
		}

		public static EqualityComparer<Schedule> EqualityComparer { get; private set; }

		[JsonProperty]
		[DataMember]
		private ItemOrderedDictionary<DayOfWeek, TimeRange?> Ranges { get; set; }

		public TimeRange? this[DayOfWeek day]
		{
			[DebuggerStepThrough]
			get { return Ranges[day]; }
			set { Ranges[day] = value; }
		}

		public TimeRange? Monday
		{
			[DebuggerStepThrough]
			get { return this[DayOfWeek.Monday]; }
			set { this[DayOfWeek.Monday] = value; }
		}

		public TimeRange? Tuesday
		{
			[DebuggerStepThrough]
			get { return this[DayOfWeek.Tuesday]; }
			set { this[DayOfWeek.Tuesday] = value; }
		}

		public TimeRange? Wednesday
		{
			[DebuggerStepThrough]
			get { return this[DayOfWeek.Wednesday]; }
			set { this[DayOfWeek.Wednesday] = value; }
		}

		public TimeRange? Thursday
		{
			[DebuggerStepThrough]
			get { return this[DayOfWeek.Thursday]; }
			set { this[DayOfWeek.Thursday] = value; }
		}

		public TimeRange? Friday
		{
			[DebuggerStepThrough]
			get { return this[DayOfWeek.Friday]; }
			set { this[DayOfWeek.Friday] = value; }
		}

		public TimeRange? Saturday
		{
			[DebuggerStepThrough]
			get { return this[DayOfWeek.Saturday]; }
			set { this[DayOfWeek.Saturday] = value; }
		}

		public TimeRange? Sunday
		{
			[DebuggerStepThrough]
			get { return this[DayOfWeek.Sunday]; }
			set { this[DayOfWeek.Sunday] = value; }
		}

		public void Add(DayOfWeek key, TimeRange? value)
		{
			// Keys absent from Ranges are rejected; since construction seeds every named day, this
			// only catches values outside those seven.
			if (!Ranges.ContainsKey(key))
				throw new InvalidOperationException(string.Format("Invalid value: Key = \"{0}\", Value = \"{1}\".", key, value));

			Ranges[key] = value;
		}

		public void Add(IEnumerable<KeyValuePair<DayOfWeek, TimeRange?>> schedule)
		{
			if (schedule == null)
				throw new ArgumentNullException(nameof(schedule));

			// Pairs are applied in order, so when a day appears twice the later range replaces the
			// earlier one.
			foreach (var item in schedule)
				Add(item.Key, item.Value);
		}

		IEnumerator<KeyValuePair<DayOfWeek, TimeRange?>> IEnumerable<KeyValuePair<DayOfWeek, TimeRange?>>.GetEnumerator()
		{
			// Enumeration yields every seeded day, including days whose range is null.
			return Ranges.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Ranges.GetEnumerator();
		}
	}
}
