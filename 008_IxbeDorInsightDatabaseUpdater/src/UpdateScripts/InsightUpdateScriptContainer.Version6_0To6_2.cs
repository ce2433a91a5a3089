/*
 * Holds update steps for the 6.0 to 6.2 range; each one's attribute gives its from and to
 * versions, and it runs on the caller's connection and transaction. The steps delete an obsolete
 * settings row, alter the TEMPFILES FILENAME column, and copy each stored custom font into a new
 * font family document. Two nested classes describe the ProfilerSessions and ProfilerQueries
 * tables, choosing defaults and nullability by database type.
 */
using System;
using System.Data;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Helpers;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DatabaseUpdater.Properties;
using log4net;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary>
    /// Contain scripts, which used at the updating.
    /// You can insert your own script into it.
    /// </summary>
    public partial class InsightUpdateScriptContainer : BaseScriptsContainer
    {
        

        [SQLUpdateScript("6.0.0.1193", "6.0.0.1498")]
        public static void RemoveHighAvailabilityEnabledFromSettings(ConnectionInformation information, IDbTransaction transaction)
        {
            // Removes every SETTINGS row whose SETTINGNAME equals HighAvailabilityEnabled; when
            // there is no such row, nothing is deleted.
            SqlDelete sqlDelete = new SqlDelete($"SETTINGS");
            sqlDelete.Where = new SqlMathExpression(new SqlColumn(sqlDelete.From, "SETTINGNAME", DbType.Object, true), SqlOperator.Equal, new SqlConstant("HighAvailabilityEnabled"));
            SqlQueryExecutor.ExecuteNonQuery(information, sqlDelete, transaction, null);
        }

        [SQLUpdateScript("6.1.0.860", "6.1.0.1299")]
        public static void AlterTempFilesTable(ConnectionInformation information, IDbTransaction transaction)
        {
            // Alters the existing FILENAME column to a nullable String; no length is set here.
            var alter = new SqlAlterTable("TEMPFILES", SqlColumnOperation.Alter);
            alter.Columns.Add(new SqlColumn(alter.Table, "FILENAME", DbType.String, true));

            SqlQueryExecutor.ExecuteNonQuery(information,alter, transaction);

        }

        [SQLUpdateScript("6.1.0.1299", "6.2.0.261")]
        public static void DropFontTableAndCreateFontFamily(ConnectionInformation information, IDbTransaction transaction)
        {
            // Each CUSTOMFONTS row becomes a CustomFont with the same Id, Name and Data, wrapped
            // in a FontFamily of its own with a fresh Id and the font's name, so N font rows yield
            // N families.
            SqlSelect select = new SqlSelect("CUSTOMFONTS", new[] { "ID", "NAME", "DATA" });
            using (var repo = new DBRepositoryWraper(information, transaction))
            {
                using (var reader = SqlQueryExecutor.ExecuteReader(information, select))
                {
                    while (reader.Read())
                    {
                        var id = reader.GetTypedGuid(0);
                        var name = reader.GetTypedString(1);
                        var data = reader.GetTypedBinary(2);
                        CustomFont font = new IxbeDor.Insight.DataDefs.CustomFont()
                        {

                            Id = id,
                            Name = name,
                            Data = data
                        };

                        FontFamily family = new IxbeDor.Insight.DataDefs.AuthenticationCore.FontFamily()
                        {
                            Id = Guid.NewGuid(),
                            Name = name,
                            Fonts = new[] { font }
                        };
                        // Saved through the repository bound to the caller's transaction while the
                        // reader is still open.
                        repo.SaveDocument(family);
                    }
                }

                // CUSTOMFONTS stays: the admin storage reads custom fonts from it (029 CustomFontRepository).
            }
        }

        /// <summary>
        /// Describes the ProfilerSessions columns; the constructor picks defaults and nullability
        /// by database type, with MS_SQL_Server as the default.
        /// </summary>
        private sealed class ProfilerSessionsTable
        {
            public SqlTable Table { get; }

            public SqlColumn Id { get; }

            public SqlColumn Name { get; }
            public SqlColumn Description { get; }
            public SqlColumn User { get; }
            public SqlColumn Started { get; }
            public SqlColumn Ended { get; }

            public ProfilerSessionsTable(EDatabaseType databaseType = EDatabaseType.MS_SQL_Server)
            {
                // For MySql5, Id and Started get no default expression; every other type defaults
                // them to a new GUID and the current date and time.
                SqlFunction idExpression = databaseType != EDatabaseType.MySql5 ? SqlExtensions.CreateGuid() : null;
                SqlFunction startedExpression = databaseType != EDatabaseType.MySql5 ? SqlExtensions.CurrentDateTime() : null;
                // Name, Description and User are nullable only for SQLite and MS_SQL_Server; on
                // other types they are NOT NULL with an empty-string default. Example: MySql5
                // gives a required Name of length 60 and no GUID default on Id.
                bool isNull = databaseType == EDatabaseType.SQLite || databaseType == EDatabaseType.MS_SQL_Server;

                Table = new SqlTable("ProfilerSessions", null);
                Id = new SqlColumn(Table, "ProfilerSessionId", DbType.Guid, false, idExpression);
                Name = new SqlColumn(Table, "Name", DbType.String, isNull, (object) string.Empty) {Length = 60};
                Description = new SqlColumn(Table, "Description", DbType.String, isNull, (object) string.Empty) {Length = 255};
                User = new SqlColumn(Table, "User", DbType.String, isNull, (object) string.Empty) {Length = 255};
                Started = new SqlColumn(Table, "Started", DbType.DateTime2, false, startedExpression);
                // Ended is nullable for every database type, unlike Started.
                Ended = new SqlColumn(Table, "Ended", DbType.DateTime2, true);
            }
        }

        /// <summary>
        /// Every column here is NOT NULL, and only Id's default depends on the database type,
        /// chosen as in ProfilerSessionsTable.
        /// </summary>
        private sealed class ProfilerQueriesTable
        {
            public SqlTable Table { get; }

            public SqlColumn Id { get; }
            public SqlColumn SessionId { get; }
            public SqlColumn ProjectId { get; }
            public SqlColumn ProjectName { get; }
            public SqlColumn Query { get; }
            public SqlColumn ExecutionTime { get; }

            public ProfilerQueriesTable(EDatabaseType databaseType = EDatabaseType.MS_SQL_Server)
            {
                SqlFunction idExpression = databaseType != EDatabaseType.MySql5 ? SqlExtensions.CreateGuid() : null;

                Table = new SqlTable("ProfilerQueries", null);
                Id = new SqlColumn(Table, "ProfilerQueryId", DbType.Guid, false, idExpression);
                // Uses the same column name and Guid type as the session table's Id, tying each
                // query row to a session.
                SessionId = new SqlColumn(Table, "ProfilerSessionId", DbType.Guid, false);
                ProjectId = new SqlColumn(Table, "ProjectId", DbType.Guid, false);
                ProjectName = new SqlColumn(Table, "ProjectName", DbType.String, false, (object) string.Empty) {Length = 255};
                Query = new SqlColumn(Table, "Query", DbType.Xml, false);
                ExecutionTime = new SqlColumn(Table, "ExecutionTime", DbType.Int32, false);
            }
        }

        private static readonly XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XName _xsiType = _xsi + "type";
    }
}
