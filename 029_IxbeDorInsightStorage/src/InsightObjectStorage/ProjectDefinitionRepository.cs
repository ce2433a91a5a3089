/*
 * Stores project definitions in the PROJECTS table and keeps one companion connection record per
 * project that holds the project's meta connection, managed through ConnectionRepository in the
 * same transaction. Insert writes the project row and then a new connection. Update rewrites the
 * row and then either copies the meta connection settings into the project's existing connection
 * or creates one. Delete removes the connections before the row. Loading reads all connections
 * once, keyed by project id, then streams project rows and attaches a clone of the matching
 * connection. The column array's order is shared by the select, the insert and the positional
 * reader in Create.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using log4net;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    internal class ProjectDefinitionRepository : BaseInsightObjectRepository<ProjectDefinition>
    {
        private const string PROJECT_DB_TABLE = "PROJECTS";

        static readonly ILog _logger = LogManager.GetLogger(typeof(ProjectDefinitionRepository));

        private static string PROJECT_ID_COLUMN = "PROJECTID";
        private static string DISTRIBUTE_ALERTS_COLUMN = "DISTRIBUTEALERTS";
        private static string DISTRIBUTE_REPORTS_COLUMN = "DISTRIBUTEREPORTS";
        private static string PROJECT_MAXDBNAMELENGTH_COLUMN = "MAXDBNAMELENGTH";

        /// <summary>
        /// Order matters: GetSelect returns columns in this order, Create reads them one after
        /// another in the same order, and GetInsert lists its values to match; index 0 is the id
        /// column used in every WHERE clause.
        /// </summary>
        private static readonly string[] PROJECT_DB_TABLE_COLUMNS = { PROJECT_ID_COLUMN, "NAME", "LASTCHANGEDTIME", "FILEPARSERROOTDIRECTORY", DISTRIBUTE_ALERTS_COLUMN, DISTRIBUTE_REPORTS_COLUMN, PROJECT_MAXDBNAMELENGTH_COLUMN };

        public override List<ProjectDefinition> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return ReadAll(connectionInfo, transaction);
        }

        public override void Insert(ConnectionInformation connectionInfo, ProjectDefinition project, IDbTransaction transaction)
        {
            // The project row is written first, then a connection with fresh ids whose single
            // container wraps the project's MetaConnection.
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetInsert(project), transaction);
            ConnectionRepository.InsertInternal(connectionInfo, new Connection(Guid.NewGuid(), project.Id, project.Name, new List<ConnectionContainerWithId> { new ConnectionContainerWithId(Guid.NewGuid(), project.MetaConnection) }), transaction);
        }

        public override void Update(ConnectionInformation connectionInfo, ProjectDefinition document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetUpdate(document), transaction);
            // Only the first connection found for the project is updated, and within it only the
            // first container.
            var connection = ConnectionRepository.ReadAll(connectionInfo, document.ProjectId, transaction).FirstOrDefault();
            if (connection != null)
            {
                var connContainer = connection.Connections.First();
                // When the incoming connection string is empty, RestoreConnectionString is called
                // on it before anything is copied.
                if (string.IsNullOrEmpty(document.MetaConnection.ConnectionString))
                    document.MetaConnection.RestoreConnectionString();
                connContainer.Connection.ConnectionString = document.MetaConnection.ConnectionString;
                connContainer.Connection.DatabaseTypeName = document.MetaConnection.DatabaseTypeName;
                connContainer.Connection.ProviderName = document.MetaConnection.ProviderName;
                ConnectionRepository.UpdateInternal(connectionInfo, connection, transaction);
            }
            else
            {
                // No connection exists for this project yet, so one is built the same way Insert
                // builds it.
                ConnectionRepository.InsertInternal(connectionInfo, new Connection(Guid.NewGuid(), document.Id, document.Name, new List<ConnectionContainerWithId> { new ConnectionContainerWithId(Guid.NewGuid(), document.MetaConnection) }), transaction);
            }
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            // Connections go first, then the project row; an empty id skips the connection cleanup
            // but still issues the row delete.
            if (id != Guid.Empty)
                ConnectionRepository.DeleteByProjectId(connectionInfo, id, transaction);
            DeleteProject(connectionInfo, id, transaction);
        }

        private static List<ProjectDefinition> ReadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            var projects = new List<ProjectDefinition>();
            // All connections are loaded once, without the caller's transaction, and entries with
            // an empty project id are dropped; ToDictionary throws if two remaining connections
            // share a project id, and that happens before the row loop, so it is not caught there.
            var meta = ConnectionRepository.ReadAll(connectionInfo, null, null).Where(c => c.ProjectId != Guid.Empty).ToDictionary(c => c.ProjectId, c => c);
            using (var rdr = SQLQueryExecutor.ExecuteReader(connectionInfo, GetSelect(), transaction))
            {
                while (rdr.ReadAndResetColumnIndex())
                {
                    // A row that fails to build is logged as a warning and skipped, so one bad
                    // project does not stop the rest from loading.
                    try
                    {
                        var project = Create(rdr);
                        var meta_conn = meta.GetValueOrDefault(project.Id, null);
                        if (meta_conn != null)
                        {
                            // A clone is attached, so the project does not share its connection
                            // object with the repository's copy.
                            project.MetaConnection = meta_conn.Connections.First().Connection.Clone();
                        }
                        projects.Add(project);
                    }
                    catch (Exception ex)
                    {
                        _logger.WarnFormat("Couldn't read project. Reason: {0}", ex);
                    }
                }
            }
            return projects;

        }

        private static Select GetSelect()
        {
            var statement = new Select(PROJECT_DB_TABLE, PROJECT_DB_TABLE_COLUMNS);
            // Rows whose id equals Guid.Empty are never returned, which matches the filter applied
            // to connections above.
            statement.Where = new SQLMathExpression(new ISQLOperand[] { new SQLColumn(statement.From, PROJECT_DB_TABLE_COLUMNS[0]),
                SQLOperator.NotEqual,
                new SQLConstant(Guid.Empty)});
            return statement;
        }

        private static void DeleteProject(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            Delete statement = new Delete(PROJECT_DB_TABLE);
            // Deletes only the row whose id matches exactly; if no row matches, nothing is
            // removed.
            statement.Where = new SQLMathExpression(new ISQLOperand[] { new SQLColumn(statement.From, PROJECT_DB_TABLE_COLUMNS[0]),
                SQLOperator.Equal,
                new SQLConstant(id)});
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, statement, transaction);
        }

        private static ISQLQuery GetUpdate(ProjectDefinition project)
        {
            // Every column except the id is rewritten on each update, and the id is used only to
            // pick the row.
            Update statement = new Update(PROJECT_DB_TABLE);
            statement.AddColumn(PROJECT_DB_TABLE_COLUMNS[1], new SQLConstant(project.Name));
            statement.AddColumn(PROJECT_DB_TABLE_COLUMNS[2], new SQLConstant(project.LastChangedTime));
            statement.AddColumn(PROJECT_DB_TABLE_COLUMNS[3], new SQLConstant(project.FileParserRootDirectory));
            statement.AddColumn(PROJECT_MAXDBNAMELENGTH_COLUMN, new SQLConstant(project.MaxDbNameLength));
            statement.AddColumn(DISTRIBUTE_ALERTS_COLUMN, new SQLConstant(project.DistributeAlerts));
            statement.AddColumn(DISTRIBUTE_REPORTS_COLUMN, new SQLConstant(project.DistributeReports));
            statement.Where = new SQLMathExpression(new ISQLOperand[] { new SQLColumn(statement.Table, PROJECT_DB_TABLE_COLUMNS[0]),
                SQLOperator.Equal,
                new SQLConstant(project.Id)});
            return statement;
        }

        private static ISQLQuery GetInsert(ProjectDefinition project)
        {
            return new Insert(PROJECT_DB_TABLE, PROJECT_DB_TABLE_COLUMNS)
            {
                Values = { new SQLConstant(project.Id),
                    new SQLConstant(project.Name),                     
                    new SQLConstant(project.LastChangedTime), 
                    new SQLConstant(project.FileParserRootDirectory), 
                    new SQLConstant(project.DistributeAlerts), 
                    new SQLConstant(project.DistributeReports),
                    new SQLConstant(project.MaxDbNameLength)}
            };
        }

        /// <summary>
        /// Reads the seven columns strictly in column-array order; each local gets a starting value
        /// before being passed by reference to the reader.
        /// </summary>
        private static ProjectDefinition Create(ReaderWrapper rdr)
        {
            var projId = Guid.Empty;
            rdr.GetNextColumnValue(ref projId);
            string name = null;
            rdr.GetNextColumnValue(ref name);
            DateTime lastChanged = DateTime.MinValue;
            rdr.GetNextColumnValue(ref lastChanged);
            string fileParseRoot = null;
            rdr.GetNextColumnValue(ref fileParseRoot);
            bool alerts = false;
            rdr.GetNextColumnValue(ref alerts);
            bool reports = false;
            rdr.GetNextColumnValue(ref reports);
            int dbNameLength = 30;
            rdr.GetNextColumnValue(ref dbNameLength);
            ProjectDefinition project = new ProjectDefinition(projId, name, lastChanged)
            {
                FileParserRootDirectory = string.IsNullOrEmpty(fileParseRoot) ? "C:\\Temp" : fileParseRoot,
                // This layout's one folder is the project's root folder (as the updater's XmlUpdateScript.Version6_0To6_1 moves it).
                ProjectRootDirectory = string.IsNullOrEmpty(fileParseRoot) ? "C:\\Temp" : fileParseRoot,
                DistributeAlerts = alerts,
                DistributeReports = reports,
                MaxDbNameLength = dbNameLength
            };
            return project;
        }
    }
}
