/*
 * Declares updates run for a component token. It can refresh a tenant's license, change the file
 * processor's credentials with old and new login, a user id and a new password, and flush log
 * buffers.
 */
using System.ServiceModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.InsightDataBaseManager;
using ProjectDefinition = IxbeDor.Insight.DataDefs.AuthenticationCore.ProjectDefinition;

namespace IxbeDor.Insight.DataService
{
    public interface ICloudUpdater
    {
        void UpdateLicense(ComponentToken token, string tenantId);
        void UpdateFileProcessor(ComponentToken token, string newLogin, string oldLogin, string userId, string newPassword);
        void FlushLogBuffers(ComponentToken token);
    }
}
