/*
 * Defines the scheduled task items for reports and alerts, plus a wrapper that pairs a task item
 * with a host and port. Both items extend TaskItem and override GetDataRow, which flattens their
 * state, together with a passed-in load status and automatic flag, into an object array whose
 * column order callers must match. The report item adds a filter value, a run instance id and a
 * for-each-value flag, and can copy itself through Clone.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Adapter
{
	[DataContract]
	[JsonIncludeType]
	public class ReportTaskItem : TaskItem
	{
		public ReportTaskItem()
		{ }

		public ReportTaskItem(JobSettings settings)
			: base(settings)
		{ }

		public ReportTaskItem(JobSettings settings, string name, DateTime executedTime, Guid projectId) 
			: base(settings, name, executedTime, projectId)
		{ }

		[DataMember]
		public DimensionFilterValue DimensionFilterValue { get; set; }

		/// <summary>
		/// Identifies one report run (the same for the runs made for each filter value).
		/// </summary>
		[DataMember]
		public string InstanceId { get; set; }

		/// <summary>
		/// The report is made once for each value of its filter.
		/// </summary>
		[DataMember]
		public bool ReportForEachValue { get; set; }

		/// <summary>
		/// Returns nine values in a fixed order: the status is stored as its name, and the last
		/// three are the frequency, the run instance id and the for-each-value flag, so any reader
		/// indexing this row depends on that order.
		/// </summary>
		public override object[] GetDataRow(EDataLoadStatus status, bool isAutomatic)
		{
			return new object[]
			{
				SessionId,
				PlanId,
				PlanName,
				ExecutedTime,
				status.ToString(),
				isAutomatic,
                    Frequency,
                    InstanceId,
                    ReportForEachValue
			};
		}

		/// <summary>
		/// Builds the copy through the parameterless constructor and then assigns properties one by
		/// one, so a property carries over only if it is listed here.
		/// </summary>
		public ReportTaskItem Clone()
		{
			return new ReportTaskItem()
			{
				Settings = Settings,
				PlanName = PlanName,
				ExecutedTime = ExecutedTime,
				ProjectId = ProjectId,
				SessionId = SessionId,
				PlanId = PlanId,
				Frequency = Frequency,
				DoNotExecuteInParallel = DoNotExecuteInParallel,
				DoNotExecuteInParallelWith = DoNotExecuteInParallelWith,
				IsExecutionPlan = IsExecutionPlan,
				ReportForEachValue = ReportForEachValue,
				DimensionFilterValue = DimensionFilterValue,
			};
		}
	}

	[DataContract]
	[JsonIncludeType]
	public class AlertTaskItem : TaskItem
	{
		public AlertTaskItem()
		{ }

		public AlertTaskItem(JobSettings settings)
			: base(settings)
		{ }

		public AlertTaskItem(JobSettings settings, string name, DateTime executedTime, Guid projectId) 
			: base(settings, name, executedTime, projectId)
		{ }

		/// <summary>
		/// Holds the same first seven columns as the report row, without the three report-only
		/// columns.
		/// </summary>
		public override object[] GetDataRow(EDataLoadStatus status, bool isAutomatic)
		{
			return new object[]
			{
				SessionId,
				PlanId,
				PlanName,
				ExecutedTime,
				status.ToString(),
				isAutomatic,
                    Frequency,
			};
		}
	}

	public class RemoteTaskItem : TransportCommand
	{
		private string _host;
		private int _port;
		private TaskItem _item;

		public RemoteTaskItem()
		{ }

		public RemoteTaskItem(TaskItem item)
		{
			_item = item;
		}

		[DataMember]
		public string Host
		{
			get { return _host; }
			set { _host = value; }
		}

		[DataMember]
		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}

		public TaskItem Item
		{
			get { return _item; }
			set { _item = value; }
		}
	}
}
