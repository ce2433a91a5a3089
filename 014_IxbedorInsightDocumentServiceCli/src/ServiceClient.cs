/*
 * Wraps the document data service's client channels and keeps the session state that calls to it
 * need. Init opens a regular, a streamed and a long-operation channel to one URL and starts an
 * empty ComponentToken. Login or SetSessionId then fill the token's session id and cache the login
 * parameters. When the base class passes ProcessException a fault whose message is the
 * session-expired text for the cached session, Relogin logs in again with those cached parameters
 * and writes the new session id into the token.
 */
using System;
using System.ServiceModel;
using System.Threading;

using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using log4net;
namespace Ixbedor.Insight.DocumentServiceClient{
    /// <summary>
    /// DataService client part that handles connection to the server
    /// </summary>
    public class ServiceClient : ClientBase
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ServiceClient));
        /// <summary>
        /// Regular channel, used for login, logout and IsCloud; it gets the fixed 300, while the
        /// streamed and long-operation channels get the inherited Timeout.
        /// </summary>
        protected IComponentDataService _componentDataService = null;
        protected IComponentDataService _streamedChanel = null;
        protected IComponentDataService _longOperationChanel = null;
        private readonly String _url = null;

        protected ComponentToken _token;
        /// <summary>
        /// Parameters of the last login, reused by Relogin; null until Login or SetSessionId runs,
        /// and ProcessException reads it without a null check, so one of them must come first.
        /// </summary>
        protected ParametersDictionary _cashedLoginParameters;
        object _reloginLock = new object();
        bool _needRelogin = true;
       
        public ServiceClient(String url, int longTimeOperationsTimeoutInSeconds = 0)
            : base(longTimeOperationsTimeoutInSeconds)
        {
            _url = url;
            Init(url);
        }

        /// <summary>
        /// Called from the constructor, so an override runs before the body of any derived
        /// constructor and cannot rely on fields that body sets.
        /// </summary>
        protected virtual void Init(String url)
        {
            _componentDataService = ProxyFactory.CreateClientChannel<IComponentDataService>(url, 300);
            _streamedChanel = ProxyFactory.CreateClientStreamedChannel<IComponentDataService>(url, Timeout);
            _longOperationChanel = ProxyFactory.CreateClientLongOperationChannel<IComponentDataService>(url, Timeout);
            _token = new ComponentToken();
        }

        public void SetProjectId(Guid projectId){
            _token.ProjectId = projectId;
        }

        /// <summary>
        /// Adopts a session id obtained elsewhere and also stamps it into the cached parameters, so
        /// expiry matching and Relogin use the same id.
        /// </summary>
        public void SetSessionId(ParametersDictionary loginParameters, Guid id)
        {
            _token.SessionId = id;
            _cashedLoginParameters = loginParameters; 
            _cashedLoginParameters.SessionId = id;
        }
        
        public Guid GetProjectId()
        {
            return _token.ProjectId;
        }

        public ComponentToken Token { get { return _token; } }

        public String Url { get { return _url; } }

        protected override bool ProcessException(System.ServiceModel.ExceptionDetail detail)
        {
            // Example: with cached SessionId X the expected text is "Session expired. Id = X.";
            // only an exact match triggers a relogin, and any other fault returns false.
            String message = String.Format("Session expired. Id = {0}.",
                   _cashedLoginParameters.SessionId);
            if (detail.Message == message)
            {
                // The result of Relogin is ignored, so this path returns true even when the new
                // login failed.
                Relogin();
                return true;
            }
         
            return false;
        }

        public bool IsCloud()
        {
            return _componentDataService.IsCloud();
        }

        public Guid Login(ParametersDictionary parameters)
        {
            User user;
            Guid id = _componentDataService.Login(parameters, out user);
            _token.SessionId = id;
            _cashedLoginParameters = parameters;
            _cashedLoginParameters.SessionId = id;
            return id;
        }

        public Guid Login(ParametersDictionary parameters, out User user)
        {
            Guid id = _componentDataService.Login(parameters, out user);
            _token.SessionId = id;
            _cashedLoginParameters = parameters;
            _cashedLoginParameters.SessionId = id;
            return id;
        }

        public void Logout()
        {
            _componentDataService.Logout(null, _token);
        }

        /// <summary>
        /// Returns false if Login throws, leaving the token on the old session id; the lock keeps
        /// concurrent relogins from running Login at the same time.
        /// </summary>
        protected bool Relogin()
        {
            try
            {
                _needRelogin = true;
                lock (_reloginLock)
                {
                    if (_needRelogin)
                    {
                        Login(_cashedLoginParameters);
                        _needRelogin = false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
