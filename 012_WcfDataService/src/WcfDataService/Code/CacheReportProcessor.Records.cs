namespace WcfDataService.Code
{
    using System;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.Components;
    using IxbeDor.Insight.DataDefs.Components.Appearances;
    using IxbeDor.Insight.DataDefs.Project;
    using WcfDataService.Code.PdfHelpers;

    /// <summary>
    /// The record data a cached report's record images read (the rest of CacheReportProcessor is in
    /// CacheReportProcessor.cs; 035's copy holds the same method).
    /// </summary>
    internal partial class CacheReportProcessor
    {
        private void LoadRecordData(IxbeDor.Insight.DataDefs.DocumentModels.DimensionItem field, Guid recordId, ProjectStorageHolder project)
        {
            // A throwaway record component around one series for the field reuses the record
            // request path; one row from the start of all records on the latest level is enough.
            var recordComponent = new Component { DataDefinition = { Series = { ComponentsHelper.GetRecordSeries(field, recordId) } },
                ComponentAppearance = new RecordGridAppearance()
            };
            recordComponent.DataDefinition.DisplayAllRecordsOnLatestLevel = true;
            var requestConfiguration = RequestConfigurationHelper.GetRecordRequestConfiguration(recordComponent);
            requestConfiguration.PageSize = 1;
            requestConfiguration.StartResultIndex = 0;
            CommonDataProvider.GetData(_sessionDocuments, project, requestConfiguration, recordComponent, _userProperties);
        }
    }
}
