/*
 * Serves connection-related transport commands: each public method casts the incoming command to
 * its concrete type, passes the command's connection information to
 * FileStorageManager.ProcessFileConnection along with a fresh path list, runs the request through
 * a new DirectDataAccessService or SqlDirectQueryExecutor, writes the result back onto the same
 * command object and returns it. Most methods test the connection first and answer with an
 * ExceptionResponse carrying the message when the test returns one. Every method deletes whatever
 * paths ended up in the list in a finally block, so cleanup happens on success, early return and
 * exception alike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.Storage.ExternalData;
using log4net;
// ReSharper disable ConsiderUsingAsyncSuffix

namespace IxbeDor.Insight.Scheduler
{
    public class DataAccessServiceHelper
    {
        private readonly FileStorageManager _fileManager;

        /// <summary>
        /// Static and shared by all instances; it logs under the Scheduler type's logger name
        /// rather than this class's.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(Scheduler));

        public DataAccessServiceHelper(FileStorageManager fileStorageManager)
        {
            _fileManager = fileStorageManager;
        }

        /// <summary>
        /// Unlike the other methods, returns the command itself even when the test fails; the
        /// caller reads Message, where null is logged as success.
        /// </summary>
        public TransportCommand TestConnection(TransportCommand command)
        {
            // The cast throws InvalidCastException if a different command type is passed, before
            // any files are touched.
            var testConnectionCommand = (TestConnectionCommand) command;
            var dataAccessServiceProvider = new DirectDataAccessService();
            _logger.Debug("Begin test connection " + testConnectionCommand.Information);
            var overideFiles = new List<string>();
            try
            {
                // Must run before the connection test, because the list it is given is the one
                // cleaned up in finally.
                _fileManager.ProcessFileConnection(testConnectionCommand.Information, overideFiles, true, true);

                // Passes the command's own Debug flag, whereas the other methods always pass true.
                testConnectionCommand.Message = dataAccessServiceProvider.TestConnection(testConnectionCommand.Information, command.Debug);

                _logger.Debug("End test connection. Result: " + (testConnectionCommand.Message ?? "Success"));
                return testConnectionCommand;
            }
            finally
            {
                RemoveTemproraryFiles(overideFiles);
            }
        }

        /// <summary>
        /// Verifies the connection before reading the table definition, so a bad connection yields
        /// an ExceptionResponse instead of an exception from GetTable.
        /// </summary>
        public TransportCommand GetTableFields(TransportCommand command)
        {
            var commandTableFields = (GetTableFields) command;
            
            _logger.Debug("Begin receive column names for table " + commandTableFields.TableName);
            var overideFiles = new List<string>();
            try
            {
                _fileManager.ProcessFileConnection(commandTableFields.Information, overideFiles, true, true);

                var dataAccessServiceProvider = new DirectDataAccessService();
                _logger.Debug("Begin test connection " + commandTableFields.Information);
                var message = dataAccessServiceProvider.TestConnection(commandTableFields.Information, true);
                _logger.Debug("End test connection. Result: " + (message ?? "Success"));

                // A null or empty message means the test passed; anything else short-circuits
                // here, and the finally block still removes the files.
                if (!string.IsNullOrEmpty(message))
                {
                    return new ExceptionResponse(message);
                }

                commandTableFields.TableFields = dataAccessServiceProvider.GetTable(commandTableFields.Information,
                    commandTableFields.TableName);

                // The field sequence is materialised with ToList only to log how many columns came
                // back.
                _logger.Debug("End receive column names. Count:" +
                              commandTableFields.TableFields.Fields.ToList().Count);
                return commandTableFields;
            }
            finally
            {
                RemoveTemproraryFiles(overideFiles);
            }
        }

        /// <summary>
        /// Fetches table records filtered by the command's schemas, table mask and view flag, and
        /// returns them as an array on the command.
        /// </summary>
        public TransportCommand GetTableRecords(TransportCommand command)
        {
            var commandTableFields = (GetTableRecords) command;
            
            _logger.Debug("Begin receive table names");

            var overideFiles = new List<string>();
            try
            {
                _fileManager.ProcessFileConnection(commandTableFields.Information, overideFiles, true, true);

                var dataAccessServiceProvider = new DirectDataAccessService();
                _logger.Debug("Begin test connection " + commandTableFields.Information);
                var message = dataAccessServiceProvider.TestConnection(commandTableFields.Information, true);
                _logger.Debug("End test connection. Result: " + (message ?? "Success"));

                if (!string.IsNullOrEmpty(message))
                {
                    return new ExceptionResponse(message);
                }

                commandTableFields.Records = dataAccessServiceProvider.GetTableRecords(commandTableFields.Information,
                    commandTableFields.Schemas, commandTableFields.TableMask, commandTableFields.UseView).ToArray();
                // Copies AdditionObject from the connection information onto the command so the
                // response carries it back to the caller.
                commandTableFields.AdditionObject = commandTableFields.Information.AdditionObject;

                _logger.Debug("End receive table names. Count:" + commandTableFields.Records.Length);
                return commandTableFields;
            }
            finally
            {
                RemoveTemproraryFiles(overideFiles);
            }
        }

        /// <summary>
        /// Same flow as GetTableRecords, but the command receives only the TableNames array from
        /// the provider's response object.
        /// </summary>
        public TransportCommand GetTableNames(TransportCommand command)
        {
            var getTableNames = (GetTableNames) command;

            _logger.Debug("Begin receive table names");

            var overideFiles = new List<string>();
            try
            {
                _fileManager.ProcessFileConnection(getTableNames.Information, overideFiles, true, true);
                var dataAccessServiceProvider = new DirectDataAccessService();
                _logger.Debug("Begin test connection " + getTableNames.Information);
                var message = dataAccessServiceProvider.TestConnection(getTableNames.Information, true);
                _logger.Debug("End test connection. Result: " + (message ?? "Success"));

                if (!string.IsNullOrEmpty(message))
                {
                    return new ExceptionResponse(message);
                }

                var response = dataAccessServiceProvider.GetTableNames(getTableNames.Information, getTableNames.Schemas,
                    getTableNames.TableMask, getTableNames.UseView);
                getTableNames.Names = response.TableNames;
                getTableNames.AdditionObject = getTableNames.Information.AdditionObject;

                _logger.Debug("End receive table names. Count:" + getTableNames.Names.Length);
                return getTableNames;
            }
            finally
            {
                RemoveTemproraryFiles(overideFiles);
            }
        }

        /// <summary>
        /// Stores the provider's database size on the command after a successful connection test.
        /// </summary>
        public TransportCommand GetDatabaseSize(TransportCommand command)
        {
            var getDatabaseSize = (GetDatabaseSize) command;

            _logger.Debug("Begin get database size");

            var overideFiles = new List<string>();
            try
            {
                _fileManager.ProcessFileConnection(getDatabaseSize.Information, overideFiles, true, true);
                var dataAccessServiceProvider = new DirectDataAccessService();
                _logger.Debug("Begin test connection " + getDatabaseSize.Information);
                var message = dataAccessServiceProvider.TestConnection(getDatabaseSize.Information, true);
                _logger.Debug("End test connection. Result: " + (message ?? "Success"));

                if (!string.IsNullOrEmpty(message))
                {
                    return new ExceptionResponse(message);
                }

                getDatabaseSize.Size = dataAccessServiceProvider.GetDatabaseSize(getDatabaseSize.Information);

                _logger.Debug("End get database size. Size: " + getDatabaseSize.Size);
                return getDatabaseSize;
            }
            finally
            {
                RemoveTemproraryFiles(overideFiles);
            }
        }

        /// <summary>
        /// Stores the schema names on the command after a successful connection test; the count is
        /// logged from the array length.
        /// </summary>
        public TransportCommand GetSchemas(TransportCommand command)
        {
            var getSchemas = (GetSchemas)command;

            _logger.Debug("Begin receive schema names");

            var overideFiles = new List<string>();
            try
            {
                _fileManager.ProcessFileConnection(getSchemas.Information, overideFiles, true, true);
                var dataAccessServiceProvider = new DirectDataAccessService();
                _logger.Debug("Begin test connection " + getSchemas.Information);
                var message = dataAccessServiceProvider.TestConnection(getSchemas.Information, true);
                _logger.Debug("End test connection. Result: " + (message ?? "Success"));

                if (!string.IsNullOrEmpty(message))
                {
                    return new ExceptionResponse(message);
                }

                getSchemas.Schemas = dataAccessServiceProvider.GetSchemas(getSchemas.Information);

                _logger.Debug("End receive schema names. Count: " + getSchemas.Schemas.Length);
                return getSchemas;
            }
            finally
            {
                RemoveTemproraryFiles(overideFiles);
            }
        }

        /// <summary>
        /// Runs the query with no prior connection test, so connection errors surface as exceptions
        /// from the executor rather than as an ExceptionResponse.
        /// </summary>
        public TransportCommand ExecuteQuery(TransportCommand command)
        {
            _logger.Debug("Execute query");
            var executeCommand = (ExecuteQueryCommand) command;
            var overideFiles = new List<string>();
            try
            {
                _fileManager.ProcessFileConnection(executeCommand.Information, overideFiles, true, true);
                executeCommand.Result = SqlDirectQueryExecutor.ExecuteQuery(executeCommand.Information, executeCommand.SqlQuery);
                return executeCommand;
            }
            finally
            {
                RemoveTemproraryFiles(overideFiles);
            }
        }

        /// <summary>
        /// Deletes each listed path that still exists and logs every removal; paths already gone
        /// are skipped and an empty list does nothing.
        /// </summary>
        protected void RemoveTemproraryFiles(List<string> filenames)
        {
            try
            {
                filenames.ForEach(path => 
                {
                    if (File.Exists(path))
                    {
                        _logger.Info(string.Format("Remove temporary file: {0}", path));
                        File.Delete(path);
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error("Couln't remove temporary files", ex);
            }
        }
    }
}
