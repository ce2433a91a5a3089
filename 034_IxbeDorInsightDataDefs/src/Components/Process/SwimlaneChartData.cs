/*
 * Response data for a swimlane chart: the base process chart data typed to SwimlaneChartValue,
 * plus the process paths, per-step data and a total instances count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public class SwimlaneChartData : BaseProcessChartData<SwimlaneChartValue>
	{
		#region Private members
		private List<ProcessPath> _processPaths = new List<ProcessPath>();
		private List<ProcessStepData> _stepsData = new List<ProcessStepData>();
		private int _instancesCount;
		private DateTime lastAvailableDate;
		#endregion

		#region Properties

		[DataMember]
		public List<ProcessPath> ProcessPaths
		{
			get { return _processPaths; }
			set { _processPaths = value; }
		}

		[DataMember]
		public List<ProcessStepData> StepsData
		{
			get { return _stepsData; }
			set { _stepsData = value; }
		}

		[DataMember]
		public int InstancesCount
		{
			get { return _instancesCount; }
			set { _instancesCount = value; }
		}

		#endregion

		/// <summary>
		/// The response's date (base member); kept here for callers typed to this class.
		/// </summary>
		public new DateTime LastAvailableDate
		{
			// Hides the base member with new but stores nothing itself. Both accessors forward to
			// base.LastAvailableDate, so either declaration sees the same value.
			get
			{
				return base.LastAvailableDate;
			}
			set
			{
				base.LastAvailableDate = value;
			}
		}
	}
}
