/*
 * Builds one KPISettingsTable for each metric pool, named by the metric template's DBName and
 * identified by the metric Id. For each template dimension it adds a scope column and records that
 * column's name, column and type under the dimension's display name. It then appends, in fixed
 * order, the is-valid, batch ID, clustered interval-start and interval-end columns. A metric that
 * throws anywhere in this process is logged and left out, and the loop continues with the next
 * metric.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;

using System;
using System.Collections.Generic;
using log4net;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    public class KPISettingsTableBuilder
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(KPISettingsTableBuilder));

        /// <summary>
        /// Tables come back in input order, minus failed metrics; an empty input gives an empty
        /// list.
        /// </summary>
        public static List<KPISettingsTable> CreateSettingsTables(IEnumerable<MetricPool> cache)
        {
            var settingsTables = new List<KPISettingsTable>();
            foreach (var metric in cache)
            {
                try
                {
                    string tableName = (metric.Template).DBName;
                    var settingsTable = new KPISettingsTable(tableName, metric.Name, metric.Id.ToString());
                    foreach (MetricDimensionItem dimensionItem in metric.Template.Dimensions)
                    {
                        ETypeKind? type = dimensionItem.Type;
                        string columnName = dimensionItem.DBName;
                        // The dimension DBName serves as both column name and field name.
                        string columnStringTypePath = dimensionItem.DBName;
                        int length = dimensionItem.Length;
                        string columnId = dimensionItem.Id;
                        var scopeColumnNames = new List<string>();

                        var columns = new List<EntityColumn>();
                        // A repeated display name makes Add throw, which drops the whole metric
                        // through the catch below.
                        settingsTable.ScopeColumnNamesByScopeName.Add(dimensionItem.DisplayName, scopeColumnNames);
                        scopeColumnNames.Add(columnName);
                        var column = settingsTable.AddScopeColumn(type, columnId, columnName, columnStringTypePath, length);

                        columns.Add(column);

                        settingsTable.ScopeColumnByScopeName.Add(dimensionItem.DisplayName, columns);
                        // A null Type makes type.Value throw after the column was already added,
                        // so the table is discarded.
                        settingsTable.ColumnTypeByScopeName.Add(dimensionItem.DisplayName, type.Value);
                    }

                    // The service columns come after all scope columns, in this order.
                    settingsTable.AddIsValidValueColumn();
                    settingsTable.AddBatchIDColumn();
                    settingsTable.AddIntervalStartTimeColumn(true);
                    settingsTable.AddIntervalEndTimeColumn();

                    settingsTables.Add(settingsTable);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
            return settingsTables;
        }
    }
}
