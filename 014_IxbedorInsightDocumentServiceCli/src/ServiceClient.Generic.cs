/*
 * Adds session handling on top of the retrying client. A token carries the project and session
 * ids, and Login stores the returned session and keeps the login parameters. An exact
 * session-expired fault for that session triggers a locked re-login, after which the base loop
 * repeats the call. Externally supplied sessions are left open by Logout.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using log4net;

namespace Ixbedor.Insight.DocumentServiceClient
{
    public class ServiceClient<TClient> : InsightClientBase<TClient>
        where TClient : class
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ServiceClient<TClient>));
        /// <summary>
        /// Holds the project and session ids; subclasses read it through Token, and Logout sends
        /// it.
        /// </summary>
        private readonly ComponentToken _token;
        /// <summary>
        /// The same dictionary object the caller passed in; its SessionId is overwritten on each
        /// login.
        /// </summary>
        private ParametersDictionary _cashedLoginParameters;
        private readonly object _reloginLock = new object();
        private bool _needRelogin = true;

        public ServiceClient(IUrlProvider provider) : base(provider)
        {
            _token = new ComponentToken();
        }

        protected ComponentToken Token
        {
            get { return _token; }
        }

        public ParametersDictionary CashedLoginParameters
        {
            get { return _cashedLoginParameters; }
        }

        private bool IsExternalSession { get; set; }

        public void SetProjectId(Guid projectId)
        {
            _token.ProjectId = projectId;
        }

        public void SetSessionId(Guid sessionId)
        {
            _token.SessionId = sessionId;
            IsExternalSession = true;
        }

        public void SetSessionId(ParametersDictionary loginParameters, Guid id)
        {
            _token.SessionId = id;
            IsExternalSession = true;
            _cashedLoginParameters = loginParameters;
            _cashedLoginParameters.SessionId = id;
        }

        /// <summary>
        /// This matches only the exact expiry message for the cached session id. A fault that
        /// arrives before any Login or cached SetSessionId is left unhandled here.
        /// </summary>
        protected override bool ProcessException(System.ServiceModel.ExceptionDetail detail)
        {
            if (_cashedLoginParameters == null)
            {
                return false;
            }
            // For example, a cached id X gives "Session expired. Id = X."; any other wording or id
            // is not handled.
            string sessionNotFound = string.Format("Session expired. Id = {0}.", _cashedLoginParameters.SessionId);
            if (detail.Message == sessionNotFound)
            {
                Relogin();
                // True is returned whatever Relogin reports, so the base loop retries the call
                // either way.
                return true;
            }
            return false;
        }

        public Guid Login(ParametersDictionary parameters)
        {
            // Goes through Do, so connection failures during login are retried like any other
            // call.
            Guid result = Do(service => ((ILoginProvider)service).Login(parameters, out User _));
            _token.SessionId = result;

            _cashedLoginParameters = parameters;
            _cashedLoginParameters.SessionId = result;

            return result;
        }

        public Guid Login(ParametersDictionary parameters, out User user)
        {
            User usr = null;
            // A lambda cannot capture an out parameter, so a local receives the user and is copied
            // out afterwards.
            Guid result = Do(service => ((ILoginProvider)service).Login(parameters, out usr));
            _token.SessionId = result;

            _cashedLoginParameters = parameters;
            _cashedLoginParameters.SessionId = result;

            user = usr;
            return result;
        }

        public void Logout()
        {
            // Nothing is sent without a session or for an externally supplied one, and the session
            // id is not cleared afterwards.
            if (_token.SessionId != Guid.Empty)
            {
                if (!IsExternalSession)
                {
                    Do(service => ((ILoginProvider)service).Logout(null, _token));
                }
            }
        }

        protected bool Relogin()
        {
            try
            {
                _needRelogin = true;

                // The lock keeps concurrent relogins from running Login at once. Each Login also
                // updates the cached SessionId that ProcessException matches against.
                lock (_reloginLock)
                {
                    if (_needRelogin)
                    {
                        Login(_cashedLoginParameters);
                        _needRelogin = false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
