/*
 * Holds everything needed to generate one R script run: the connection, the SQL select that fills
 * the input data frame and the R variable it goes into, user script text, value arguments, an
 * optional model to generate, and the result table with its key column and the functions whose
 * results go into it. Required inputs are validated once in the constructor and exposed read-only,
 * while script, model, result and working directory are set afterwards. The copy constructor gives
 * the copy its own argument dictionary and function list, so adding to either does not change the
 * source.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class RScriptParameters
    {
        private string script;
        private string workingDirectory;

        public RScriptParameters(ConnectionInformation connection, string dataFrameVariableName, SqlSelect dataFrameSelect, Project project = null)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (String.IsNullOrEmpty(dataFrameVariableName))
            {
                throw new ArgumentNullException(nameof(dataFrameVariableName));
            }

            if (dataFrameSelect == null)
            {
                throw new ArgumentNullException(nameof(dataFrameSelect));
            }

            // Only integrated R support may run without a project; the dedicated R server route
            // needs one.
            if (!connection.UseIntegratedRSupport && project == null)
            {
                throw new ArgumentException($"Dedicated R-Server script execution requires {nameof(Project)}.");
            }

            Connection = connection;
            DataFrameVariableName = dataFrameVariableName;
            DataFrameSelect = dataFrameSelect;
            Project = project;
            ValueArguments = new Dictionary<string, object>();
            FunctionParameters = new List<RScriptFunctionParameters>();
        }

        public RScriptParameters(RScriptParameters other)
        {
            if (other == null)
            {
                throw new System.ArgumentNullException(nameof(other));
            }
            Project = other.Project;
            Script = other.Script;
            DataFrameVariableName = other.DataFrameVariableName;
            DataFrameSelect = other.DataFrameSelect;
            // New containers holding the same entries; the entry objects themselves are shared
            // with the source.
            ValueArguments = new Dictionary<string, object>(other.ValueArguments);
            GeneratedModel = other.GeneratedModel;
            ResultTable = other.ResultTable;
            KeyColumn = other.KeyColumn;
            FunctionParameters = new List<RScriptFunctionParameters>(other.FunctionParameters);
            Connection = other.Connection;
            WorkingDirectory = other.WorkingDirectory;
        }

        public Project Project { get; }

        /// <summary>
        /// Never returns null: an unset script reads as an empty string, as does WorkingDirectory
        /// below.
        /// </summary>
        public string Script
        {
            get
            {
                return script ?? String.Empty;
            }
            set
            {
                script = value;
            }
        }

        public string DataFrameVariableName { get; }

        public SqlSelect DataFrameSelect { get; }

        public IDictionary<string, object> ValueArguments { get; }

        public RScriptModelParameters GeneratedModel { get; set; }

        public SqlTable ResultTable { get; set; }

        public SqlColumn KeyColumn { get; set; }

        public ICollection<RScriptFunctionParameters> FunctionParameters { get; }

        public ConnectionInformation Connection { get; }

        public string WorkingDirectory
        {
            get
            {
                return workingDirectory ?? String.Empty;
            }
            set
            {
                workingDirectory = value;
            }
        }
    }
}
