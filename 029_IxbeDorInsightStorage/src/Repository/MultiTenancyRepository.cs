/*
 * Wraps the document storage for the multi-tenant database. Version checks target that database
 * type. Saving a Tenant runs the supplied callback before the usual save. If that callback throws
 * an IxbeDorDBException, the error is logged and the save still goes ahead.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DBCore;
using log4net;

namespace IxbeDor.Insight.Storage.Repository
{
    public class MultiTenancyRepository : DirectDocumentStorage
    {
        #region Parameters

        private static readonly ILog _logger = LogManager.GetLogger(typeof(MultiTenancyRepository));

        /// <summary>
        /// Hook run before each Tenant is saved; it may be null, and then it is skipped.
        /// </summary>
        private Action<Tenant, User> _onTenantSave;
        #endregion

        #region Public Methods

        /// <summary>
        /// Passes null for the base class's last three arguments; only the connection and the
        /// load-balancing flag reach storage.
        /// </summary>
        public MultiTenancyRepository(ConnectionInformation information, bool loadBalancingEnabled, Action<Tenant, User> onTenantSave)
            : base(information, loadBalancingEnabled, null, null, null)
        {
            _onTenantSave = onTenantSave;
        }

        #endregion

        #region System methods

        protected override void CheckVersion()
        {
            DBVersion.CheckVersion(EDBType.MultiTenantDb, GetVersion());
        }

        public override void SaveDocument(IIdentifiable document, User user)
        {
            if (document is Tenant t)
            {
                try
                {
                    // Only IxbeDorDBException is caught; any other exception from the callback
                    // propagates, so the document is not saved.
                    _onTenantSave?.Invoke(t, user);
                }
                catch (IxbeDorDBException e)
                {
                    _logger.Error($"Can`t init data for tenant '{t.TenantId}'", e);
                }
            }

            // Runs for every document, including a tenant whose callback failed with a logged
            // database exception.
            base.SaveDocument(document, user);
        }

        #endregion
    }
}
