/*
 * Builds the EntityTables that store processes. For each process it builds four tables in this
 * order: the process table, a history copy, the steps table and a history copy. Each history table
 * is a deep clone of the live table. It is renamed through ProcessDbName(true) or
 * StepsDbName(true), gets its table name as DocumentID, and has SetParent called on it.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;

using System.Collections.Generic;
using System.Data;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    public class ProcessTableBuilder
    {
        /// <summary>
        /// Flattens four tables per process in input order, so three processes yield twelve tables.
        /// </summary>
        public static List<EntityTable> CreateTables(Process.Process[] processes)
        {
            var tables = new List<EntityTable>();
            foreach (var process in processes)
            {
                tables.AddRange(CreateTable(process));
            }

            return tables;
        }

        public static List<EntityTable> CreateTable(Process.Process process)
        {
            var tables = new List<EntityTable>();
            var processTable = CreateProcessTable(process);
            tables.Add(processTable);

            // The deep clone keeps the column layout while allowing the name and DocumentID to
            // change without touching the live table.
            var processTableHistory = CloneUtils.DeepClone(processTable);
            processTableHistory.TableName = process.ProcessDbName(true);
            processTableHistory.DocumentID = processTableHistory.TableName;

            processTableHistory.SetParent();
           

            tables.Add(processTableHistory);

            var stepsTable = CreateStepsTable(process);
            tables.Add(stepsTable);

            var stepsTableHistory = CloneUtils.DeepClone(stepsTable);
            stepsTableHistory.TableName = process.StepsDbName(true);
            stepsTableHistory.DocumentID = stepsTableHistory.TableName;

            stepsTableHistory.SetParent();
           

            tables.Add(stepsTableHistory);

            return tables;
        }

        /// <summary>
        /// A non-empty dbName overrides process.StepDBName.
        /// </summary>
        public static EntityTable CreateStepsTable(Process.Process process, string dbName = null)
        {
            string tableName = string.IsNullOrEmpty(dbName) ? process.StepDBName : dbName;
            var stepsTable = new EntityTable(tableName, process.Name);
            // The DocumentID is the DocumentId value followed by its own string form, so its text
            // appears twice.
            stepsTable.DocumentID = process.DocumentId + process.DocumentId.ToString();
            // In the steps table the instance ID is both indexed (index "PII") and a key field; in
            // the process table it is only indexed.
            EntityColumn instanceIdColumn = stepsTable.AddColumn("__ProcessInstanceId", DbType.Guid, "__ProcessInstanceId");
            instanceIdColumn.IsIndexedField = true;
            instanceIdColumn.IsKeyField = true;
            instanceIdColumn.IndexName = "PII";
            stepsTable.AddColumn("__StepName", DbType.String, "__StepName");
            stepsTable.AddColumn("__KeyField", DbType.String, "__KeyField");
            stepsTable.AddColumn("__PreviousStep", DbType.Int64, "__PreviousStep");
            stepsTable.AddColumn("__Ordinal", DbType.Int64, "__Ordinal");
            stepsTable.AddColumn("__PreviousTime", DbType.DateTime, "__PreviousTime");
            // Adds one column for each process item, with the column's Path set to the item's Id.
            foreach (DimensionItem dimensionItem in process.Items)
            {
                EntityColumn dimensionColumn = new EntityColumn(stepsTable, dimensionItem.DBName, dimensionItem.Type)
                {
                    Path = dimensionItem.Id
                };
                dimensionColumn.Length = dimensionItem.Length;
                // The LastModificationTime item gets index "LMD" and is clustered only when the
                // process's UseClusteredIndex is true.
                if (dimensionItem.Id.Equals("LastModificationTime"))
                {
                    dimensionColumn.IsIndexedField = true;
                    dimensionColumn.IndexName = "LMD";
                    dimensionColumn.IsClusterIndex = process.UseClusteredIndex;
                }
                // CurrentStep is a key field only in the steps table.
                if (dimensionItem.Id.Equals("CurrentStep"))
                {
                    dimensionColumn.IsKeyField = true;
                }
            }
            return stepsTable;
        }

        /// <summary>
        /// A non-empty dbName overrides process.DBName. DocumentID is the string form of
        /// process.Id, unlike the steps table.
        /// </summary>
        public static EntityTable CreateProcessTable(Process.Process process, string dbName = null)
        {
            string tableName = string.IsNullOrEmpty(dbName) ? process.DBName : dbName;
            var processTable = new EntityTable(tableName, process.Name);
            processTable.DocumentID = process.Id.ToString();
            EntityColumn instanceIdColumn = processTable.AddColumn("__ProcessInstanceId", DbType.Guid, "__ProcessInstanceId");
            instanceIdColumn.IsIndexedField = true;
            instanceIdColumn.IndexName = "PII";
            processTable.AddColumn("__Ordinal", DbType.Int64, "__Ordinal");
            processTable.AddColumn("__IsReopened", DbType.Boolean, "__IsReopened");
            EntityColumn fullPathColumn = processTable.AddColumn("__FullPath", DbType.AnsiString, "__FullPath");
            // __FullPath is an AnsiString column limited to 4000 characters.
            fullPathColumn.Length = 4000;
            foreach (DimensionItem dimensionItem in process.Items)
            {
                EntityColumn dimensionColumn = new EntityColumn(processTable, dimensionItem.DBName, dimensionItem.Type)
                {
                    Path = dimensionItem.Id
                };
                dimensionColumn.Length = dimensionItem.Length;
                // The process table applies the same LMD index rule to LastModificationTime as the
                // steps table.
                if (dimensionItem.Id.Equals("LastModificationTime"))
                {
                    dimensionColumn.IsIndexedField = true;
                    dimensionColumn.IsClusterIndex = process.UseClusteredIndex;
                    dimensionColumn.IndexName = "LMD";
                }
            }
            return processTable;
        }
    }
}
