/*
 * Translation-table variant of RecordExec. It reports itself as TT, takes its event name from the
 * task's translation table and uses the Record columns scheme. Its insert query takes the starting
 * key columns from the dimension items' database names and passes them to the base overload.
 */
using System;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System.Linq;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;
using TableDescription = IxbeDor.Insight.DataDefs.TableDescription;
using ColumnDescription = IxbeDor.Insight.DataDefs.ColumnDescription;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DashboardServer
{
    public class TranslationTableExec : RecordExec
    {
        public TranslationTableExec(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step,
            ExecutionContainer container, Storage.Task task)
            : base(job, config, adapter, step, container, task)
        {
        }

        protected override EExecuteObject DocumentType => EExecuteObject.TT;

        protected override string EventName => _task.TranslationTable.Name;

        protected override EColumnsScheme GetColumnsScheme()
        {
            return EColumnsScheme.Record;
        }

        /// <summary>
        /// A null holder throws ArgumentNullException. Items whose DBName values are "A" and "B"
        /// give startKeys ["A","B"] in the same order, and distinct is passed through unchanged.
        /// </summary>
        protected override SqlInsert CreateInsertToTableQuery(TableDescription sourceTable, TableDescription resultTable,
            IDimensionItemsHolder dimensionItemsHolder, bool distinct = false)
        {
            if (dimensionItemsHolder == null)
                throw new ArgumentNullException(nameof(dimensionItemsHolder));

            var startKeys = dimensionItemsHolder.Items.Select(item => item.DBName).ToArray();
            return CreateInsertToTableQuery(sourceTable, resultTable, startKeys, distinct);
        }
    }
}
