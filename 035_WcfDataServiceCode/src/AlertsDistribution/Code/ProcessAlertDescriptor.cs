/*
 * Builds a grid component over every item of a process alert document's process and turns the grid
 * rows for a time window into alert check messages. The constructor loads the process, configures
 * the component once and reads the page size from configuration. GetObjects then sets the
 * component's interval from GetFromDateTime to now on each call, so the component is state shared
 * across calls. Each row becomes one ProcessFilteredByAlertCheck keyed by the instance id from the
 * row's first scope cell, and GetAlertMessageKey returns the same kind of id from a stored
 * message.
 */
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Code
{
	internal class ProcessAlertDescriptor : BaseObjectAlertDescriptor
	{
		private readonly Process _process;
		private readonly ProcessComponent _component;
		private readonly int _maxMessagesCount;

		public ProcessAlertDescriptor(ProcessAlertDocument aDocument, DateTime aLastModificationTime, Guid projectId, AutoSession session)
			: base(aDocument, aLastModificationTime, projectId, session)
		{
			_process = Project.Work.LoadDocument<Process>(aDocument.ProcessId);
			_component = new ProcessComponent
						 {
							 Appearances = new BaseComponentAppearance[] { new ProcessGridAppearance() },
							 Process = new DocumentReference<Process>(aDocument.ProcessId),
							 FilterOptions = ProcessAlertDocument.FilterOptions ?? new ProcessFilterOptions()
						 };

			// A missing or non-numeric MaxMessagesCount falls back to 100; zero or negative values
			// parse and are kept, and GetObjects then sends no start index.
			if (!int.TryParse(ConfigurationManager.AppSettings["MaxMessagesCount"], out _maxMessagesCount))
			{
				_maxMessagesCount = 100;
			}
			// One series is added per process item, in item order; GetObjects relies on this order
			// when it pairs Series[j] with Cells[j].
			_component.DataDefinition.Series.AddRange(_process.Items.Select(item => new ProcessAttributeSeries { AttributePath = item.Id }));
			_component.DataDefinition.TimeSettings.ChartDateType = IxbeDor.Insight.DataDefs.Components.EChartDateType.Custom;
		}

		#region Properties

		public ProcessAlertDocument ProcessAlertDocument
		{
			get { return (ProcessAlertDocument)Document; }
		}

		#endregion

		#region Implementation of BaseObjectAlertDescriptor

		public override List<object> GetObjects()
		{
			var res = new List<object>();

			DateTime now = DateTime.Now;
			DateTime fromDateTime = GetFromDateTime(now);

			// A start time later than now gives an empty list without querying.
			if (now < fromDateTime)
			{
				return res;
			}

			_component.DataDefinition.TimeSettings.Interval = new IxbeDor.Insight.Common.TypeUtils.DateTimeInterval(fromDateTime, now);

			var request = new ProcessConfiguration
						  {
							  PageSize = _maxMessagesCount,
							  StartResultIndex = _maxMessagesCount <= 0 ? null : (int?)0,
							  SeriesIds = _component.DataDefinition.Series.Select(series => series.SeriesId).ToList(),
							  StepGrid = false
						  };

			var componentData = CommonDataProvider.GetProcessGridData(Session, Project, _component, request, Document.UserProperties);
			foreach (RowData rowData in componentData.DataRows)
			{
				// Rows without scope cells get Guid.Empty as their instance id.
				var instanceId = rowData.ScopeCells.Count > 0 ? new Guid(rowData.ScopeCells[0].Id) : Guid.Empty;
				var message = new ProcessFilteredByAlertCheck(instanceId);
				for (int j = 0; j < _component.DataDefinition.Series.Count; j++)
				{
					var key = ((ProcessAttributeSeries)_component.DataDefinition.Series[j]).AttributePath;
					DimensionItem atrtibute;
					// An unknown attribute leaves atrtibute null, so the name falls back to the
					// key and the filter id to Guid.Empty.
					_process.Items.TryGetItem(key, out atrtibute);
					CellData cell = rowData.Cells[j];

					message.VariablesWithNames.Add(new AlertMessageField()
					{
						Key = key,
						ID = cell.Id,
						Name = atrtibute != null ? atrtibute.DisplayName : key,
						Value = cell.Value,
						FilterId = atrtibute != null ? RepositoryDocumentHelper.Id(atrtibute.Filter) : Guid.Empty
					});
				}
				res.Add(message);
			}
			return res;
		}

		public override object GetAlertMessageKey(BaseAlertMessage alertMessage)
		{
			return ((ProcessAlertMessage)alertMessage).ProcessInstanceId;
		}

		#endregion
	}
}
