/*
 * Logs in to the data service as the install manager, using the credentials in Model.LoginStatus
 * that ExtSettingsManager fills from the settings file. It then requests an update for every
 * project in the returned user's list, each with the login token.
 */
using IxbeDor.Insight.DataDefs.DataService;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Ixbedor.Insight.InstallManager.Model;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class ProjectManager
    {
        private static readonly InstallationModel Model = InstallationModel.Instance;

        public static void UpdateAllProjects()
        {
            var proxy = new DataServiceProxy();
            var parameters = ParametersDictionary.CreateLoginParameters(EApplicationType.InstallManager, Model.LoginStatus.Login, Model.LoginStatus.Password);
            User user;
            var loginToken = proxy.Login(parameters, out user);
            foreach (ProjectDefinition p in user.Projects)
            {
                proxy.Update(new ComponentToken(loginToken, p.Id));
            }
        }
    }
}
