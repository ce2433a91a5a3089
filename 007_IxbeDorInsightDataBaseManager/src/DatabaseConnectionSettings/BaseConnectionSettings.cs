/*
 * Describes how to connect to a Universe database: which providers it offers, which schema reader
 * it uses, and how DateTime values are handled. A DateTime is turned into date-only text by
 * ConvertToSQLValue, and IsInsertParametersIntoquery returns true for it. UniverseSchema reports
 * one fixed schema name and keeps only rows that are plain tables.
 */
using System;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    public class UniverseConnectionSettings : BaseSqlConnectionSettings
    {
        public UniverseConnectionSettings() : base()
        {
            // The base constructor runs first, so these three providers are added after whatever
            // it adds to the list.
            _supportedproviderNames.Add(DBProvider.UniverseODBCProvider);
            _supportedproviderNames.Add(DBProvider.UniverseOLEDBProvider);
            _supportedproviderNames.Add(DBProvider.DSNProvider);
        }
        public override string Name
        {
            get { return "Universe"; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new UniverseSchema();
        }

        public override EDatabaseType DatabaseType
        {
            get
            {
                return EDatabaseType.Universe;
            }
        }

        public override object ConvertToSQLValue(object value)
        {
            if (value is DateTime)
            {
                // The time of day is dropped, so two DateTime values on the same day produce the
                // same string.
                return ((DateTime)value).ToString("yyyy-MM-dd");
            }
            return value;
        }

        public override bool IsInsertParametersIntoquery(object value)
        {
            // Only DateTime gives true, which matches the one type that ConvertToSQLValue
            // rewrites.
            if(value is DateTime)
            {
                return true;
            }
            return false;
        }

    }

    public class UniverseSchema : DefaultDataBaseSchema
    {
        public override string[] GetDataBaseSchemas(ConnectionInformation information, IDbTransaction transaction)
        {
            // The connection and transaction are ignored, and the same single name is always
            // returned.
            return new[] {   "Default Schema" };
        }
        protected override bool CanAddTable(DataRow row)
        {
            // A row is kept if the metadata has no TABLE_TYPE column, or if its type is exactly
            // "TABLE" (case-sensitive), so views and other types are dropped.
            return !row.Table.Columns.Contains("TABLE_TYPE") || row["TABLE_TYPE"].ToString().Equals("TABLE");
        }
    }
}
