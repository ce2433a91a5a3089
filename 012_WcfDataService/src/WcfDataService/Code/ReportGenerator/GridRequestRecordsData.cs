/*
 * Reads a grid-export request from a record table. The ExportContent and ExportFormat fields are
 * parsed into enum values in the constructor, and the whole table is also stored as the dimension
 * fields. Enum.Parse is case-sensitive and throws for a name the enum doesn't define, so a bad
 * record fails at construction.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Reports;
using static IxbeDor.Insight.DataDefs.Reports.PredefinedRecordFields;


namespace WcfDataService.Code.ReportGenerator
{
    internal class GridRequestRecordsData : RequestRecordsData
    {
        internal GridRequestRecordsData(Dictionary<string, List<string>> table) : base(table)
        {
            this.ExportContent = GetExportContent();
            this.ExportFormat = GetExportFormat();
            // The base's dimension fields get the whole table, export fields included.
            base.DimensionFileds = _table;
        }

        internal GridExportContent ExportContent { get; private set; }

        internal EExportFormat ExportFormat { get; private set; }

        private GridExportContent GetExportContent()
        {
            string tableValue = GetTableValue(GridExtractorRequestFields.ExportContent.ToString());
            return (GridExportContent)System.Enum.Parse(typeof(GridExportContent), tableValue);
        }

        private EExportFormat GetExportFormat()
        {
            string tableValue = GetTableValue(GridExtractorRequestFields.ExportFormat.ToString());
            return (EExportFormat)System.Enum.Parse(typeof(EExportFormat), tableValue);
        }
    }
}
