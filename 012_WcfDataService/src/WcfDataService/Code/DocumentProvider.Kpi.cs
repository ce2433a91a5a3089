/*
 * Reads and edits the rows of a standard metric's table in the project's data database, and lists
 * document usages and the project's constants. Each KPI method first loads the metric document
 * through the token's repository. It then maps the caller's column keys to the metric's items with
 * FindKpiColumn, builds a Select, Update, Delete or Insert over the metric's table and runs it on
 * the token's data connection. Keys that match no item are skipped, except the changed column of
 * an update, which throws. Null and DBNull are written as SQL NULL and read back as null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Publish;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;

namespace WcfDataService.Code
{
    /// <summary>
    /// Values of a standard metric in its table of the project's data database (columns: the
    /// metric's items), the references of a document and the project's constants.
    /// </summary>
    public partial class DocumentProvider
    {
        private StandardMetric LoadKpi(ComponentToken token, Identifier kpiSettingsId)
        {
            return GetRepository(token).LoadDocument<StandardMetric>(kpiSettingsId.Id, kpiSettingsId.Name);
        }

        /// <summary>
        /// The metric's item of the column (by item id or column name); null when it has none.
        /// </summary>
        private static DimensionItem FindKpiColumn(StandardMetric metric, string column)
        {
            // An item matches by exact Id or by DBName ignoring case. The first match in
            // Dimensions order wins, so a key equal to one item's Id and to an earlier item's
            // DBName picks the earlier item.
            return metric.Dimensions.FirstOrDefault(item => item.Id == column || String.Equals(item.DBName, column, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds to the where "column = value" (IS NULL for no value) for each value of a column of the metric.
        /// </summary>
        private static void AddKpiRowCondition(SQLMathExpression where, SQLTable table, StandardMetric metric, Dictionary<string, object> valuesByColumns)
        {
            foreach (var pair in valuesByColumns)
            {
                var item = FindKpiColumn(metric, pair.Key);
                // Keys that name no item add no condition, so if no key matches, nothing is added
                // to the where.
                if (item == null)
                {
                    continue;
                }
                // And joins this condition to the previous ones, including any conditions already
                // in the where before the call.
                if (where.Items.Count > 0)
                {
                    where.AddOperands(SQLOperator.And);
                }
                // A NULL column needs IS NULL, because "column = NULL" is never true in SQL and
                // would match no row.
                if (pair.Value == null || pair.Value is DBNull)
                {
                    where.AddOperands(new SQLColumn(table, item.DBName), SQLOperator.IsNull);
                }
                else
                {
                    where.AddOperands(new SQLColumn(table, item.DBName), SQLOperator.Equal, new SQLParameter(pair.Value));
                }
            }
        }

        /// <summary>
        /// Null and DBNull are written as a literal NULL constant; any other value goes in as a
        /// query parameter.
        /// </summary>
        private static ISQLExpression KpiValue(object value)
        {
            return value == null || value is DBNull ? (ISQLExpression)new SQLConstant(null) : new SQLParameter(value);
        }

        /// <summary>
        /// The items come in the same order as the values of each row returned by LoadKpiValues.
        /// </summary>
        public List<DimensionItem> LoadKpiColumns(ComponentToken token, Identifier kpiSettingsId)
        {
            return LoadKpi(token, kpiSettingsId).Dimensions.ToList();
        }

        /// <summary>
        /// The metric's rows (values in the order of its columns) whose time lies in the filter's
        /// interval (all rows without a filter or time item), at most maxRecord of them (all for 0 or less).
        /// </summary>
        public List<object[]> LoadKpiValues(ComponentToken token, Identifier kpiSettingsId, DateFilter dateFilter, int maxRecord)
        {
            var metric = LoadKpi(token, kpiSettingsId);
            var items = metric.Dimensions.ToList();
            // The columns are listed in Dimensions order, so index i of each row holds the value
            // of items[i].
            var select = new Select(metric.DBName, items.Select(item => item.DBName).ToArray());
            // A TimeDimensionId that names no item is treated like no time item: no filter and no
            // ordering.
            var time = metric.TimeDimensionId != null ? FindKpiColumn(metric, metric.TimeDimensionId) : null;
            if (time != null)
            {
                if (dateFilter != null)
                {
                    // Both bounds are inclusive, so a filter whose FromDate equals its ToDate
                    // still returns the rows at exactly that time.
                    select.Where.AddOperands(new SQLColumn(select.From, time.DBName), SQLOperator.GreaterOrEqual,
                        new SQLParameter(DbType.DateTime, dateFilter.FromDate), SQLOperator.And,
                        new SQLColumn(select.From, time.DBName), SQLOperator.LessOrEqual,
                        new SQLParameter(DbType.DateTime, dateFilter.ToDate));
                }
                // Rows are ordered only when there is a time item. Without one, the database's
                // order decides which rows the maxRecord limit keeps.
                select.AddOrderByColumn(time.DBName);
            }
            if (maxRecord > 0)
            {
                // For example, maxRecord 100 returns at most 100 rows, while 0 or a negative value
                // sets no limit.
                select.TopRecordsCount = maxRecord;
            }
            var rows = new List<object[]>();
            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(GetDataConnection(token), select))
            {
                IDataReader dataReader = reader.DataReader;
                while (dataReader.Read())
                {
                    // The array is sized to the item count, matching the number of selected
                    // columns, so GetValues fills every slot.
                    var row = new object[items.Count];
                    dataReader.GetValues(row);
                    rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
                }
            }
            return rows;
        }

        /// <summary>
        /// The earliest and the latest time of the metric's rows; null when it has no time item or no rows.
        /// </summary>
        public DateFilter GetKpiValuesDateInterval(ComponentToken token, Identifier kpiSettingsId)
        {
            var metric = LoadKpi(token, kpiSettingsId);
            var time = metric.TimeDimensionId != null ? FindKpiColumn(metric, metric.TimeDimensionId) : null;
            if (time == null)
            {
                return null;
            }
            var select = new Select(metric.DBName);
            // MIN and MAX skip NULLs and return one row. Both are NULL when the table is empty or
            // every time is NULL, which the check below turns into null.
            select.AddColumn(new SQLFunction("MIN", new SQLColumn(select.From, time.DBName)));
            select.AddColumn(new SQLFunction("MAX", new SQLColumn(select.From, time.DBName)));
            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(GetDataConnection(token), select))
            {
                IDataReader dataReader = reader.DataReader;
                if (!dataReader.Read() || dataReader.IsDBNull(0) || dataReader.IsDBNull(1))
                {
                    return null;
                }
                // Convert.ToDateTime accepts whatever type the provider returns for the time
                // column.
                return new DateFilter { FromDate = Convert.ToDateTime(dataReader.GetValue(0)), ToDate = Convert.ToDateTime(dataReader.GetValue(1)) };
            }
        }

        /// <summary>
        /// Sets the changed column of the row (the row: its values by column) to the new value.
        /// </summary>
        public void UpdateKpiValuesRow(ComponentToken token, Identifier kpiSettingsId, Dictionary<string, object> valuesByColumns, string changedColumnName, object newValue)
        {
            var metric = LoadKpi(token, kpiSettingsId);
            var changed = FindKpiColumn(metric, changedColumnName);
            // Unlike the row conditions, an unknown changed column throws instead of being
            // skipped, so the update never runs without a column to set.
            if (changed == null)
            {
                throw new ArgumentException(String.Format("Metric '{0}' has no column '{1}'.", metric.Name, changedColumnName));
            }
            var update = new Update(metric.DBName);
            update.AddColumn(changed.DBName, KpiValue(newValue));
            // The row is matched on every given column value, so the dictionary should hold the
            // row's values from before the change.
            AddKpiRowCondition(update.Where, update.Table, metric, valuesByColumns);
            SQLQueryExecutor.ExecuteNonQuery(GetDataConnection(token), update);
        }

        public void DeleteKpiValuesRow(ComponentToken token, Identifier kpiSettingsId, Dictionary<string, object> valuesByColumns)
        {
            var metric = LoadKpi(token, kpiSettingsId);
            var delete = new Delete(metric.DBName);
            // Delete exposes its table as From, while Update exposes it as Table; both feed the
            // same row condition.
            AddKpiRowCondition(delete.Where, delete.From, metric, valuesByColumns);
            SQLQueryExecutor.ExecuteNonQuery(GetDataConnection(token), delete);
        }

        public void InsertKpiValuesRow(ComponentToken token, Identifier kpiSettingsId, Dictionary<string, object> valuesByColumns)
        {
            var metric = LoadKpi(token, kpiSettingsId);
            // Unknown keys are dropped before the insert is built, so the column names and the
            // values come from the same list and stay in the same order.
            var values = valuesByColumns
                .Select(pair => new { Item = FindKpiColumn(metric, pair.Key), pair.Value })
                .Where(pair => pair.Item != null)
                .ToList();
            var insert = new Insert(metric.DBName, values.Select(pair => pair.Item.DBName).ToArray());
            // Values are added in the same order as the column names passed to Insert.
            values.ForEach(pair => insert.AddValue(KpiValue(pair.Value)));
            SQLQueryExecutor.ExecuteNonQuery(GetDataConnection(token), insert);
        }

        /// <summary>
        /// The documents that use the document, each with its descriptor.
        /// </summary>
        public List<PublishDocumentReference> GetPublishDocumentReferences(ComponentToken token, Guid documentId, string category)
        {
            var repository = GetRepository(token);
            var usages = repository.FindUsages(documentId, category);
            var result = new List<PublishDocumentReference>();
            // A document with no recorded usages gives an empty list.
            if (usages == null)
            {
                return result;
            }
            foreach (var item in usages.References)
            {
                DocumentDescriptor descriptor;
                // A reference whose using document has no descriptor is left out.
                if (repository.TryGetDescriptor(item.UsedIn, out descriptor))
                {
                    result.Add(new PublishDocumentReference(item, descriptor));
                }
            }
            return result;
        }

        /// <summary>
        /// The project's constants, as operands of expressions.
        /// </summary>
        public List<StoredConstant> GetStoredConstants(ComponentToken token)
        {
            // Each constant becomes a reference by its id and name together with its type.
            return GetRepository(token).GetAllDocuments<ConstantDocument>()
                .Select(constant => new StoredConstant(new DocumentReference<ConstantDocument>(constant.Id, constant.Name), constant.Type))
                .ToList();
        }
    }
}
