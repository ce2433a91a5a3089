/*
 * Describes the ProfilerQueries table as SQL layer objects. The constructor builds the table and
 * six columns bound to it, and exposes them as read-only properties for building queries. Only the
 * Id column depends on the database type.
 */
using System.Data;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ProfilerQueriesTable
    {
        public ProfilerQueriesTable(EDatabaseType databaseType = EDatabaseType.MS_SQL_Server)
        {
            // For Oracle, null is passed for Id instead of the GETGUID function; every other
            // database type, including the MS SQL Server default, gets the function.
            var guid = databaseType == EDatabaseType.Oracle ? null : new SQLFunction("GETGUID");

            // The cast selects the constructor overload whose second parameter is a string.
            Table = new SQLTable("ProfilerQueries", (string)null);

            Id = new SQLColumn(Table, "ProfilerQueryId", DbType.Guid, false, guid);
            SessionId = new SQLColumn(Table, "ProfilerSessionId", DbType.Guid, false);
            ProjectId = new SQLColumn(Table, "ProjectId", DbType.Guid, false);
            ProjectName = new SQLColumn(Table, "ProjectName", DbType.String, false, string.Empty) { Length = 255 };
            Query = new SQLColumn(Table, "Query", DbType.Xml, false);
            ExecutionTime = new SQLColumn(Table, "ExecutionTime", DbType.Int32, false);
        }

        public SQLTable Table { get; }

        public SQLColumn Id { get; }

        public SQLColumn SessionId { get; }

        public SQLColumn ProjectId { get; }

        public SQLColumn ProjectName { get; }

        public SQLColumn Query { get; }

        public SQLColumn ExecutionTime { get; }
    }
}
