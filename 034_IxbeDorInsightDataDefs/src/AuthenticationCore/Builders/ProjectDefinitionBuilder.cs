/*
 * Prepares projects for save: stamps the tenant, sets the change time, refreshes the saving user's
 * project list and fills retry settings of the metadata connection from storage defaults. After a
 * delete it clears role default projects for PC, phone and pad and removes the project from the
 * user's list.
 */
using System;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class ProjectDefinitionBuilder : BaseInsightObjectBuilder<ProjectDefinition>
    {
        #region Methods DocumentBuilderBase

        protected override void InternalBeforeSave(ProjectDefinition project, IDocumentStorage storage, User user, StorageContext context)
        {
            // Only an IAdminStorage carries a tenant; with other storages TenantId is left as it
            // is, both here and on deserialize.
            var adminStorage = storage as IAdminStorage;
            if (adminStorage != null)
            {
                project.TenantId = adminStorage.TenantId;
            }

            // IsSimpleChanges is a one-shot flag: set by callers such as the distribution options
            // builder, it skips the timestamp once and is then reset.
            if (!project.IsSimpleChanges)
            {
                DateTime now = DateTime.Now;
                // Local time cut to whole seconds: 10:15:30.789 becomes 10:15:30.
                project.LastChangedTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            }
            else
            {
                project.IsSimpleChanges = false;
            }
            if (user != null)
            {
                // The user's entry for this project is replaced by the instance being saved.
                user.Projects.RemoveAll(p => p.Id == project.Id);
                user.Projects.Add(project);
            }
            // A TriesCount of 0 means unset, so both retry values are taken from the storage
            // connection settings.
            if ((project.MetaConnection != null) && project.MetaConnection.TriesCount == 0)
            {
                project.MetaConnection.TriesCount = storage.ConnectionInformation.TriesCount;
                project.MetaConnection.TimeBetweenTries = storage.ConnectionInformation.TimeBetweenTries;
            }
        }

        protected override void InternalAfterDeserialize(ProjectDefinition typedDocument, IDocumentStorage storage)
        {
            base.InternalAfterDeserialize(typedDocument, storage);

            var adminStorage = storage as IAdminStorage;
            if (adminStorage != null)
            {
                typedDocument.TenantId = adminStorage.TenantId;
            }
        }

        public override void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
            base.AfterDelete(storage, id, user);
            // Roles whose PC, phone or pad default project was deleted are reset to Guid.Empty.
            ProcessDeleteDependencies(storage, user, id, (role) => role.DefaultForPC.ProjectId, (role, value) => role.DefaultForPC.ProjectId = value);
            ProcessDeleteDependencies(storage, user, id, (role) => role.DefaultForPhone.ProjectId, (role, value) => role.DefaultForPhone.ProjectId = value);
            ProcessDeleteDependencies(storage, user, id, (role) => role.DefaultForPad.ProjectId, (role, value) => role.DefaultForPad.ProjectId = value);

            // The user may be null here, and entries are matched by ProjectId rather than Id.
            user?.Projects.RemoveAll(p => p.ProjectId == id);
        }

        #endregion
    }
}
