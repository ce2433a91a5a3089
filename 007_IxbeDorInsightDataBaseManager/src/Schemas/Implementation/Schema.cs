/*
 * Supplies the shared table and view listing for schema classes whose subclasses provide the SQL
 * text through abstract query properties. The mask lookup turns a user mask into a LIKE pattern,
 * splits off the owner, fills the table and view templates, and appends an owner filter when an
 * owner is present. Both listing methods run the table query first and then add view names, so a
 * failing view query only loses the views and is logged.
 */
namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using log4net;

    using IxbeDor.Insight.DBCore;

    public abstract class Schema : BaseSchema
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Schema));

        protected abstract string OwnerCheckTableQueryAddition { get; }

        protected abstract string TableListMaskQuery { get; }

        protected abstract string ViewListMaskQuery { get; }

        protected abstract string ViewListQuery { get; }

        protected abstract string TableListQuery { get; }

        public override string[] GetDataBaseTableNames(
            string tableMask, ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            // The user-facing wildcard becomes the SQL LIKE wildcard, e.g. "ord*" becomes "ord%".
            tableMask = tableMask.Replace('*', '%');
            string owner;
            // ParseTableName separates the owner from the name; both parts are escaped before
            // being placed into the query templates.
            tableMask = EscapeName(DBManager.ParseTableName(connectionInfo, tableMask, out owner));
            owner = EscapeName(owner);
            string viewQuery = string.Format(this.ViewListMaskQuery, tableMask);
            tableMask = string.Format(this.TableListMaskQuery, tableMask);

            // An empty owner leaves both queries without the owner filter; a non-empty one adds
            // the same filter to the table and view queries.
            if (owner != string.Empty)
            {
                tableMask += string.Format(this.OwnerCheckTableQueryAddition, owner);
                viewQuery += string.Format(this.OwnerCheckTableQueryAddition, owner);
            }

            // Errors from the table query are not caught and reach the caller, unlike errors from
            // the view query below.
            var l = new List<string>(this.GetDataBaseTableNames(connectionInfo, tableMask, null, transaction));

            // in case of problems while reding SQL view - skip them
            try
            {
                l.AddRange(this.GetDataBaseTableNames(connectionInfo, viewQuery, null, transaction));
            }
            catch (Exception e)
            {
                _logger.Error("Can`t read views", e);
            }

            return l.ToArray();
        }

        public override string[] GetDataBaseTableNames(ConnectionInformation connectionInfo, List<string> schemas, bool getViews, IDbTransaction transatcion)
        {
            var l = new List<string>(this.GetDataBaseTableNames(connectionInfo, this.TableListQuery, schemas, transatcion));
            if (getViews)
            {
                // in case of problems while reding SQL view - skip them
                try
                {
                    l.AddRange(this.GetDataBaseTableNames(connectionInfo, this.ViewListQuery, schemas, transatcion));
                }
                catch (Exception e)
                {
                    _logger.Error("Can`t read views", e);
                }
            }
            return l.ToArray();
        }

        public override string[] GetDataBaseSchemas(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return this.GetSchemas(connectionInfo, transaction);
        }
    }
}
