/*
 * Database upgrade steps, each tagged by SQLUpdateScript with a source and target version and run
 * with a caller-supplied connection and transaction. Most build statements through the Sql* object
 * model and run them through SqlQueryExecutor. The steps move the reports directory setting into
 * each project database, copy role rights to the file parser components, recolor theme buttons,
 * delete node documents, drop profiler tables, and add audit, index and scheduler structures. Most
 * ranges chain end to start, though none here goes from 6.0.0.1010 to 6.0.0.1087.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.Common.Repository;
using Microsoft.SqlServer.Types;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class InsightUpdateScriptContainer : BaseScriptsContainer
    {
        #region science script

        /// <summary>
        /// Reads the ReportsTargetDirectory setting before deleting it from SETTINGS, so the value
        /// survives the delete. It then writes the value into the DatabaseInformation table of each
        /// project database whose stored DBVersion is below 5.5.0.1185.
        /// </summary>
        [SQLUpdateScript("5.5.0.650", "5.5.0.1185")]
        public void UpdateFileDirectorySettings(ConnectionInformation info, IDbTransaction transaction)
        {
            SqlSelect queryReportsTargetDirectory = new SqlSelect("SETTINGS");
            queryReportsTargetDirectory.Columns.Add(new SqlColumn(queryReportsTargetDirectory.From, "VALUE"));
            queryReportsTargetDirectory.Where = new SqlMathExpression(new SqlColumn(queryReportsTargetDirectory.From, "SETTINGNAME"), SqlOperator.Equal, new SqlConstant("ReportsTargetDirectory"));
            string reportsTargetDirectory = SqlQueryExecutor.ExecuteScalar(info, queryReportsTargetDirectory, transaction) as string;

            SqlDelete deleteReportsTargetDirectory = new SqlDelete("SETTINGS");
            deleteReportsTargetDirectory.Where = new SqlMathExpression(new SqlColumn(deleteReportsTargetDirectory.From, "SETTINGNAME"), SqlOperator.Equal, new SqlConstant("ReportsTargetDirectory"));
            SqlQueryExecutor.ExecuteNonQuery(info, deleteReportsTargetDirectory, transaction);

            // The default is applied after the delete, so projects still get a value even when the
            // setting was never stored.
            reportsTargetDirectory = reportsTargetDirectory ?? @"c:\temp\Reports\";

            SqlTable projDbConnectionsTable = new SqlTable("PROJECTDBCONNECTIONS", null);
            SqlSelect queryDBProjectInfo = new SqlSelect("PROJECTS");
            queryDBProjectInfo.Columns.Add(new SqlColumn(projDbConnectionsTable, "CONNECTIONSTRING"));
            queryDBProjectInfo.Columns.Add(new SqlColumn(projDbConnectionsTable, "DBTYPE"));
            queryDBProjectInfo.Columns.Add(new SqlColumn(projDbConnectionsTable, "DBPROVIDER"));
            queryDBProjectInfo.Columns.Add(new SqlColumn(queryDBProjectInfo.From, "NAME"));
            queryDBProjectInfo.Columns.Add(new SqlColumn(queryDBProjectInfo.From, "PROJECTID"));
            queryDBProjectInfo.JoinedTables.Add(new SqlJoin(SqlJoinType.Left, projDbConnectionsTable,
                new SqlMathExpression(
                    new SqlColumn(queryDBProjectInfo.From, "PROJECTID"), SqlOperator.Equal, new SqlColumn(projDbConnectionsTable, "PROJECTID")), false));

            // All project rows are gathered, and the reader is disposed, before any further
            // statement runs on the main transaction.
            List<Tuple<ConnectionInformation, string>> projDBInformation = new List<Tuple<ConnectionInformation, string>>();
            
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(info, queryDBProjectInfo, transaction))
            {
                while (reader.Read())
                {
                    string encryptedConnectionString = reader.GetValue(0) as string;
                    string dbType = reader.GetValue(1) as string;
                    string dbProvider = reader.GetValue(2) as string;
                    string projName = reader.GetValue(3) as string;
                    object projId = reader.GetValue(4);

                    // Skips rows with an empty connection string and rows whose project id is not
                    // a GUID or is the empty GUID.
                    if (string.IsNullOrEmpty(encryptedConnectionString) || !Guid.TryParse(projId.ToString(), out Guid prId) || prId == Guid.Empty)
                        continue;

                    // A null type, provider or name becomes an empty string, and the connection
                    // string is passed through still encrypted via CryptedConnectionString.
                    projDBInformation.Add(new Tuple<ConnectionInformation, string>(new ConnectionInformation(dbType ?? "", dbProvider ?? "", "") { CryptedConnectionString = encryptedConnectionString }, projName ?? ""));
                }
            }
            
            SqlAlterTable dropFileParserSampleDirectory = new SqlAlterTable("PROJECTS", SqlColumnOperation.Drop, "FILEPARSERSAMPLEDIRECTORY");
            SqlQueryExecutor.ExecuteNonQuery(info, dropFileParserSampleDirectory, transaction);
            
            SqlDelete deleteFromDbInfo = new SqlDelete("DatabaseInformation");
            deleteFromDbInfo.Where = new SqlMathExpression(new SqlColumn(deleteFromDbInfo.From, "Name"), SqlOperator.Equal, new SqlConstant("reportsTargetDirectory"));

            SqlInsert insertDbInfo = new SqlInsert("DatabaseInformation", new[] { "Name", "Value" });
            SqlSelect selectDbVersion = new SqlSelect("DatabaseInformation", new[] { "Value" });

            selectDbVersion.Where = new SqlMathExpression(new SqlColumn(selectDbVersion.From, "Name"), SqlOperator.Equal, new SqlConstant("DBVersion"));

            // Each project gets its own connection and its own retried transaction. Any exception,
            // such as an unreachable database, is logged as a warning with the project name, and
            // the loop moves on to the next project.
            foreach (Tuple<ConnectionInformation, string> _tpl in projDBInformation)
            {
                ConnectionInformation projConnectionInfo = _tpl.Item1;

                try
                {
                    using (IDbConnection projConnection = ConnectionManager.GetDBConnection(projConnectionInfo))
                    {
                        SqlQueryExecutor.Retry(projConnectionInfo, projTransaction =>
                        {
                            if (Version.TryParse(SqlQueryExecutor.ExecuteScalar(projConnectionInfo, selectDbVersion, projConnection, projTransaction) as string, out Version ver) && ver < new Version("5.5.0.1185"))
                            {
                                // Deleting before inserting means a leftover
                                // reportsTargetDirectory row is replaced rather than duplicated.
                                SqlQueryExecutor.ExecuteNonQuery(projConnectionInfo, deleteFromDbInfo, projTransaction);

                                insertDbInfo.Values.Clear();
                                insertDbInfo.AddValue("reportsTargetDirectory");
                                insertDbInfo.AddValue(reportsTargetDirectory);
                                SqlQueryExecutor.ExecuteNonQuery(projConnectionInfo, insertDbInfo, projTransaction);
                                
                                projTransaction.Commit();
                            }
                        }, projConnection);
                    }
                }
                catch (Exception _ex)
                {
                    _logger.Warn($"UpdateFileDirectorySettings:Can't connect to meta database, ProjectName='{_tpl.Item2}'", _ex);
                }
            }
        }

        /// <summary>
        /// For every distinct role and right pair held on the FileProviderItem component, grants
        /// the same right on each entry of FileParserComponents. A role holding rights 1 and 2,
        /// with three parser components, yields six new rows.
        /// </summary>
        [SQLUpdateScript("5.5.0.1185", "5.5.0.1201")]
        public void UpdateFileParserAplicationRights(ConnectionInformation connectionInformation, IDbTransaction transaction)
        {
            SqlSelect selectRolesWithAllRights = new SqlSelect("ROLEACCESSRIGHTS");
            selectRolesWithAllRights.Columns.Add(new SqlColumn(selectRolesWithAllRights.From, "ROLEID"));
            selectRolesWithAllRights.Columns.Add(new SqlColumn(selectRolesWithAllRights.From, "RIGHT"));

            // Distinct stops the same role and right pair from being inserted twice per component.
            selectRolesWithAllRights.Distinct = true;

            selectRolesWithAllRights.Where =
                new SqlMathExpression(
                    new SqlColumn(selectRolesWithAllRights.From, "COMPONENTID"),
                    SqlOperator.Equal,
                    new SqlConstant(InsightXmlUpdateScript.FileProviderItem));

            // Rows are buffered in the fast insert while the reader runs and are only sent once
            // the reader is closed.
            SqlFastInsert fastInsert = new SqlFastInsert("ROLEACCESSRIGHTS");
            fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "ROLEID", DbType.Guid));
            fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "COMPONENTID", DbType.String));
            fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "RIGHT", DbType.Int32));

            using (ReaderWrapper wr = SqlQueryExecutor.ExecuteReader(connectionInformation, selectRolesWithAllRights, transaction))
            {
                while (wr.Read())
                {
                    Guid roleId = wr.GetGuid(0);
                    int right = wr.GetInt32(1);

                    InsightXmlUpdateScript.FileParserComponents.ForEach(component =>
                    {
                        fastInsert.AddRow(roleId, component, right);
                    });
                }
            }

            // Runs after the reader is disposed, passing null for both trailing arguments instead
            // of the supplied transaction.
            SqlQueryExecutor.ExecuteNonQuery(connectionInformation, fastInsert, null, null);
        }

        /// <summary>
        /// In every dashboard theme, changes the font color of the two named multiselection button
        /// styles from #ffffffff to #ff555555, and leaves any other color unchanged.
        /// </summary>
        [SQLUpdateScript("5.5.0.1201", "5.5.0.1792")]
        public void ChangeColorForMultiselectionButton(ConnectionInformation info, IDbTransaction transaction)
        {
            Action<XElementWrap> multiselectionButtonStyleModifier = node =>
            {
                node
                    .First("Styles")
                    .Where("BaseStyle")
                    .Where(w => w.First("Name").GetValue("") == "Multiselection OFF button style" || w.First("Name").GetValue("") == "Multiselection ON button style")
                    .First("Font")
                    .First("Color")
                    .Where(w => w.GetValue("").ToLower() == "#ffffffff")
                    .Update("#ff555555");
            };

            List<DocumentContainer> data = new List<DocumentContainer>();

            using (IDataReader wr = SqlQueryExecutor.ExecuteReader(info, new SqlSelect("DASHBOARDTHEMES", new string[] { "ID", "DATA" }), transaction))
            {
                while (wr.Read())
                {
                    // A row whose id is not a GUID or whose data is not a byte array is logged and
                    // skipped, and the remaining themes still load.
                    try
                    {
                        Guid id = new Guid(wr.GetValue(0).ToString());
                        byte[] xmlDoc = (byte[])wr.GetValue(1);

                        data.Add(new DocumentContainer(new DocumentDescriptor(id, ""), xmlDoc));
                    }
                    catch (Exception _ex)
                    {
                        _logger.Error("Could not read theme.", _ex);
                    }
                }
            }

            // Applies the modifier to every loaded document; each container's IsDataChanged then
            // shows whether anything matched.
            XElementWrap.Update(data, multiselectionButtonStyleModifier);

            foreach (DocumentContainer doc in data)
            {
                // Only themes that were actually modified are written back, each with its own
                // UPDATE keyed by ID.
                if (doc.IsDataChanged)
                {
                    SqlUpdate update = new SqlUpdate("DASHBOARDTHEMES");
                    update.AddColumn("DATA", new SqlParam(DbType.Binary, doc.Data));
                    update.Where = new SqlMathExpression(new SqlColumn(update.Table, "ID"), SqlOperator.Equal, new SqlConstant(doc.Id));

                    SqlQueryExecutor.ExecuteNonQuery(info, update, transaction);
                }
            }
        }


        #endregion

        #region IG science

        /// <summary>
        /// Deletes every TBLDOCUMENT row whose DOCUMENTCATEGORY is one of the three listed
        /// categories, in a single IN condition.
        /// </summary>
        [SQLUpdateScript("5.5.0.1792", "6.0.0.410")]
        public void RemoveNodeDocument(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            SqlDelete nodeDocumentsDeleteQuery = new SqlDelete("TBLDOCUMENT");
            nodeDocumentsDeleteQuery.Where.Items.Add(
                SqlOperator.GetIn(
                    new SqlColumn(nodeDocumentsDeleteQuery.From, "DOCUMENTCATEGORY"),
                    new[] { "Map-aggregation", "Node", "Node object plan" }));

            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, nodeDocumentsDeleteQuery, aTransaction);
        }

        /// <summary>
        /// Drops both profiler tables with no existence check, unlike the audit step below.
        /// </summary>
        [SQLUpdateScript("6.0.0.410", "6.0.0.684")]
        public void RemoveProfilerTables(ConnectionInformation connectionInformation, IDbTransaction transaction)
        {
            SqlQueryExecutor.ExecuteNonQuery(connectionInformation, new SqlDropTable("ProfilerSessions"), transaction);
            SqlQueryExecutor.ExecuteNonQuery(connectionInformation, new SqlDropTable("ProfilerQueries"), transaction);
        }

        /// <summary>
        /// Passes the whole move to AdminDocumentMover, inside the same transaction.
        /// </summary>
        [SQLUpdateScript("6.0.0.684", "6.0.0.700")]
        public void MoveDocumentToXML(ConnectionInformation information, IDbTransaction transaction)
        {
            new AdminDocumentMover().Move(information, transaction);
        }

        [SQLUpdateScript("6.0.0.700", "6.0.0.924")]
        public void AddAuditTable(ConnectionInformation information, IDbTransaction transaction)
        {
            // The existence check lets this step run again without failing when AUDITDATA is
            // already present.
            if (!ConnectionManager.IsTableExist(information, "AUDITDATA", transaction))
            {
                SqlCreateTable table = new SqlCreateTable("AUDITDATA", false);
                table.AddColumn("DATE", DbType.DateTime);
                table.AddColumn("USERID", DbType.String, 255);
                table.AddColumn("DOCUMENTCATEGORY", DbType.String, 500);

                table.AddColumn("OPERATIONTYPE", DbType.String, 500);
                table.AddColumn("TRANSACTIONID", DbType.String, 500);
                table.AddColumn("ADDITIONALINFO", DbType.String, 500);

                table.AddColumn("USERNAME", DbType.String, 500);
                table.AddColumn("DOCUMENTNAME", DbType.String, 500);

                SqlQueryExecutor.ExecuteNonQuery(information, table, transaction);
            }
        }

        [SQLUpdateScript("6.0.0.924", "6.0.0.926")]
        public void AddIdexesForMetaDBTables(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Creates an index only when no index of that name exists on the table, and returns
            // whether it created one; the callers below ignore that result.
            Func<SqlCreateIndex, bool> executeIfNotExists =
                ciQuery =>
                {
                    if (!ConnectionManager.IsIndexExists(aConnectionInformation, ciQuery.Table.Name, ciQuery.IndexName,
                        aTransaction))
                    {
                        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, ciQuery, aTransaction);
                        return true;
                    }
                    return false;
                };

            executeIfNotExists(new SqlCreateIndex("IX_TBLDOCATTR_DocumentID", "TBLDOCUMENTATTRIBUTES",
                "DOCUMENTID"));
            executeIfNotExists(new SqlCreateIndex("IX_TBLDOCREFS_DOCUMENTID", "TBLDOCUMENTREFERENCES",
                "DOCUMENTID"));

            // On databases other than SQLite, changes USEDINDOCUMENTID on TBLDOCUMENTREFERENCES to
            // a GUID column using an Alter operation; SQLite skips this step.
            if (aConnectionInformation.DatabaseType != EDatabaseType.SQLite)
            {
                SqlAlterTable addUsedInDocumentIdToTblDocumentReferences =
                    new SqlAlterTable("TBLDOCUMENTREFERENCES", SqlColumnOperation.Alter);
                addUsedInDocumentIdToTblDocumentReferences.Columns.Add(
                    new SqlColumn(addUsedInDocumentIdToTblDocumentReferences.Table, "USEDINDOCUMENTID",
                        DbType.Guid));
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, addUsedInDocumentIdToTblDocumentReferences,
                    aTransaction);
            }

            // Comes after the column change so the index is built over the column's final type.
            executeIfNotExists(new SqlCreateIndex("IX_TBLDOCREFS_USEDINDOCUMENTID", "TBLDOCUMENTREFERENCES",
                "USEDINDOCUMENTID"));
        }

        /// <summary>
        /// Adds one GlobalDriverGroup document under the fixed default group id, with a name chosen
        /// not to clash with any existing group.
        /// </summary>
        [SQLUpdateScript("6.0.0.926", "6.0.0.1010")]
        public void AddDefaultGlobalGroup(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            DBVersionDescriptor versionDescriptor = new DBVersionDescriptor();
            versionDescriptor.Categories = new string[] { "GlobalDriverGroup" };
            // Collects the distinct container names of the existing GlobalDriverGroup documents
            // returned by prefix, for the clash check below.
            HashSet<string> groupNames = prefix(aConnectionInformation, aTransaction, versionDescriptor).Select(group => group.Container.Name).Distinct().ToHashSet();
            int suffix = 1;
            string groupName = "Default Global Group";
            // If "Default Global Group" and "Default Global Group (1)" both exist, the loop tries
            // " (1)" and then " (2)", and ends with "Default Global Group (2)".
            while (groupNames.Contains(groupName))
            {
                groupName = String.Format("{0} ({1})", "Default Global Group", suffix++);
            }
            // The same constant id and chosen name go into both the descriptor and the serialized
            // group, which is marked non-local.
            DocumentContainer groupContainer = new DocumentContainer(new DocumentDescriptor(Constants.DefaultGlobalGroupId, "GlobalDriverGroup", groupName, true),
                TypeConversion.Serialize(new IxbeDor.Insight.DataDefs.AuthenticationCore.GlobalDriverGroup { Id = Constants.DefaultGlobalGroupId, Name = groupName, IsLocal = false }, true));
            // Hands the new container to postfix, inside the same transaction as the name lookup.
            postfix(aConnectionInformation, aTransaction, new List<XMLContainer> { new XMLContainer(groupContainer) });
        }

        /// <summary>
        /// Creates the Schedulers table and an index on Id, with no check for an existing table or
        /// index. The string lengths are set on the column objects that AddColumn returns.
        /// </summary>
        [SQLUpdateScript("6.0.0.1087", "6.0.0.1121")]
        public static void CreateSchedulersTable(ConnectionInformation information, IDbTransaction transaction)
        {
            SqlCreateTable query = new SqlCreateTable("Schedulers", false);
            query.AddColumn("Id", DbType.String).Length = 250;
            query.AddColumn("Host", DbType.String).Length = 250;
            query.AddColumn("Port", DbType.Int32);
            query.AddColumn("Mode", DbType.String).Length = 10;
            query.AddColumn("TenantId", DbType.String).Length = 250;
            query.AddColumn("CurrentTime", DbType.Int64);
            SqlQueryExecutor.ExecuteNonQuery(information, query, transaction);
            SqlCreateIndex indexQuery = new SqlCreateIndex("SchedulersId_Index", "Schedulers", new[] { "Id" });
            SqlQueryExecutor.ExecuteNonQuery(information, indexQuery, transaction);
        }
        
        [SQLUpdateScript("6.0.0.1121", "6.0.0.1193")]
        public static void UpdateSchedulerstable(ConnectionInformation information, IDbTransaction transaction)
        {
            // CurrentTime is dropped and then added again as DateTime instead of being changed in
            // place, so any values it held are not carried over. The State column is added in the
            // same statement.
            SqlAlterTable query2 = new SqlAlterTable("Schedulers", SqlColumnOperation.Drop);
            query2.AddColumn("CurrentTime");
            SqlQueryExecutor.ExecuteNonQuery(information, query2, transaction);
            SqlAlterTable query3 = new SqlAlterTable("Schedulers", SqlColumnOperation.Add);
            query3.AddColumn("CurrentTime", DbType.DateTime);
            query3.AddColumn("State", DbType.String).Length = 10;
            SqlQueryExecutor.ExecuteNonQuery(information, query3, transaction);
        }
        #endregion
    }
}
