/*
 * Lazily opens and holds one login session for report work, either as the built-in system
 * administrator or with a stored login and encrypted password. The first read of User, SessionId,
 * Session or GetProjects calls TryLogin. TryLogin reuses the session while the login service still
 * caches it, and otherwise opens a new one. System mode builds the user in-process and adds the
 * session to the cache itself. Credential mode goes through the provider's Login with the
 * decrypted password and a tenant host name. Dispose logs that session out, so a using block
 * bounds its life.
 */
using System;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataService.Code.InsightService;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;


namespace WcfDataService.Code.ReportGenerator
{
    internal class AutoSession : IDisposable
    {
        /// <summary>
        /// Stays Guid.Empty until the first login; TryLogin treats Empty as no session yet.
        /// </summary>
        private Guid _guid;
        private readonly WebServiceProvider _serviceProvider;
        private readonly string _readersLogger;
        private readonly EApplicationType _applicationType;
        private User _user;
        private Session _session;
        private readonly string _tenantId;
        private readonly string _login;
        private readonly string _password;
        private readonly bool _asSystemUser;

        /// <summary>
        /// The service's own work: a session of the built-in system administrator (the user the
        /// login service builds with InsightAdminBuilder), opened without a password.
        /// </summary>
        internal AutoSession(IProgramType serviceProvider, EApplicationType applicationType, string readersLogger = null)
        {
            // Falls back to the shared singleton when the argument is null or is another
            // IProgramType.
            _serviceProvider = serviceProvider as WebServiceProvider ?? WebServiceProvider.Instance;
            _applicationType = applicationType;
            _readersLogger = readersLogger;
            _asSystemUser = true;
        }

        internal AutoSession(WebServiceProvider serviceProvider, EApplicationType applicationType, string readersLogger, string tenantId, User user)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            _serviceProvider = serviceProvider;
            _readersLogger = readersLogger;
            _applicationType = applicationType;
            _tenantId = tenantId;

            // Ordinary users log in with their own Login parameter and stored password; if the
            // Login parameter is absent, _login stays null.
            if (!user.IsTenantAdmin)
            {
                user.Parameters.TryGetValue("Login", out _login);
                _password = user.Password;
            }
            else
            {
                // Tenant admins instead log in as Administrator with the tenant's encrypted admin
                // password. The tenant is found by a case-insensitive name match against tenantId;
                // with no match, _password stays null.
                var tenant = WebServiceProvider.Instance.LoginService.GetStorage(user).GetAllDocuments<IxbeDor.Insight.DataDefs.Tenants.Tenant>().
                    FirstOrDefault(tenant1 => tenant1.Name.Equals(tenantId, StringComparison.InvariantCultureIgnoreCase));
                _login = "Administrator";
                if (tenant != null)
                {
                    _password = tenant.CryptedAdministratorPassword;
                }
            }
        }

        internal User User
        {
            get
            {
                this.TryLogin();

                return _user;
            }
        }

        internal Guid SessionId
        {
            get
            {
                this.TryLogin();

                return _guid;
            }
        }

        internal Session Session
        {
            get
            {
                this.TryLogin();

                return _session;
            }
        }

        public string TenantId
        {
            get { return _tenantId; }
        }

        internal System.Collections.Generic.List<ProjectDefinition> GetProjects()
        {
            this.TryLogin();
            return _serviceProvider.GetProjectsForUser(_guid);
        }

        private void TryLogin()
        {
            // A non-empty id whose session is still in the login service's cache refreshes
            // _session and returns without logging in again. If the cache has dropped it, a fresh
            // session with a new id replaces it.
            if (_guid != Guid.Empty && _serviceProvider.LoginService.TryGetSession(_guid, out _session))
            {
                return;
            }

            // As LoginProvider.Login does once the user is built: a new session in the cache.
            if (_asSystemUser)
            {
                _user = new InsightAdminBuilder(_serviceProvider.LoginService, ParametersDictionary.CreateServiceParameters(_applicationType)).Build();
                _guid = Guid.NewGuid();
                _user.Parameters.Add("SessionId", _guid.ToString());
                _session = new Session(_guid, _user) { TenantId = _user.TenantId, ApplicationType = _applicationType, ReadersLogger = _readersLogger };
                _serviceProvider.LoginService.AddSessionToCache(_session);
                return;
            }

            // _password holds the encrypted form and is decrypted only here, at login time.
            ParametersDictionary loginParameters = ParametersDictionary.CreateLoginParameters(_applicationType, _login, CryptoManager.Decrypt(_password));

            if (!string.IsNullOrEmpty(_tenantId))
            {
                // A tenant id such as "north" is passed as the host name "north.localhost".
                loginParameters.Dictionary["SERVER_NAME"] = new System.Collections.Generic.List<string> { string.Format("{0}.localhost", _tenantId) };
            }

            Guid sessionId = _serviceProvider.Login(loginParameters, out _user);
            _guid = sessionId;
            _serviceProvider.LoginService.TryGetSession(_guid, out _session);
            // The readers logger is set on the cached session after login, as the system path does
            // in its Session initializer.
            _session.ReadersLogger = _readersLogger;
        }

        public void Dispose()
        {
            // Reading Session goes through TryLogin, so if no session is live one is opened here
            // just before being logged out.
            _serviceProvider.LoginService.Logout(null, this.Session.Id, this.Session.TenantId);
        }
    }
}
