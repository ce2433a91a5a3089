/*
 * Fulfils the base repository contract for RoleUsers without storing anything: LoadAll returns an
 * empty list, and Insert, Update and Delete return without acting, so nothing passed to them is
 * persisted or read back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    public class RoleUsersRepository : BaseInsightObjectRepository<RoleUsers>
    {
        static readonly ILog _logger = LogManager.GetLogger(typeof(RoleUsersRepository));

        public override List<RoleUsers> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            // A new list is returned on each call, so a caller that adds to it does not change
            // what later loads return.
            return new List<RoleUsers>();
        }

        public override void Insert(ConnectionInformation connectionInfo, RoleUsers document, IDbTransaction transaction)
        {
        }

        public override void Update(ConnectionInformation connectionInfo, RoleUsers document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
        }

    }
}
