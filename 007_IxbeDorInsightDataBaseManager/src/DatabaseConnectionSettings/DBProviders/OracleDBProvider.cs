/*
 * Base for Oracle providers. Each connection comes from the subclass's GetOracleConnection and is
 * wrapped in WrappedOracleDBConnection together with this provider. Subclasses also supply
 * GetNumberValue for reading numeric columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.WrappersForOracle;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    public abstract class OracleDBProvider : DBProvider
    {
        public override IDbConnection GetConnection(ConnectionInformation info)
        {
            return new WrappedOracleDBConnection(GetOracleConnection(info), this);
        }

        protected abstract IDbConnection GetOracleConnection(ConnectionInformation information);

        public abstract object GetNumberValue(IDataReader reader, int i);

        public override string CreateConnectionString(ConnectionInformation information, string newDbName)
        {
            // The clone receives the rebuilt string, so the caller's information object keeps its
            // own connection string.
            ConnectionInformation newInformation = information.Clone();
            if (!String.IsNullOrEmpty(newDbName))
            {
                Dictionary<string, string> parameters = ConnectionManager.ParseConnectionString(information);
                // The new name goes into the User entry. For example, a newDbName of "SALES"
                // rebuilds the string with User set to SALES and the host and password unchanged.
                parameters["User"] = newDbName;
                newInformation.ConnectionString = DBManager.ConstructConnectionString(newInformation, parameters);
                return newInformation.ConnectionString;
            }
            // A null or empty newDbName returns the current string unchanged.
            return information.ConnectionString;
        }
    }
}
