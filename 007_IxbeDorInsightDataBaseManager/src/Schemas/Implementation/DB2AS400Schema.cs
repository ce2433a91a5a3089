using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    /// DB2 for AS/400 specific schema.
    /// </summary>
    public class DB2AS400Schema : DB2Schema
    {
        /// <summary>
        /// Catalog queries read the SYSIBM.TABLES, VIEWS and COLUMNS views with TABLE_SCHEMA and
        /// TABLE_NAME columns, unlike the SYS-prefixed catalog used by the DB2 base class.
        /// </summary>
        private const string _tableListQuery = @"SELECT TABLE_SCHEMA, TABLE_NAME FROM SYSIBM.TABLES ORDER BY TABLE_NAME";

        private const string _viewListQuery = @"SELECT TABLE_SCHEMA, TABLE_NAME FROM SYSIBM.VIEWS ORDER BY TABLE_NAME";

        /// <summary>
        /// The {0} placeholder takes the table name as a quoted literal; the owner addition can be
        /// appended to narrow it to one schema.
        /// </summary>
        private const string _tableFieldListQuery = @"SELECT COLUMN_NAME, DATA_TYPE FROM SYSIBM.COLUMNS WHERE TABLE_NAME = '{0}'";

        /// <summary>
        /// Shared by OwnerCheckQuery and OwnerCheckQueryAddition, so both filter on TABLE_SCHEMA.
        /// </summary>
        private const string _ownerCheckQueryAddition = @" AND TABLE_SCHEMA = '{0}'";

        private const string _ownerCheckTableQueryAddition = @" AND TABLE_SCHEMA = '{0}'";

        private const string _tableListMaskQuery = @"SELECT TABLE_SCHEMA, TABLE_NAME FROM SYSIBM.TABLES WHERE TABLE_NAME LIKE '{0}'";

        private const string _viewListMaskQuery = @"SELECT TABLE_SCHEMA, TABLE_NAME FROM SYSIBM.VIEWS WHERE TABLE_NAME LIKE '{0}'";

        /// <summary>
        /// DISTINCT gives one row per schema even though many tables share it.
        /// </summary>
        private const string SchemaListQuery = "SELECT DISTINCT TABLE_SCHEMA FROM SYSIBM.TABLES ORDER BY TABLE_SCHEMA";

        /// <summary>
        /// Gets the query for table schemas.
        /// </summary>
        protected override string SchemaQuery
        {
            get
            {
                return SchemaListQuery;
            }
        }

        /// <summary>
        ///     Gets view list query.
        /// </summary>
        protected override string ViewListQuery
        {
            get { return _viewListQuery; }
        }

        /// <summary>
        /// Gets table list query.
        /// </summary>
        protected override string TableListQuery
        {
            get { return _tableListQuery; }
        }

        /// <summary>
        /// The table owner filter uses the same TABLE_SCHEMA column as the field owner filter here,
        /// whereas the DB2 base class uses two different columns.
        /// </summary>
        protected override string OwnerCheckTableQueryAddition
        {
            get { return _ownerCheckTableQueryAddition; }
        }

        /// <summary>
        /// Gets table mask list query.
        /// </summary>
        protected override string TableListMaskQuery
        {
            get { return _tableListMaskQuery; }
        }

        /// <summary>
        ///     Gets view list mask query.
        /// </summary>
        protected override string ViewListMaskQuery
        {
            get { return _viewListMaskQuery; }
        }

        /// <summary>
        ///     Gets table fields list query.
        /// </summary>
        protected override string TableFieldsListQuery
        {
            get { return _tableFieldListQuery; }
        }

        /// <summary>
        ///     Gets query addition for checking owner for given database.
        /// </summary>
        protected override string OwnerCheckQuery
        {
            get
            {
                return _ownerCheckQueryAddition;
            }
        }

        /// <summary>
        ///     Gets query addition for checking owner for given database.
        /// </summary>
        protected override string OwnerCheckQueryAddition
        {
            get
            {
                return _ownerCheckQueryAddition;
            }
        }
    }
}
