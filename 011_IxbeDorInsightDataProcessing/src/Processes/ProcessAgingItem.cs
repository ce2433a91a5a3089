using System;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	/// <summary>
	/// One aging chart value: how many instances were open at the end of the bucket starting at
	/// DateTime with an age in the given segment of the thresholds.
	/// </summary>
	public sealed class ProcessAgingItem
	{
		public ProcessAgingItem(DateTime dateTime, int? segment, int value)
		{
			DateTime = dateTime;
			Segment = segment;
			Value = value;
		}

		/// <summary>
		/// The start of the time drill-down's bucket.
		/// </summary>
		public DateTime DateTime { get; }

		/// <summary>
		/// The index of the age segment (0 .. Thresholds.Count).
		/// </summary>
		public int? Segment { get; }

		/// <summary>
		/// The number of instances.
		/// </summary>
		public int Value { get; }

		public override string ToString()
		{
			return $"{DateTime:s} [{Segment}]: {Value}";
		}
	}
}
