/*
 * Renders a DbType as the column type name of the target DBMS for use inside generated SQL; it
 * carries no parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions
{
    [System.Diagnostics.DebuggerDisplay("{Expression}")]
    public class SQLDBType : ISQLExpression
    {
        public SQLDBType(DbType type)
        {
            Type = type;
        }

        #region ISQLCodeContainer Members

        public string GetSQL(QueryEnvironment environment)
        {
            // DBManager supplies the text for the connection's database type name, with
            // StorageSchemaDefinition.MaxStringLength as the length. The same DbType can therefore
            // render differently per DBMS, and environment and its ConnectionInfo must be set.
            return DBManager.GetCompatibleSQLType(Type, StorageSchemaDefinition.MaxStringLength, null, environment.ConnectionInfo.DatabaseTypeName);
        }

        #endregion

        #region Properties

        public DbType Type { get; private set; }

        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }

        #endregion

        #region Implementation of ISQLCodeContainer

        public string AliasNamePrefix
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetType().Name; }
        }

        #endregion
    }

}
