/*
 * Generates the complete R script for running user code on a dedicated R server, which reaches the
 * database itself through RODBC over a system DSN. BuildInternal emits, in order, the working
 * directory, packages, an ODBC connection, the input data frame query, column type fixes, value
 * arguments, the user script, an optional model save, one block per R function and finally closing
 * the connection; each later block relies on R variables the earlier ones defined. Model files are
 * exchanged by path through builderParameters.ModelFiles, and results are written back with
 * sqlUpdate keyed on the key column. Execution is handed to an RServerScriptExecutor built on the
 * same environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class RServerScriptBuilder : RScriptBuilder
    {
        /// <summary>
        /// SQL Server keeps temporary tables in tempdb, so a temporary result table is only
        /// reachable when the connection targets that database.
        /// </summary>
        private const string SqlServerTempDbName = "tempdb";

        /// <summary>
        /// Stopwatch section names; the two format strings take the result column name, e.g.
        /// calculate_function_Score.
        /// </summary>
        private const string LoadDataFrameSection = "load_data_frame";
        private const string LoadModelSection = "load_model";
        private const string SaveModelSection = "save_model";

        private const string CalculateFunctionSectionFormat = "calculate_function_{0}";
        private const string SaveResultSectionFormat = "save_result_{0}";

        public RServerScriptBuilder(RScriptParameters parameters, RServerEnvironment environment)
            : base(parameters)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            Environment = environment;
        }

        private RServerEnvironment Environment { get; }

        protected override RScript BuildInternal(RScriptBuilderParameters builderParameters)
        {
            if (builderParameters == null)
            {
                throw new ArgumentNullException(nameof(builderParameters));
            }

            var builder = new RTextBuilder(QueryEnvironment, builderParameters.AddComments, builderParameters.LogToOutput);

            // Move to working directory
            SetWorkingDirectory(builder, builderParameters);

            // Load required packages
            LoadLibraries(builder, "RODBC", "methods");

            // The R variable insight.channel must be opened before the data frame is loaded and
            // stays open for every function's SaveResult until the close at the end.
            OpenOdbcConnection(builder, "insight.channel", builderParameters);
            LoadDataFrame(builder, "insight.channel");

            EnsureColumnTypes(builder);

            ValueArguments(builder, Parameters.ValueArguments);

            // Perform user's own script
            UserScript(builder, Parameters.Script);

            // Save model
            if (Parameters.GeneratedModel != null)
            {
                string modelFileName;
                // The model is only serialized when the caller supplied a file path for its ID;
                // without one the save block is left out of the script.
                if (builderParameters.ModelFiles.TryGetValue(Parameters.GeneratedModel.ModelId, out modelFileName))
                {
                    SaveModelToFile(builder, builderParameters, modelFileName, Parameters.GeneratedModel.VariableName);
                }
            }

            // Execute R functions
            string targetTableName = Parameters.ResultTable?.GetTableName(QueryEnvironment);
            // targetTableName is null when no result table is set, and SaveResult rejects an empty
            // name, so any function parameters need a ResultTable.
            foreach (RScriptFunctionParameters functionParameters in Parameters.FunctionParameters)
            {
                CalculateRFunction(builder, builderParameters, targetTableName, functionParameters, "insight.channel");
            }

            CloseOdbcConnection(builder, "insight.channel");

            string rScript = builder.ToString();
            return new RScript(rScript);
        }

        protected override IRScriptExecutor CreateExecutorInternal(IConnectionContext connectionContext = null)
        {
            return new RServerScriptExecutor(Environment);
        }

        private void LoadDataFrame(RTextBuilder builder, string connectionVariable)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (String.IsNullOrEmpty(connectionVariable))
            {
                throw new ArgumentNullException(nameof(connectionVariable));
            }

            using (builder.StartNewBlock("Load input data"))
            {
                using (builder.StartStopwatch(LoadDataFrameSection))
                {
                    string select = Parameters.DataFrameSelect.GetSql(QueryEnvironment);
                    // The select becomes an R string literal with a leading newline, so the SQL
                    // starts on its own line in the generated script.
                    builder.Text($"insight.select <- {RTextBuilder.FormatStringLiteral(RTextBuilder.Symbol.NewLine + select)}");
                    builder.NewLine().NewLine();
                    builder.Text($"{Parameters.DataFrameVariableName} <- sqlQuery({connectionVariable}, insight.select)").NewLine();
                    // On failure RODBC's sqlQuery returns a character vector of error messages
                    // instead of a data frame; if the variable came back as a string the script
                    // stops with those messages joined line by line.
                    using (builder.OpenLexicalScope($"if({GetCheckVariableType(Parameters.DataFrameVariableName, ETypeKind.String)})"))
                    {
                        builder.Text($"stop(paste({Parameters.DataFrameVariableName}, collapse = \"\\n\"))").NewLine();
                    }
                }
            }
        }

        private void LoadModelFromFile(RTextBuilder builder, RScriptBuilderParameters builderParameters, string modelFileName, string variable)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (builderParameters == null)
            {
                throw new ArgumentNullException(nameof(builderParameters));
            }

            if (String.IsNullOrEmpty(modelFileName))
            {
                throw new ArgumentNullException(nameof(modelFileName));
            }

            if (String.IsNullOrEmpty(variable))
            {
                throw new ArgumentNullException(nameof(variable));
            }

            using (builder.StartNewBlock("Load model"))
            {
                using (builder.StartStopwatch(LoadModelSection))
                {
                    string path = ConvertToRPath(modelFileName, builderParameters.HideSensitiveData);
                    // Opens the model file in binary read mode and restores the object with
                    // unserialize into the variable the function's script expects.
                    builder.Text($@"insight.file <- file(""{path}"", ""rb"")").NewLine();
                    builder.Text($"{variable} <- unserialize(connection = insight.file)").NewLine();
                    builder.Text("close(insight.file)").NewLine();
                }
            }
        }

        private void SaveModelToFile(RTextBuilder builder, RScriptBuilderParameters builderParameters, string fileName, string modelVariableName)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (builderParameters == null)
            {
                throw new ArgumentNullException(nameof(builderParameters));
            }
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (String.IsNullOrEmpty(modelVariableName))
            {
                throw new ArgumentNullException(nameof(modelVariableName));
            }

            using (builder.StartNewBlock("Save model"))
            {
                using (builder.StartStopwatch(SaveModelSection))
                {
                    string path = ConvertToRPath(fileName, builderParameters.HideSensitiveData);
                    // Binary write mode; serialize writes the model object into the file that
                    // ExecuteModelGeneration later checks for emptiness and registers.
                    builder.Text($@"insight.file <- file(""{path}"", ""wb"")").NewLine();
                    builder.Text($"serialize({modelVariableName}, connection = insight.file)").NewLine();
                    builder.Text("close(insight.file)").NewLine();
                }
            }
        }

        private void CalculateRFunction(RTextBuilder builder, RScriptBuilderParameters builderParameters, string resultTable, RScriptFunctionParameters parameters, string connectionVariable)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            using (builder.StartNewBlock($"Calculate R function: {parameters.ResultColumn.Name}"))
            {
                using (builder.StartStopwatch(String.Format(CalculateFunctionSectionFormat, parameters.ResultColumn.Name)))
                {
                    // Only functions bound to a model load it, into their own ModelVariableName,
                    // before their script runs; ModelFiles must then hold a path for that model
                    // ID.
                    if (parameters.ModelId != null)
                    {
                        string modelFileName = builderParameters.ModelFiles.GetValue(parameters.ModelId.Value);
                        LoadModelFromFile(builder, builderParameters, modelFileName, parameters.ModelVariableName);
                    }

                    // Each function gets its own value arguments and script block after the main
                    // script, so it can use the data frame and anything the main script left
                    // behind.
                    ValueArguments(builder, parameters.ValueArguments);

                    // Perform user's own script
                    UserScript(builder, parameters.Script);

                    // Process R function result
                    ConvertResultType(builder, parameters.ResultVariable.Id, parameters.ResultTypes);

                    // Save function results to database
                    SaveResult(builder, parameters, resultTable, connectionVariable);
                }
            }
        }

        private void SaveResult(RTextBuilder builder, RScriptFunctionParameters functionParameters, string resultTable, string connectionVariable)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (functionParameters == null)
            {
                throw new ArgumentNullException(nameof(functionParameters));
            }
            if (String.IsNullOrEmpty(resultTable))
            {
                throw new ArgumentNullException(nameof(resultTable));
            }
            if (String.IsNullOrEmpty(connectionVariable))
            {
                throw new ArgumentNullException(nameof(connectionVariable));
            }

            using (builder.StartNewBlock("Save result"))
            {
                using (builder.StartStopwatch(String.Format(SaveResultSectionFormat, functionParameters.ResultColumn.Name)))
                {
                    // Builds a two-column frame of key values, taken from the data frame column
                    // named by KeyColumn.AliasPrefix, and results paired with them by position,
                    // renames the columns to the key and result column names, and lets sqlUpdate
                    // update the table rows whose key matches.
                    builder.Text($"insight.resultTable <- data.frame({Parameters.DataFrameVariableName}${Parameters.KeyColumn.AliasPrefix}, {functionParameters.ResultVariable.Id})").NewLine()
                        .Text($"names(insight.resultTable)[1] <- \"{Parameters.KeyColumn.Name}\"").NewLine()
                        .Text($"names(insight.resultTable)[2] <- \"{functionParameters.ResultColumn.Name}\"").NewLine()
                        .Text($"sqlUpdate({connectionVariable}, insight.resultTable, tablename = \"{resultTable}\", index = \"{Parameters.KeyColumn.Name}\")").NewLine();
                }
            }
        }

        private void OpenOdbcConnection(RTextBuilder builder, string connectionVariable, RScriptBuilderParameters builderParameters)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (String.IsNullOrEmpty(connectionVariable))
            {
                throw new ArgumentNullException(nameof(connectionVariable));
            }
            if (builderParameters == null)
            {
                throw new ArgumentNullException(nameof(builderParameters));
            }

            ConnectionInformation connectionInformation = Parameters.Connection;
            // Example: an MS SQL connection with a temporary result table connects to tempdb;
            // every other case keeps the database from the connection string.
            string databaseName = (connectionInformation.DatabaseType == EDatabaseType.MS_SQL_Server && (Parameters.ResultTable?.IsTemporary ?? false))
                ? SqlServerTempDbName
                : null;

            using (builder.StartNewBlock())
            {
                string connectionString = BuildConnectionString(connectionInformation, databaseName, builderParameters.HideSensitiveData);
                // The batch size comes from the environment per database type and is passed to
                // RODBC as rows_at_time.
                int rowsAtTime = Environment.GetRowsAtTime(connectionInformation.DatabaseType);
                builder.Text($"{connectionVariable} <- odbcDriverConnect(\"{connectionString}\", rows_at_time = {rowsAtTime}");

                // believeNRows = FALSE tells RODBC not to trust the row count the MySQL driver
                // reports.
                if (Parameters.Connection.DatabaseType == EDatabaseType.MySql5)
                {
                    builder.Text($", believeNRows = FALSE").NewLine();
                }

                builder.Text(")").NewLine();

                // RODBC's case attribute set to nochange keeps Oracle identifier case as written
                // instead of converting it.
                if (connectionInformation.DatabaseType == EDatabaseType.Oracle)
                {
                    builder.Text($"attr({connectionVariable}, \"case\") <- 'nochange'").NewLine();
                }
            }
        }

        private void CloseOdbcConnection(RTextBuilder builder, string connectionVariable)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (String.IsNullOrEmpty(connectionVariable))
            {
                throw new ArgumentNullException(nameof(connectionVariable));
            }

            using (builder.StartNewBlock())
            {
                builder.Text($"close({connectionVariable})").NewLine();
            }
        }

        /// <summary>
        /// Produces an ODBC connection string such as DSN=name; UID=user; PWD=*; Database=tempdb.
        /// UID is always added even when empty, PWD and Database only when they have values, and an
        /// explicit databaseName overrides the Database entry parsed from the connection.
        /// </summary>
        private static string BuildConnectionString(ConnectionInformation connection, string databaseName = null, bool hidePassword = false)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            if (String.IsNullOrEmpty(connection.SystemDataSourceName))
            {
                throw new ArgumentException($"System DSN for connection is not set. {connection}", nameof(connection));
            }

            Dictionary<string, string> parsedConnectionString = DBManager.ParseConnectionString(connection);
            var builder = new System.Text.StringBuilder();
            builder.Append($"DSN={connection.SystemDataSourceName}");
            builder.Append($"; UID={connection.UserId}");

            string password = parsedConnectionString.GetValueOrDefault("Password");
            if (!String.IsNullOrEmpty(password))
            {
                // A masked script keeps the PWD key but shows * as its value, so a logged copy
                // does not reveal the password.
                password = hidePassword ? "*" : password;
                builder.Append($"; PWD={password}");
            }

            string catalog = databaseName ?? parsedConnectionString.GetValueOrDefault("Database");
            if (!String.IsNullOrEmpty(catalog))
            {
                builder.Append($"; Database={catalog}");
            }

            return builder.ToString();
        }
    }
}
