/*
 * Turns a process alert into a list of process instances for the alert run. The constructor loads
 * the process document and builds a process grid component with the alert's filter options and one
 * attribute series per process item. GetObjects queries that grid from the base class's start time
 * up to now. It turns each row into a ProcessFilteredByAlertCheck whose fields pair each series
 * with its cell. GetAlertMessageKey keys messages by process instance id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Code
{
    internal class ProcessAlertDescriptor : BaseObjectAlertDescriptor
    {
        #region Fields

        /// <summary>
        /// Loaded once in the constructor; GetObjects uses its Items to find display names and
        /// filters for each attribute path.
        /// </summary>
        private readonly Process _process;
        private readonly ProcessComponent _component;
        /// <summary>
        /// Page size for the grid query: 100 when the setting is missing or not an integer.
        /// </summary>
        private readonly int _maxMessagesCount;
 
        #endregion //Fields

        #region Constructors

        public ProcessAlertDescriptor(ProcessAlertDocument aDocument, DateTime aLastModificationTime, Guid projectId, AutoSession session)
            : base(aDocument, aLastModificationTime, projectId, session)
        {
            _process = Project.Work.LoadDocument<Process>(aDocument.ProcessId);
            _component = new ProcessComponent
                             {
                                 Appearances = new BaseComponentAppearance[]
                                                   {
                                                       new ProcessGridAppearance()
                                                   },
                                 Process = new DocumentReference<Process>(aDocument.ProcessId),
                                 FilterOptions = ProcessAlertDocument.FilterOptions ?? new ProcessFilterOptions(),
                             };
            if (!int.TryParse(SettingsManager.GetSetting("Insight.Alerts.MaxMessagesCount"), out _maxMessagesCount))
                _maxMessagesCount = 100;
            // Series order follows _process.Items; GetObjects relies on cell i matching series i.
            _component.DataDefinition.Series.AddRange(_process.Items.Select(item => ComponentsHelper.GetProcessAttributeSeries(item)));
            _component.DataDefinition.TimeSettings.ChartDateType = EChartDateType.LastDuration;
        }

        #endregion //Constructors

        #region Properties

        public ProcessAlertDocument ProcessAlertDocument { get { return (ProcessAlertDocument)Document; } }

        #endregion //Properties

        #region Methods

        public override List<object> GetObjects()
        {
            var process_instances = new List<object>();
            // from_time holds the current time and to_time holds the window start from
            // GetFromDateTime, so the queried interval runs from to_time to from_time.
            var from_time = DateTime.Now;
            var to_time = GetFromDateTime(from_time);
            // A start later than now leaves no window, so nothing is queried.
            if (from_time < to_time)
                return process_instances;
            _component.DataDefinition.TimeSettings.Interval = new DateTimeInterval(to_time, from_time);
            var request_config = new ProcessConfiguration
            {
                RequestSource = EDataRequestSource.Schedule,
                RequestTitle = Document.Name,
                PageSize = _maxMessagesCount,
                StartResultIndex = _maxMessagesCount > 0 ? 0 : (int?)null,
                SeriesIds = _component.DataDefinition.Series.Select(series => series.SeriesId).ToList(),
                StepGrid = false
            };
            var data = CommonDataProvider.GetProcessGridData(Session, Project, _component, request_config, Document.UserProperties);
            foreach (RowData row_data in data.DataRows)
            {
                // The instance id is the first scope cell's Id parsed as a Guid; a row with no
                // scope cells gets Guid.Empty.
                var process_instance= new ProcessFilteredByAlertCheck((row_data.ScopeCells.Count > 0) ? new Guid(row_data.ScopeCells[0].Id) : Guid.Empty);
                for (int i = 0; i < _component.DataDefinition.Series.Count; i++)
                {
                    string attribute_path = ((ProcessAttributeSeries)_component.DataDefinition.Series[i]).AttributePath;
                    DimensionItem dimension_item;
                    // A path not found in the process leaves dimension_item null; the field then
                    // uses the path as its name and Guid.Empty as its filter.
                    _process.Items.TryGetItem(attribute_path, out dimension_item);
                    CellData cell_data = row_data.Cells[i];
                    process_instance.VariablesWithNames.Add(new AlertMessageField
                    {
                        Key = attribute_path,
                        ID = cell_data.Id,
                        Name = dimension_item != null ? dimension_item.DisplayName : attribute_path,
                        Value = cell_data.RawValue ?? cell_data.RawResult,
                        Representation = cell_data.Value,
                        FilterId = dimension_item != null? dimension_item.Filter.Id() : Guid.Empty
                    });
                }
                process_instances.Add(process_instance);
            }
            return process_instances;
        }

        public override object GetAlertMessageKey(IxbeDor.Insight.DataDefs.AlertMessages.BaseAlertMessage alertMessage)
        {
            // Messages are keyed by process instance id.
            return ((IxbeDor.Insight.DataDefs.AlertMessages.ProcessAlertMessage)alertMessage).ProcessInstanceId;
        }

        #endregion //Methods
    }
}
