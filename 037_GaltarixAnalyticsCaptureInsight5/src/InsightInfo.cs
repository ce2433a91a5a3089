/*
 * Finds out whether the Insight data service runs on the local machine and reads project lists and
 * definitions from it. Each call opens a fresh InsightDataServiceExt, logs in and disposes it;
 * project calls that time out at the default 20 seconds are retried once with 60 seconds.
 */
using System;
using System.ServiceModel;
using System.Configuration;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt;
using System.Linq;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	class InsightInfo
	{
		private readonly string _wcfDataServiceUrl;

		public InsightInfo(string protocol, string port)
		{
			if (!String.IsNullOrEmpty(protocol))
			{
				_wcfDataServiceUrl = String.Format("{0}://localhost:{1}/WcfDataService/DataServiceExt.svc", protocol, port);
			}
		}

		public InsightServiceExistance InsightServiceExists()
		{
			// With no URL or with validation turned off the service is reported as not supported
			// without any call being made.
			if (_wcfDataServiceUrl == null || !DoInsightValidation)
				return InsightServiceExistance.VersionNotSupported;
			try
			{
				using (var insight = new InsightDataServiceExt(_wcfDataServiceUrl))
				{
					// Probes with an empty login: any reply from the service, even a rejection,
					// shows it is there.
					insight.Login(String.Empty, string.Empty);
				}
				return InsightServiceExistance.Exists;
			}
			catch (EndpointNotFoundException)
			{
				return InsightServiceExistance.DoesNotExist;
			}
			catch (ProtocolException)
			{
				return InsightServiceExistance.VersionNotSupported;

			}
			catch (Exception e)
			{
				// Other failures still count as Exists; only messages other than the expected
				// empty-login rejection are logged.
				if (!e.Message.Contains("User with empty login is not found."))
					Logger.LogMessage_Debug("Error occurred while checking Insight service. " + e);

				return InsightServiceExistance.Exists;
			}
		}

		public static bool DoInsightValidation
		{
			get
			{
				// Missing, empty or unparseable values give true; only a value bool.TryParse reads
				// as false, such as "False", turns validation off.
				var doInsightValidation = ConfigurationManager.AppSettings["DoInsightValidation"];

				if (string.IsNullOrEmpty(doInsightValidation))
					return true;
				bool result;
				if (bool.TryParse(doInsightValidation, out result))
				{
					return result;
				}

				return true;
			}
		}

		public string[] GetProjectNames(string login, string password)
		{
			var projects = GetProjects(login, password);
			return projects.Select(c => c.Name).ToArray();
		}

		// login is either username for basic authentication or string.Empty for integrated authentication
		public ProjectDefinition[] GetProjects(string login, string password)
		{
			try
			{
				using (var insight = new InsightDataServiceExt(_wcfDataServiceUrl))
				{
					var sessionId = insight.Login(login, password);
					return insight.GetUserProjects(sessionId);
				}
			}
			catch (TimeoutException)
			{
				// Second attempt with a 60 second timeout; any exception from it propagates to the
				// caller.
				using (var insight = new InsightDataServiceExt(_wcfDataServiceUrl, 60))
				{
					var sessionId = insight.Login(login, password);
					return insight.GetUserProjects(sessionId);
				}
			}
		}

		// login is either username for basic authentication or string.Empty for integrated authentication
		// projectName is name of the Insight project to get its definition
		public ProjectDef GetProjectDef(string login, string password, string projectName)
		{
			try
			{
				try
				{
					return GetProjectDef(login, password, projectName, 20);
				}
				catch (TimeoutException)
				{
					// An ActionNotSupportedException from either attempt is caught below and
					// yields null.
					return GetProjectDef(login, password, projectName, 60);
				}
			}
			catch (ActionNotSupportedException)
			{
				// svc does not support GetProjectDefinition
				return null;
			}
		}

		private ProjectDef GetProjectDef(string login, string password, string projectName, int timeout)
		{
			using (var insight = new InsightDataServiceExt(_wcfDataServiceUrl, timeout))
			{
				var sessionId = insight.Login(login, password);
				var projects = insight.GetUserProjects(sessionId);
				// Exact, case-sensitive name match where the first hit wins; with no match null is
				// returned without requesting a definition.
				var projectId = (from x in projects where x.Name == projectName select x.Id).FirstOrDefault();
				if (projectId != null)
				{
					return insight.GetProjectDef(sessionId, projectId);
				}

				return null;
			}
		}
	}
}
