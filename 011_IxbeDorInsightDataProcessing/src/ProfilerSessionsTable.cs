/*
 * Describes the ProfilerSessions table as column objects for building SQL commands, with
 * differences per database type. Id and Started get server-side default functions on every type
 * except MySql5. The Name, Description and User columns take a flag that changes only for
 * MS_SQL_Server and MicrosoftAzure.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System.Data;

    using IxbeDor.Insight.DBCore.SQLLayer;
    using IxbeDor.Insight.DBCore;

    public sealed class ProfilerSessionsTable
    {
        public ProfilerSessionsTable(EDatabaseType databaseType = EDatabaseType.MicrosoftAzure)
        {
            const string tableName = "ProfilerSessions";
            // MySQL gets no server-side defaults for id and start time, so inserts must supply
            // both, as StartSession does.
            var idDefault = databaseType != EDatabaseType.MySql5 ? new SQLFunction("GETGUID") : null;
            var startedDefault = databaseType != EDatabaseType.MySql5 ? new SQLFunction("CURRENT_DATETIME") : null;
            // It fills the same SQLColumn argument that is false for Id and Started and true for
            // Ended; each string column also gets string.Empty as its fifth argument.
            var nonNullString = databaseType == EDatabaseType.MS_SQL_Server || databaseType == EDatabaseType.MicrosoftAzure;

            this.Table = new SQLTable(tableName);

            this.Id = new SQLColumn(this.Table, "ProfilerSessionId", DbType.Guid, false, defaultValue: idDefault);
            // Name is capped at 60 characters, Description and User at 255.
            this.Name = new SQLColumn(this.Table, "Name", DbType.String, nonNullString, string.Empty) { Length = 60 };
            this.Description = new SQLColumn(this.Table, "Description", DbType.String, nonNullString, string.Empty) { Length = 255 };
            this.User = new SQLColumn(this.Table, "User", DbType.String, nonNullString, string.Empty) { Length = 255 };
            this.Started = new SQLColumn(this.Table, "Started", DbType.DateTime2, false, defaultValue: startedDefault);
            this.Ended = new SQLColumn(this.Table, "Ended", DbType.DateTime2, true);
        }
        
        public SQLTable Table { get; }
        public SQLColumn Id { get; }
        public SQLColumn Name { get; }
        public SQLColumn Description { get; }
        public SQLColumn User { get; }
        public SQLColumn Started { get; }
        public SQLColumn Ended { get; }
    }
}
