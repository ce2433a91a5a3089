/*
 * Fills the InstallWorker fields from the Main form's getters, reading them once at construction,
 * so later edits on the form are not seen. It also routes WriteMessage to the form, so messages
 * appear on screen.
 */
namespace Installer
{
	public class UIInstallWorker : InstallWorker
	{
		private readonly Main mainForm;

		public UIInstallWorker(Main mainForm)
		{
			InstallationDirectory = mainForm.GetInstallationDirectory();
			Protocol = mainForm.GetProtocol();
            WebSites = mainForm.GetWebSites();
			AppPools = mainForm.GetAppPools();
			StagingDB = mainForm.GetStagingDB();
			InsightDataDB = mainForm.GetInsightDataDB();
			KCDB = mainForm.GetKCDB();
			Login = mainForm.GetLogin();
			Password = mainForm.GetPassword();
			LicServers = mainForm.GetLicServers();
            this.mainForm = mainForm;
		}

		public override void WriteMessage(string mes, params object[] p)
		{
			mainForm.ShowMessageOnForm(mes, p);
		}
	}
}
