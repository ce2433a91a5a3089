/*
 * Builder for connection documents. Before a save it rejects an empty name and restores the
 * connection string of each listed connection. After a delete, it deletes every filter and every
 * role whose SourceId is the deleted connection, so nothing is left pointing at it.
 */
using System;
using System.Linq;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class ConnectionBuilder : BaseInsightObjectBuilder<Connection>
    {
        #region Methods DocumentBuilderBase

        protected override void InternalBeforeSave(Connection document, IDocumentStorage storage, User user, StorageContext context)
        {
            if (string.IsNullOrEmpty(document.Name))
            {
                throw new Exception("Connection name cann't be empty.");
            }

            // Each connection entry restores its connection string before the base save runs.
            document.Connections.ForEach(information => information.Connection.RestoreConnectionString());
            base.InternalBeforeSave(document, storage, user, context);
        }

        public override void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
            // The base step runs first; the dependent filters and roles are then deleted, filters
            // before roles.
            base.AfterDelete(storage, id, user);

            ProcessDeleteConnectionFromFilters(storage, user, id);
            ProcessDeleteConnectionFromRoles(storage, user, id);
        }
        #endregion
        #region Class methods

        internal static void ProcessDeleteConnectionFromFilters(IDocumentStorage storage, User user, Guid connectionId)
        {
            Filter[] filters = storage.GetAllDocuments<Filter>();
            // All filters are loaded once; each one whose SourceId matches is deleted by id.
            // Clearing SourceId only changes the loaded copy.
            foreach (Filter filter in filters.Where(f => f.SourceId == connectionId))
            {
                filter.SourceId = Guid.Empty;
                storage.Delete(filter.Id, user);
            }
        }

        internal static void ProcessDeleteConnectionFromRoles(IDocumentStorage storage, User user, Guid connectionId)
        {
            Role[] roles = storage.GetAllDocuments<Role>();
            // Same as for filters: each role whose SourceId is the deleted connection is deleted
            // outright, not only cleared.
            foreach (Role role in roles.Where(r => r.SourceId == connectionId))
            {
                role.SourceId = Guid.Empty;
                storage.Delete(role.Id, user);
            }
        }
        #endregion
    }
}
