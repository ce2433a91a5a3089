/*
 * Extends request record parsing with the grid export's content and format columns.
 */
namespace WcfDataService.Code.ReportGenerator
{
    using System.Collections.Generic;
    using IxbeDor.Insight.DataDefs.Reports;

    internal class GridRequestRecordsData : RequestRecordsData
    {
        internal GridRequestRecordsData(Dictionary<string, List<string>> table)
            : base(table)
        {
            // These run after the base constructor has already removed the standard request
            // columns. Reading ExportContent and ExportFormat removes those columns too, so
            // GetReportFilters does not treat them as dimensions.
            ExportContent = GetExportContent();
            ExportFormat = GetExportFormat();

            DimensionFileds = _table;
        }

        internal GridExportContent ExportContent
        {
            get;
            private set;
        }

        internal EExportFormat ExportFormat
        {
            get;
            private set;
        }

        private GridExportContent GetExportContent()
        {
            string value = GetTableValue(PredefinedRecordFields.GridExtractorRequestFields.ExportContent.ToString());
            // Enum.Parse throws when the column was empty (a null value) or holds a name the enum
            // lacks. A missing column fails earlier, inside GetTableValue.
            var exportContent = (GridExportContent)System.Enum.Parse(typeof(GridExportContent), value);
            return exportContent;
        }

        private EExportFormat GetExportFormat()
        {
            string value = GetTableValue(PredefinedRecordFields.GridExtractorRequestFields.ExportFormat.ToString());
            var exportFormat = (EExportFormat)System.Enum.Parse(typeof(EExportFormat), value);
            return exportFormat;
        }
    }
}
