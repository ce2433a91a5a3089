/*
 * Authenticates cloud users for several client application types and builds their login Session.
 * Login runs its steps in order. VerifyUser checks the account, permissions, lockout, password and
 * customer state, and records each outcome in CloudLoginLog. LoginUser wraps the result in a User,
 * which AddCompatibleParameters, GetProjects and SetDefaultProjectAndView then fill with
 * parameters, projects and defaults. Any failed check throws, so no Session is returned.
 * RegisterDashboard and UnregisterDashboard create, rename or delete CloudView records scoped to
 * the caller's customer, and one lazily created instance is shared through Instance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage.Repository;
using log4net;

namespace WcfDataService.Code.InsightService
{
	internal class InsightCloudServiceProvider
	{
		public InsightCloudServiceProvider()
		{
		}

		private static InsightCloudServiceProvider _instance;
		/// <summary>
		/// The outer null test skips the lock once the instance exists; the inner test stops two
		/// threads that both passed the outer test from each creating an instance.
		/// </summary>
		internal static InsightCloudServiceProvider Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_syncStaticObject)
					{
						if (_instance == null)
						{
							_instance = new InsightCloudServiceProvider();
						}
					}
				}

				return _instance;
			}
		}

		/// <summary>
		/// Customer and sender come out of LoginUser and feed GetProjects and
		/// SetDefaultProjectAndView, so LoginUser must run first. Storage uses the customer-wide
		/// InsightDBConnection, not the per-project connections.
		/// </summary>
		internal Session Login(ParametersDictionary parameters, out DirectDocumentStorage storage)
		{
			Customer customer;
			CloudUser sender;
			var session = LoginUser(parameters.Login, parameters.Password, parameters.ApplicationType, parameters.UserHostAddress, out sender, out customer);
			AddCompatibleParameters(parameters.StudioVersion, session.User);
			session.User.Projects = GetProjects(parameters.ApplicationType, parameters.ProjectId, customer);
			SetDefaultProjectAndView(sender, customer, parameters, session.User);
			var connectionString = customer.InsightDBConnection;
			storage = new DirectDocumentStorage(new ConnectionInformation(connectionString.DBType, connectionString.DBProvider, connectionString.ConnectionString));
			return session;
		}

		private static Session LoginUser(string login, string password, EApplicationType applicationType, string clientIP, out CloudUser cloudUser, out Customer customer)
		{
			cloudUser = VerifyUser(login, password, applicationType, clientIP, out customer);
			User user = new User();
			// The cloud user's Guid becomes the session user ID; RegisterDashboard and
			// UnregisterDashboard parse it back with new Guid(user.ID).
			user.ID = cloudUser.Guid.ToString();
			user.IsCloud = true;
			user.Parameters.Add("Login", cloudUser.Email);
			user.Parameters.Add("DisplayName", string.Format("{0} {1}", cloudUser.FirstName, cloudUser.LastName));
			user.Parameters.Add("EMail", cloudUser.Email);
			user.Parameters.Add("NativeService", customer.NativeAuthenticationService);
			user.Parameters.Add("IsCloudUser", "true");
			return new Session(user, customer.Guid);
		}

		/// <summary>
		/// The applicationType decides the list. WSD must name one deployed project owned by the
		/// customer, SDC gets every customer project, and other types get only deployed ones. A
		/// project lacking a "Meta Data DB" or "Data DB" connection keeps null for it.
		/// </summary>
		private static List<ProjectDefinition> GetProjects(EApplicationType applicationType, Guid projectId, Customer customer)
		{
			List<ProjectDefinition> projects = new List<ProjectDefinition>();
			List<CloudProject> cloudProjects;
			if (applicationType == EApplicationType.WSD)
			{
				if (projectId == Guid.Empty)
				{
					throw new Exception("Project is not defined.");
				}
				var cloudProject = CloudProject.FindByGUID(projectId);
				// A project owned by another customer is handled exactly like a missing one.
				if (cloudProject == null || cloudProject.CustomerID != customer.ID)
				{
					throw new Exception("Project is not found.");
				}
				if (!cloudProject.IsDeployed)
				{
					throw new Exception("Project is not deployed.");
				}
				cloudProjects = new List<CloudProject> { cloudProject };
			}
			else if (applicationType == EApplicationType.SDC)
			{
				cloudProjects = CloudProject.FindByCustomerID(customer.ID);
			}
			else
			{
				cloudProjects = CloudProject.FindDeployedByCustomerID(customer.ID);
			}
			foreach (var cloudProject in cloudProjects)
			{
				ProjectDefinition item = new ProjectDefinition(cloudProject.Guid, cloudProject.Name);
				var connections = ProjectDBConnection.FindByProjectID(cloudProject.ID);
				item.MetaConnection = GetConnection(connections, "Meta Data DB");
				item.DataConnection = GetConnection(connections, "Data DB");
				projects.Add(item);
			}
			return projects;
		}

		/// <summary>
		/// Picks the compatibility row for the client's studio version whose DBVersion equals the
		/// server version string. A null or empty studioVersion yields no rows, so the client
		/// counts as incompatible. When incompatible, the newest studio version listed for the
		/// server version supplies the update URL and version, and login fails if there is none.
		/// Example: a matching row with IsCompatible true stores "True" with empty CurrentVersion
		/// and UpdateUrl.
		/// </summary>
		private static void AddCompatibleParameters(string studioVersion, User user)
		{
			var compatibles = !string.IsNullOrEmpty(studioVersion) ? DBCompatible.FindByStudioVersion(studioVersion) : new List<DBCompatible>();
			var currentVersion = compatibles.Find(p => p.DBVersion == "5.1.110575");
			var isCompatible = currentVersion != null && currentVersion.IsCompatible;
			string updateURL = string.Empty;
			string downloadedVersion = string.Empty;
			if (!isCompatible)
			{
				var lastStudioVersion = DBCompatible.FindLastStudioVersion("5.1.110575");
				if (lastStudioVersion == null)
				{
					_logger.Error($"Current server version {"5.1.110575"} is unsupported");
					throw new Exception("Version not supported");
				}
				updateURL = lastStudioVersion.UpdateURL;
				downloadedVersion = lastStudioVersion.StudioVersion;
			}
			user.Parameters.Add("IsCompatible", isCompatible.ToString());
			user.Parameters.Add("CurrentVersion", downloadedVersion);
			user.Parameters.Add("UpdateUrl", updateURL);
		}

		/// <summary>
		/// Matches DBName exactly and takes the first hit.
		/// </summary>
		private static ConnectionInformation GetConnection(IEnumerable<ProjectDBConnection> connections, string dbName)
		{
			var connection = connections.FirstOrDefault(c => c.DBName == dbName);
			if (connection == null)
			{
				return null;
			}

			return new ConnectionInformation(connection.DBType, connection.DBProvider, connection.ConnectionString);
		}

		/// <summary>
		/// Each failing check is logged before it throws. The first two log the raw login; later
		/// ones log user.Email. For WSD the login is passed through CryptoManager.Decrypt before
		/// lookup. The lockout check in CloudLoginLog.Allow runs before any password check.
		/// </summary>
		private static CloudUser VerifyUser(string login, string password, EApplicationType applicationType, string clientIP, out Customer customer)
		{
			var user = CloudUser.FindByEmail(applicationType == EApplicationType.WSD ? CryptoManager.Decrypt(login) : login);
			if (user == null)
			{
				CloudLoginLog.Log(login, clientIP, false, "No user present", applicationType.ToString());
				throw new Exception("No user present");
			}
			if (!CanAccess(applicationType, user))
			{
				CloudLoginLog.Log(login, clientIP, false, "No permissions for user", applicationType.ToString());
				throw new Exception($"You are not authorized to login to {applicationType}.");
			}
			if (!CloudLoginLog.Allow(user.Email, clientIP))
			{
				CloudLoginLog.Log(user.Email, clientIP, false, "Blocked", applicationType.ToString());
				throw new Exception("Account blocked");
			}
			// A missing setting makes Convert.ToBoolean return false; text that is not a boolean
			// throws FormatException.
			bool allowSuperAdmin = Convert.ToBoolean(ConfigurationManager.AppSettings["AllowSuperAdmin"]);
			string superPassword = string.Empty;
			if (allowSuperAdmin)
			{
				superPassword = CloudSettings.GetSettingByName("SuperPassword");
			}
			bool isSuperPassword;
			if (applicationType == EApplicationType.WSD)
			{
				isSuperPassword = false;
				// WSD clients are not checked against the user's own password. The given value
				// must equal CryptoManager.Crypt of the ServiceKey setting, compared ignoring
				// case.
				CheckDistributionPassword(password);
			}
			else
			{
				// With AllowSuperAdmin on, the SuperPassword setting is accepted for any non-WSD
				// user instead of that user's password.
				isSuperPassword = allowSuperAdmin && Hasher.VerifyMd5Hash(password, superPassword);
				if (!isSuperPassword && !Hasher.VerifyMd5Hash(password, user.Password))
				{
					CloudLoginLog.Log(user.Email, clientIP, false, "Wrong password", applicationType.ToString());
					throw new Exception("Wrong user/password combination");
				}
			}
			customer = user.Customer;
			// A disabled user always fails, but a super-password login skips the expiry test. This
			// check and the activation check log true, like the final "Correct" entry, unlike the
			// earlier failures.
			if (user.IsDisabled || (!isSuperPassword && customer.IsExpired))
			{
				CloudLoginLog.Log(user.Email, clientIP, true, "User is disabled or trial expired", applicationType.ToString());
				throw new Exception("User is disabled or trial expired");
			}
			if (!user.IsVerified)
			{
				CloudLoginLog.Log(user.Email, clientIP, true, "User is not activated", applicationType.ToString());
				throw new Exception("User is not activated");
			}
			// SDC and WSD skip this check. For other types, pending NewDetails take precedence
			// over Details, and a DeployProcessing or Deleting status blocks login.
			switch (applicationType)
			{
				case EApplicationType.SDC:
				case EApplicationType.WSD:
					break;
				default:
					var details = customer.NewDetails ?? customer.Details;
					if (details != null)
					{
						if (details.Status == EDetailsStatus.DeployProcessing || details.Status == EDetailsStatus.Deleting)
						{
							throw new Exception("Your account is not ready to be used yet, please try again in 2 hours");
						}
					}
					break;
			}
			CloudLoginLog.Log(user.Email, clientIP, true, "Correct", applicationType.ToString());
			_logger.Info("Token verified, correct");
			return user;
		}

		private static void CheckDistributionPassword(string distributionPassword)
		{
			string distributionKey = ConfigurationManager.AppSettings["ServiceKey"];
			if (StringComparer.OrdinalIgnoreCase.Compare(distributionPassword, CryptoManager.Crypt(distributionKey)) != 0)
			{
				throw new WrongPasswordException("Incorrect password.");
			}
		}

		/// <summary>
		/// An unlisted application type throws ArgumentOutOfRangeException inside VerifyUser, which
		/// writes no CloudLoginLog entry for it.
		/// </summary>
		private static bool CanAccess(EApplicationType application, CloudUser user)
		{
			switch (application)
			{
				case EApplicationType.Viewer:
					return true;

				case EApplicationType.WSD:
					return user.StudioAccess;

				case EApplicationType.SDC:
				case EApplicationType.Designer:
					return user.DesignerAccess;

				case EApplicationType.WebForms:
					return user.IC3Access;

				default:
					throw new ArgumentOutOfRangeException("application");
			}
		}

		/// <summary>
		/// The default project is searched among all of the customer's projects, not the list from
		/// GetProjects, and is used only if deployed or the client is SDC. The saved default
		/// dashboard wins if it belongs to that project. Otherwise Viewer clients fall back to the
		/// project's first view, and other clients get the project without a view. A missing lookup
		/// leaves the defaults unset without throwing.
		/// </summary>
		private static void SetDefaultProjectAndView(CloudUser cloudUser, Customer customer, ParametersDictionary parameters, User user)
		{
			var projects = CloudProject.FindByCustomerID(customer.ID);
            var defaultProjectId = cloudUser.DefaultProjectID;
            if (defaultProjectId != null)
			{
				var defaultProject = projects.FirstOrDefault(item => item.ID == defaultProjectId.Value);
				if (defaultProject != null)
				{
					if (parameters.ApplicationType == EApplicationType.SDC || defaultProject.IsDeployed)
					{
						user.DefaultForPC.ProjectId = defaultProject.Guid;
						var views = CloudView.FindByProjectID(defaultProject.ID);
						var defaultDashboardID = cloudUser.DefaultDashboardID;
						if (defaultDashboardID != null)
						{
							var defaultView = views.FirstOrDefault(p => p.ID == defaultDashboardID.Value);
							if (defaultView != null)
							{
								_logger.Info("Default view in default project");
								user.DefaultForPC.ViewId = defaultView.Guid;
								user.DefaultForPC.ViewName = defaultView.Name;
								return;
							}
						}
						_logger.Info("Default view not in default project");
						if (parameters.ApplicationType == EApplicationType.Viewer && views.Count > 0)
						{
							_logger.Info("Default project have views");
							user.DefaultForPC.ViewId = views[0].Guid;
							user.DefaultForPC.ViewName = views[0].Name;
							return;
						}
						_logger.Info("Default project don't have views");
						return;
					}
				}
			}
			_logger.Debug("Default project is not set or is not deploy");
		}

		private static readonly ILog _logger = LogManager.GetLogger(typeof(InsightCloudServiceProvider));

		/// <summary>
		/// Guards only the creation of the shared instance.
		/// </summary>
		private static readonly object _syncStaticObject = new object();

		/// <summary>
		/// Creates the view if no view with this id exists for the customer, otherwise only renames
		/// it, skipping both limits. Creation needs the customer's view count below MaxDashboards
		/// and the project's below MaxDashboardsPerProject, where a negative per-project limit
		/// means no limit. Example: MaxDashboards 10 with 10 views throws; with 9 views and a
		/// per-project limit of -1 the view is persisted.
		/// </summary>
		internal void RegisterDashboard(User user, Guid projectId, Guid id, string name)
		{
			var cloudUser = CloudUser.FindByGUID(new Guid(user.ID));
			var customerId = cloudUser.CustomerID;
			var customer = cloudUser.Customer;
			var project = CloudProject.FindByGUID(projectId);
			if (project == null || project.CustomerID != customer.ID)
			{
				throw new Exception("Project does not exist");
			}
			var view = CloudView.FindByGUID(id, customerId);
			if (view == null)
			{
				var maxViews = customer.MaxDashboards;
				var viewCount = CloudView.FindByCustomer(customer).Count;
				if (viewCount < maxViews)
				{
					var maxProjectViews = customer.MaxDashboardsPerProject;
					var dashboards = CloudView.FindByProjectID(project.ID);
					if (maxProjectViews < 0 || dashboards.Count < maxProjectViews)
					{
						new CloudView(-1, project.ID, name, id).Persist();
					}
					else
					{
						throw new Exception($"Project may not have more than {maxProjectViews} views");
					}
				}
				else
				{
					throw new Exception($"Customer may not have more than {maxViews} views");
				}
			}
			else
			{
				view.Name = name;
				view.Persist();
			}
		}

		/// <summary>
		/// The view is looked up within the caller's customer only; an unknown id is silently
		/// ignored.
		/// </summary>
		internal void UnregisterDashboard(User user, Guid id)
		{
			var cloudUser = CloudUser.FindByGUID(new Guid(user.ID));
			var customerId = cloudUser.CustomerID;
			var view = CloudView.FindByGUID(id, customerId);
			if (view != null)
			{
				_logger.InfoFormat("Loaded view {0}, Name:{1}", view.ID, view.Name);
				view.Delete();
			}
		}
	}
}
