/*
 * Builds an INSERT ... SELECT statement that copies the source document's columns into a result
 * table and stamps every row with a batch id. When internal calculations are enabled, the select
 * comes from DataProcessingQueryBuilder; otherwise it is a plain select over the source table. In
 * both cases the innermost table of the select is renamed to the source table's name. Target
 * columns are the source document items' DB names followed by "__BatchId".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DashboardServer
{
    internal sealed class TempTableDataMapper
    {
        public TempTableDataMapper(Project project, IDBMappingDocument sourceDocument, IDBMappingDocument dataLoadDocument, IDBMappingDocument readersDocument, bool hasInternalCalculations = false)
        {
            Project = project ?? throw new ArgumentNullException(nameof(project));
            SourceDocument = sourceDocument ?? throw new ArgumentNullException(nameof(sourceDocument));
            DataLoadDocument = dataLoadDocument ?? throw new ArgumentNullException(nameof(dataLoadDocument));
            ReadersDocument = readersDocument ?? throw new ArgumentNullException(nameof(readersDocument));
            HasInternalCalculations = hasInternalCalculations;
        }

        public Project Project { get; }
        public IDBMappingDocument SourceDocument { get; }
        public IDBMappingDocument DataLoadDocument { get; }
        public IDBMappingDocument ReadersDocument { get; }
        public bool HasInternalCalculations { get; }

        public SqlInsert GetInsert(TableDescription sourceTable, TableDescription resultTable, Guid batchId, bool distinct = false)
        {
            if (sourceTable == null)
                throw new ArgumentNullException(nameof(sourceTable));
            if (resultTable == null)
                throw new ArgumentNullException(nameof(resultTable));

            // These names fix the target column order, and the plain select reuses them in the
            // same order.
            var columnNames = SourceDocument.Items.Select(item => item.DBName).ToList();

            var recordSelect = HasInternalCalculations
                ? DataProcessingQueryBuilder.BuildRecordSelect(Project, ReadersDocument)
                : BuildSelect();
            recordSelect.Distinct = distinct;

            // The batch id is appended after all record columns, so it lines up with "__BatchId",
            // the last target column.
            recordSelect.Columns.Add(new SqlConstant(batchId));

            // Renaming the innermost table points the query at the given source table. If the
            // select chain ends in something other than a table, the query is left as built.
            var originalSqlTable = FindTempLoadTable(recordSelect);
            if (originalSqlTable != null)
            {
                originalSqlTable.Name = sourceTable.TableName;
            }
            
            SqlTable resultSqlTable = resultTable.GetSqlTable();

            SqlColumn[] resultSqlColumns = columnNames.Append("__BatchId").Select(name => new SqlColumn(resultSqlTable, name, DbType.Object, true)).ToArray();

            return new SqlInsert(resultSqlTable, recordSelect, resultSqlColumns);

            SqlSelect BuildSelect()
            {
                SqlTable sourceSqlTable = sourceTable.GetSqlTable();
                IEnumerable<SqlColumn> sqlSelectColumns = columnNames.Select(name => new SqlColumn(sourceSqlTable, name, DbType.Object, true));
                // Only the table and its columns are set; the other select parts are passed as
                // null.
                return new SqlSelect(sourceSqlTable, sqlSelectColumns, null, null, null, null, null);
            }
        }

        /// <summary>
        /// Follows nested selects through Source until it reaches a table, and returns null when
        /// Source is neither a table nor a select.
        /// </summary>
        private  SqlTable FindTempLoadTable(SqlSelect select)
        {
            if (select.Source is SqlTable sqlTable)
            {
                return sqlTable;
            }
            if (select.Source is SqlSelect s)
            {
                return FindTempLoadTable(s);
            }
            return null;
        }
    }
}
