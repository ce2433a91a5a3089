using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DBCore;
using log4net;

namespace IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine
{
    /// <summary>
    /// Exports the tables of a database into a folder, one XML file per table, and imports such a
    /// folder back (see TableSerializer for the file layout).
    /// </summary>
    public class ImportExportDatabaseProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ImportExportDatabaseProvider));

        /// <summary>
        /// Writes each of the tables (all tables of the database when null) into the directory;
        /// tables that don't exist are skipped.
        /// </summary>
        public void ExportDatabase(ConnectionInformation connectionInformation, string directory, IEnumerable<string> tables,
            IImportExportConvertor converter)
        {
            var structure = new DatabaseStructure(connectionInformation);
            var serializer = new TableSerializer(structure, new EmptyProcessingCallBack());
            var tableReader = new DBTableReaderWriter(connectionInformation);
            converter = converter ?? new AllTableRowsConverter(tables);
            Directory.CreateDirectory(directory);

            var tableNames = tables ?? ConnectionManager.GetSchema(connectionInformation).GetDataBaseTableNames(connectionInformation, null, false);
            foreach (var table in tableNames.Distinct(StringComparer.InvariantCultureIgnoreCase))
                serializer.ExportTable(directory, table, tableReader, converter);
        }

        /// <summary>
        /// Imports the table files of the directory whose names are among the tables (all files
        /// when null). With useTransaction all tables go in one transaction, committed at the end
        /// and rolled back (the error thrown on) when one fails; otherwise a failed table is
        /// reported in the result and the next one is imported. forceNewName names each table
        /// after its file instead of the name written in it. updateProgress gets each table's
        /// name and whether it failed.
        /// </summary>
        public void ImportDatabase(ConnectionInformation connectionInformation, string directory, IEnumerable<string> tables,
            IImportExportConvertor converter, bool useTransaction, ProjectImportResult result, bool forceNewName,
            Action<string, bool> updateProgress)
        {
            if (!Directory.Exists(directory))
                return;

            var tableNames = tables == null ? null : new HashSet<string>(tables, StringComparer.InvariantCultureIgnoreCase);
            var files = Directory.GetFiles(directory, "*.xml")
                .Where(file => tableNames == null || tableNames.Contains(Path.GetFileNameWithoutExtension(file)))
                .OrderBy(file => file, StringComparer.InvariantCultureIgnoreCase)
                .ToList();
            if (files.Count == 0)
                return;

            var callBack = new EmptyProcessingCallBack();
            var serializer = new TableSerializer(new DatabaseStructure(connectionInformation), callBack);
            var tableWriter = new DBTableReaderWriter(connectionInformation);
            converter = converter ?? new AllTableRowsConverter(null);

            using (var connection = ConnectionManager.GetDBConnection(connectionInformation))
            {
                ConnectionManager.OpenConnection(connection, connectionInformation);
                var transaction = useTransaction ? connection.BeginTransaction() : null;
                try
                {
                    foreach (var file in files)
                    {
                        var tableName = Path.GetFileNameWithoutExtension(file);
                        var tableTransaction = transaction ?? connection.BeginTransaction();
                        try
                        {
                            updateProgress?.Invoke(tableName, false);
                            serializer.ImportTable(tableTransaction, file, tableName, converter, tableWriter, callBack, forceNewName);
                            if (transaction == null)
                                tableTransaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(string.Format("Couldn't import table '{0}'", tableName), ex);
                            updateProgress?.Invoke(tableName, true);
                            if (transaction != null)
                                throw;
                            tableTransaction.Rollback();
                            if (result != null)
                                result.Messages.Add(string.Format("Couldn't import table '{0}': {1}", tableName, ex.Message));
                        }
                        finally
                        {
                            if (transaction == null)
                                tableTransaction.Dispose();
                        }
                    }
                    transaction?.Commit();
                }
                catch
                {
                    transaction?.Rollback();
                    throw;
                }
                finally
                {
                    transaction?.Dispose();
                }
            }
        }
    }
}
