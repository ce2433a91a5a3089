/*
 * Database upgrade steps, each tagged with a from/to version pair by SQLUpdateScript, where each
 * step's target version is the next step's source, so together they chain from 5.1.110464 up to
 * 5.3.0.243. Every step receives the main database's connection information and an open
 * transaction, and most build one or more SQL objects (create table, alter table, index, update)
 * and run them through SqlQueryExecutor. Two steps also reach the per-project databases returned
 * by GetProjectConnections. Failures in the document-rights step are written to _logger rather
 * than thrown.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.Storage;
using Microsoft.SqlServer.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections.Concurrent;
using log4net;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
  public partial class InsightUpdateScriptContainer : BaseScriptsContainer
  {
    #region preprocessor_database_updater.xml updaters

    [SQLUpdateScript("5.1.110464", "5.2.0.221")]
    public void CreateQueryProfilerTables2(ConnectionInformation connectionInformation, IDbTransaction transaction)
    {
      // Shared helper that builds a single-column index and runs it on the captured connection and
      // transaction, so every index in this step goes through the same transaction as the table
      // creation.
      Action<string, SqlColumn, bool, bool> createIndex = delegate (string indexName, SqlColumn column, bool unique, bool clustered)
      {
        var q = new SqlCreateIndex(indexName, column.Table) { Columns = { column }, IsUnique = unique, IsClustered = clustered };
        SqlQueryExecutor.ExecuteNonQuery(connectionInformation, q, transaction);
      };

      var ptbl = new ProfilerSessionsTable(connectionInformation.DatabaseType);
      // Each table is created before its indexes because each index is built from the column's own
      // Table reference.
      var createPT = new SqlCreateTable(ptbl.Table, true, ptbl.Id, ptbl.Name, ptbl.Description, ptbl.User, ptbl.Started, ptbl.Ended);
      SqlQueryExecutor.ExecuteNonQuery(connectionInformation, createPT, transaction);

      // On the sessions table the primary key index is both unique and clustered.
      createIndex("PK_ProfilerSessions", ptbl.Id, true, true);
      createIndex("IX_ProfilerSessions_Started", ptbl.Started, false, false);
      createIndex("IX_ProfilerSessions_Ended", ptbl.Ended, false, false);

      var qtbl = new ProfilerQueriesTable(connectionInformation.DatabaseType);
      var createQT = new SqlCreateTable(qtbl.Table, true, qtbl.Id, qtbl.SessionId, qtbl.ProjectId,
        qtbl.ProjectName, qtbl.Query, qtbl.ExecutionTime);
      SqlQueryExecutor.ExecuteNonQuery(connectionInformation, createQT, transaction);

      // Here the primary key index is unique but non-clustered, and the clustered index goes on
      // SessionId instead. A table can hold only one clustered index, so query rows end up
      // physically grouped by their session.
      createIndex("PK_ProfilerQueries", qtbl.Id, true, false);
      createIndex("IX_ProfilerQueries_SessionId", qtbl.SessionId, false, true);
      createIndex("IX_ProfilerQueries_ProjectId", qtbl.ProjectId, false, false);
      createIndex("IX_ProfilerQueries_ProjectName", qtbl.ProjectName, false, false);
      createIndex("IX_ProfilerQueries_ExecTime", qtbl.ExecutionTime, false, false);
    }

    [SQLUpdateScript("5.2.0.221", "5.2.0.222")]
    public void AddCustomFontsTable(ConnectionInformation connectionInformation, IDbTransaction transaction)
    {
      var createQuery = new SqlCreateTable("CUSTOMFONTS");
      createQuery.AddColumn("ID", DbType.Guid, false);
      createQuery.AddColumn("NAME", DbType.String, false);
      createQuery.AddColumn("DATA", DbType.Binary, false);
      SqlQueryExecutor.ExecuteNonQuery(connectionInformation, createQuery, transaction);
    }

    /// <summary>
    /// Grants every role right value 1 on each non-View document of every project database. Role
    /// ids come from the main database, documents from each project database, and all rows are
    /// collected into one fast insert that runs once after all projects are read.
    /// </summary>
    [SQLUpdateScript("5.2.0.222", "5.2.0.870")]
    public void AddDocumentAccessRights(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
    {
      var roles = new List<Guid>();

      using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, new SqlSelect("ROLES", "ROLEID")))
      {
        while (reader.ReadAndResetColumnIndex())
        {
          roles.Add(reader.GetGuid(0));
        }
      }

      var insert = new SqlFastInsert("ROLEACCESSRIGHTS", false);
      insert.AddColumn(new SqlColumn(insert.Table, "ROLEID", DbType.Guid, true));
      insert.AddColumn(new SqlColumn(insert.Table, "COMPONENTID", DbType.String, true));
      insert.AddColumn(new SqlColumn(insert.Table, "RIGHT", DbType.Int32, true));

      foreach (var project in GetProjectConnections(aConnectionInformation, aTransaction))
      {
        // Projects whose database is missing are logged and skipped, so one absent database does
        // not stop the rest.
        if (!ConnectionManager.IsDatabaseExists(project.Value))
        {
          _logger.Error($"Cann't read for the project '{project.Key}' - data base is not exist");

          continue;
        }

        try
        {
          var select = new SqlSelect("TBLDOCUMENT", "DOCUMENTID", "DOCUMENTCATEGORY", "PARENTID");
          // Documents whose category is "View" are excluded from the grant entirely.
          select.Where = SqlOperator.GetNotIn(new SqlColumn(select.From, "DOCUMENTCATEGORY"), new[] { "View" }).ToSqlMath();

          // Maps document id to (parent id, category). A null parent becomes Guid.Empty, and
          // because the indexer is used, a repeated id keeps only its last row.
          var documents = new Dictionary<Guid, Pair<Guid, string>>();

          using (var reader = SqlQueryExecutor.ExecuteReader(project.Value, select))
          {
            while (reader.ReadAndResetColumnIndex())
            {
              documents[reader.GetGuid(0)] = new Pair<Guid, string>(reader.GetTypedNullableGuid(2) ?? Guid.Empty, reader.GetString(1));
            }
          }

          foreach (var role in roles)
          {
            foreach (var document in documents)
            {
              // Only folders are filtered through AddFolder; every other document always gets a
              // row for each role.
              if (document.Value.Second == "Folder" && !AddFolder(documents, document.Key))
              {
                continue;
              }

              // The component id combines the project id and the document id. Rows per project are
              // roles times qualifying documents: with 3 roles and 10 documents of which 2 folders
              // fail AddFolder, 3 × 8 = 24 rows are added.
              insert.AddRow(role, AccessRightsHelper.GenerateId(project.Key.ToString(), document.Key.ToString()), 1);
            }
          }
        }
        catch (Exception ex)
        {
          // A failure while reading one project is logged, and rows already added for earlier
          // projects stay in the insert.
          _logger.Error($"Cann't read documents for the project '{project.Key}'", ex);
        }
      }

      try
      {
        // The batch runs once for all projects. A failure is logged and not rethrown, so the
        // upgrade step still returns normally.
        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, insert);
      }
      catch (Exception ex)
      {
        _logger.Error($"Cann't update document rights", ex);
      }
    }

    /// <summary>
    /// Walks up the parent chain recursively through ids that are keys in documents. When it
    /// reaches an id that is not a key, it returns true unless that id is one of the two fixed
    /// GUIDs. Example: folder A has parent B, and B has parent Guid.Empty. AddFolder(A) calls
    /// AddFolder(B), which calls AddFolder(Guid.Empty); Guid.Empty is not a key and matches neither
    /// fixed id, so the result is true. If B's parent were one of the fixed ids, A would get no
    /// rows.
    /// </summary>
    private bool AddFolder(Dictionary<Guid, Pair<Guid, string>> documents, Guid id)
    {
      Pair<Guid, string> document;

      if (!documents.TryGetValue(id, out document))
      {
        return id != new Guid("{C2A45932-6FC8-49F9-81CD-BF642F52D707}") && id != new Guid("{631E225D-C956-4C5E-84D5-AA33DD7CB40A}");
      }

      return AddFolder(documents, document.First);
    }

    [SQLUpdateScript("5.2.0.870", "5.2.0.900")]
    public void AddWSCallRequestToAlertMessages(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
    {
      var col = new SqlAlterTable("BASEALERTMESSAGES", SqlColumnOperation.Add);
      col.AddColumn("WSCALLREQUEST", DbType.AnsiString).Length = 0;
      SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, col, aTransaction);
    }
    #endregion

    #region release 5.2

    [SQLUpdateScript("5.2.0.900", "5.2.0.997")]
    public void AddTemplateToAlertMessages(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
    {
      var col = new SqlAlterTable("BASEALERTMESSAGES", SqlColumnOperation.Add);
      col.AddColumn("TEMPLATE", DbType.AnsiString).Length = 0;
      SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, col, aTransaction);

      // The update has no Where clause, so every existing alert message receives the same default
      // HTML template. The bracketed names are placeholders in that template.
      var query = new SqlUpdate("BASEALERTMESSAGES");
      query.AddColumn("TEMPLATE", new SqlConstant(@"<p><span>You have an alert message notification.</span></p><p><span>Alert Message: [Title]</span></p><p><span>Status: [Status]</span></p><p><span>Description: [Description]</span></p><p><span>URL: [MessageUrl]</span></p><p><span>Viewer URL: [ViewerUrl]</span></p><p><span>Details: [Details]</span></p>"));
      SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, query, aTransaction);
    }
    #endregion
    #region release 5.3

    [SQLUpdateScript("5.2.0.997", "5.2.0.1061")]
    public void AddMaxDbNameLengthColumnToProjectTable(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
    {
      var q = new SqlAlterTable("PROJECTS", SqlColumnOperation.Add);
      q.AddColumn("MAXDBNAMELENGTH", DbType.Int32);
      SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, q, aTransaction);
    }

    [SQLUpdateScript("5.2.0.1061", "5.2.0.1335")]
    public void AddServersTable(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
    {
      // Server name plus last-update time.
      var createQuery = new SqlCreateTable("SERVERS", true);
      createQuery.AddColumn("SERVER", DbType.AnsiString);
      createQuery.AddColumn("LASTUPDATE", DbType.DateTime);
      SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, createQuery, aTransaction);
    }

    [SQLUpdateScript("5.2.0.1335", "5.2.0.1336")]
    public void AddFilesTable(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
    {
      // Stores uploaded file content with its date, content type, name and extension.
      var createQuery = new SqlCreateTable("TEMPFILES", true);
      createQuery.AddColumn("ID", DbType.Guid);
      createQuery.AddColumn("DATA", DbType.Binary);
      createQuery.AddColumn("DATE", DbType.DateTime);
      createQuery.AddColumn("CONTENTTYPE", DbType.AnsiString);
      createQuery.AddColumn("FILENAME", DbType.AnsiString);
      createQuery.AddColumn("FILEEXT", DbType.AnsiString);
      SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, createQuery, aTransaction);
    }

    [SQLUpdateScript("5.2.0.1336", "5.2.0.1337")]
    public void AddDataLoadTable(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
    {
      var createQuery = new SqlCreateTable("DATALOAD", true);
      createQuery.AddColumn("PROJECTID", DbType.Guid);
      createQuery.AddColumn("DATALOADTIME", DbType.DateTime);
      SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, createQuery, aTransaction);
    }

    /// <summary>
    /// Finds project connections whose CONNECTIONID equals their PROJECTID and gives each one a
    /// freshly generated id. The new id is written to PROJECTDBCONNECTIONS and to the SOURCEID
    /// columns of MAPPINGRULES, FILTERS and ROLES that pointed at the old id.
    /// </summary>
    [SQLUpdateScript("5.2.0.1337", "5.2.0.1376")]
    public void ChangeProjectConnectionId(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
    {
      var selectQuery = new SqlSelect("PROJECTDBCONNECTIONS", "CONNECTIONID");
      selectQuery.Where = new SqlMathExpression(new SqlColumn(selectQuery.From, "CONNECTIONID"), SqlOperator.Equal, new SqlColumn(selectQuery.From, "PROJECTID"));

      var ids = new List<string>();

      // All matching ids are read into a list first, and the reader is closed before any update
      // runs on the same connection.
      using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, selectQuery))
      {
        while (reader.Read())
        {
          ids.Add(reader.GetValue(0).ToString());
        }
      }

      // The four update statements are built once and share these two parameter objects, so
      // setting the values once per id feeds all four.
      SqlParam currentId = new SqlParam(DbType.Guid);

      var newId = new SqlParam(DbType.Guid);

      var pdbc = new SqlUpdate("PROJECTDBCONNECTIONS");
      pdbc.AddColumn(new SqlColumn(pdbc.Table, "CONNECTIONID"), newId);
      pdbc.Where = new SqlMathExpression(new SqlColumn(pdbc.Table, "CONNECTIONID"), SqlOperator.Equal, currentId);

      var mr = new SqlUpdate("MAPPINGRULES");
      mr.AddColumn(new SqlColumn(mr.Table, "SOURCEID"), newId);
      mr.Where = new SqlMathExpression(new SqlColumn(mr.Table, "SOURCEID"), SqlOperator.Equal, currentId);

      var filters = new SqlUpdate("FILTERS");
      filters.AddColumn(new SqlColumn(filters.Table, "SOURCEID"), newId);
      filters.Where = new SqlMathExpression(new SqlColumn(filters.Table, "SOURCEID"), SqlOperator.Equal, currentId);

      var roles = new SqlUpdate("ROLES");
      roles.AddColumn(new SqlColumn(roles.Table, "SOURCEID"), newId);
      roles.Where = new SqlMathExpression(new SqlColumn(roles.Table, "SOURCEID"), SqlOperator.Equal, currentId);

      foreach (var id in ids)
      {
        currentId.Value = Guid.Parse(id);
        // One new GUID per old id keeps the connection row and every reference to it consistent.
        // For example, if old id X gets Y, all four tables switch from X to Y.
        newId.Value = Guid.NewGuid();

        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, pdbc, aTransaction);
        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, mr, aTransaction);
        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, filters, aTransaction);
        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, roles, aTransaction);
      }
    }

    [SQLUpdateScript("5.2.0.1376", "5.2.0.1777")]
    public void ConvertBooleanColumnsForOracle(ConnectionInformation aConnectionInformation,
      IDbTransaction aTransaction)
    {
      // Only Oracle databases are changed; for any other database type this step does nothing.
      if (aConnectionInformation.DatabaseType != EDatabaseType.Oracle)
      {
        return;
      }
      
      ChangeColumnType(aConnectionInformation, aTransaction, "ALERTOWNERSERVICE", "ISESCALATED", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "BASEALERTMESSAGES", "SENDRECORDDATA", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "DATETIMENAMEDFORMATS", "WITHTIME", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "DRIVERGROUPS", "ISLOCAL", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "FORMATS", "INTERVALFORMAT", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "INSIGHTUSERS", "CANCHANGEPASSWORD", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "INSIGHTUSERS", "ISADMIN", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "LOGINLOGS", "CORRECT", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "MARKERFILTERINGSETTINGS", "USETOPLEVELMARKERS", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "MARKERFILTERINGSETTINGS", "CANCREATE", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "METRICALERTMESSAGES", "ISTOTAL", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "PROJECTS", "DISTRIBUTEALERTS", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "PROJECTS", "DISTRIBUTEREPORTS", DbType.Boolean);
      ChangeColumnType(aConnectionInformation, aTransaction, "TOOLTIPFORMATS", "ISLABELFORMAT", DbType.Boolean);
    }

    [SQLUpdateScript("5.2.0.1777", "5.2.0.3192")]
    public void CreateIndexToSessionTable(ConnectionInformation info, IDbTransaction transaction)
    {
      // Checks the existing index names first, so running this step where I_Sessions already
      // exists on SESSIONS creates nothing.
      var indexes = ConnectionManager.GetAllIndexName(info, transaction);
      if (!indexes.IsIndexExists("SESSIONS", "I_Sessions"))
      {
        var createIndex = new SqlCreateIndex("I_Sessions", "SESSIONS", new[] { "ID" });
        SqlQueryExecutor.ExecuteNonQuery(info, createIndex, transaction);
      }
    }

    [SQLUpdateScript("5.2.0.3192", "5.3.0.243")]
    public void MoveGeoObjectToProject(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
    {
      // Hands the main connection and every project connection to GeoDatabaseUpdater, which sets
      // the geo settings for each project.
      GeoDatabaseUpdater.SetGeoSettingsForProject(aConnectionInformation, GetProjectConnections(aConnectionInformation, aTransaction));
    }
    #endregion
  }
}
