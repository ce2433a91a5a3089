using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine;

namespace WcfDataService.Code.ImportExport
{
    /// <summary>
    /// Converts xml to dataset and back. Remove all subscription of not supported reports
    /// </summary>
    public class DataImportExportConverter : AllTableRowsConverter
    {
        /// <summary>
        /// Reports whose subscriptions are kept during import and export.
        /// </summary>
        private readonly IEnumerable<Guid> _documentIds;

        public DataImportExportConverter(IEnumerable<Guid> documentIds)
            : base(null)
        {
            _documentIds = documentIds;
        }

        public DataImportExportConverter(IEnumerable<string> tableNames, IEnumerable<Guid> documentIds)
            : base(tableNames)
        {
            _documentIds = documentIds;
        }

        /// <summary>
        /// The subscriptions table is merged instead of overwritten, so existing subscriptions
        /// survive an import.
        /// </summary>
        public override bool OverwriteTable(EntityTable table)
        {
            // Cause: the required metric report subscription that is used by Live Report will be deleted
            return table.TableName != "ReporUserSubscriptions";
        }

        public override bool ImportRow(EntityTable table, object[] values)
        {
            if (table.TableName == "ReporUserSubscriptions")
            {
                return CheckReportSubscription(table, values.GetValue);
            }
            return base.ImportRow(table, values);
        }

        /// <summary>
        /// A row is kept when the table has no ReportId column, when the id is not a valid Guid, or
        /// when the report is in the chosen set.
        /// </summary>
        private bool CheckReportSubscription(EntityTable table, Func<int, object> getReportId)
        {
            EntityColumn columnReportId = table.EntityColumns.FirstOrDefault(column => column.ColumnName.Equals("ReportId", StringComparison.InvariantCultureIgnoreCase));

            Guid reportId;
            return columnReportId == null || !Guid.TryParse(getReportId(columnReportId.ColumnIndex).ToString(), out reportId) ||
                   _documentIds.Contains(reportId);
        }

        public override bool ExportRow(EntityTable table, ReaderWrapper reader)
        {
            // Cause: the required metric report subscription that is used by Live Report will be deleted
            return table.TableName != "ReporUserSubscriptions" || CheckReportSubscription(table, i => reader.GetValue(i));
        }
    }
}
