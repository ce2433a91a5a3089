/*
 * Keeps one process-wide store of session objects keyed by Guid, reached through GetInstance.
 * StartSession stores any object and GetSession casts it back to the caller's type. EndSession and
 * TerminateSession both remove the entry and dispose it if it implements IDisposable;
 * TerminateSession does nothing when the id is absent.
 */
using System;
using System.Timers;
namespace WcfDataService.Code
{
    public class SessionProvider
    {
        /// <summary>
        /// Marked volatile so the double-checked read in GetInstance sees a fully built instance.
        /// </summary>
        private static volatile SessionProvider _instance;
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SessionProvider));
        private readonly Cache<object> _sessions;

        private SessionProvider()
        {
            // The store is given a one-hour span and shares this class's logger.
            _sessions = new Cache<object>(new TimeSpan(1, 0, 0), _logger);
            _logger.Info("Create SessionProvider object");
            _logger.Info("Create session provider");
        }

        private static readonly object _lockObj = new object();

        public static SessionProvider GetInstance()
        {
            if (_instance == null)
            {
                lock (_lockObj)
                {
                    // Checked again under the lock so that two threads which both saw null create
                    // only one instance.
                    if (_instance == null)
                    {
                        _instance = new SessionProvider();
                    }
                }
            }

            return _instance;
        }

        public void StartSession<T>(Guid sessionId, T session)
        {
            _sessions.Add(sessionId, session);
            _logger.InfoFormat("Session {0} added ", sessionId);
        }

        public void EndSession(Guid sessionId)
        {
            var session = _sessions.Extract(sessionId);
            DisposeSession(session);
            _logger.InfoFormat("Session {0} removed ", sessionId);
        }
        public void TerminateSession(Guid sessionId)
        {
            object session;
            if (_sessions.TryExtract(sessionId, out session))
            {
                DisposeSession(session);
                _logger.InfoFormat("Session {0} terminated ", sessionId);
            }
        }

        private void DisposeSession(object session)
        {
            var disposable = session as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }

        public T GetSession<T>(Guid sessionId)
        {
            // A stored value of another type makes this cast throw InvalidCastException.
            return (T)_sessions[sessionId];
        }
    }
}
