/*
 * Keeps session objects for the whole process in one shared cache keyed by session id, reached
 * through the lazily created singleton from GetInstance. StartSession adds sessions and GetSession
 * reads them back. EndSession or TerminateSession removes them and disposes any session that
 * implements IDisposable.
 */
using System;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using log4net;

namespace WcfDataService.Code
{
    public class SessionProvider
    {
        private SessionProvider()
        {
            // The cache is built with a one-hour time span and the class logger.
            _sessions = new Cache<object>(TimeSpan.FromHours(1), _logger);
            _logger.Info($"Create {nameof(SessionProvider)} object");
            _logger.Info("Create session provider");
        }

        /// <summary>
        /// Being volatile, together with the second null check inside the lock, ensures concurrent
        /// first callers create only one instance.
        /// </summary>
        static volatile SessionProvider _instance;

        private static readonly ILog _logger = log4net.LogManager.GetLogger(typeof(SessionProvider));
        private readonly Cache<object> _sessions;
        private static readonly object _lockObj = new object();

        public static SessionProvider GetInstance()
        {
            if (_instance == null)
            {
                lock (_lockObj)
                {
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
            object ses = _sessions.Extract(sessionId);
            DisposeSession(ses);
            _logger.InfoFormat("Session {0} removed ", sessionId);
        }

        /// <summary>
        /// Unlike EndSession, uses TryExtract, so an id that is no longer present is ignored
        /// without logging.
        /// </summary>
        public void TerminateSession(Guid sessionId)
        {
            if (_sessions.TryExtract(sessionId, out object ses))
            {
                DisposeSession(ses);
                _logger.InfoFormat("Session {0} terminated ", sessionId);
            }
        }

        private void DisposeSession(object session)
        {
            if (session is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// The stored object is cast to T, so asking with a type the session does not have throws
        /// InvalidCastException.
        /// </summary>
        public T GetSession<T>(Guid sessionId)
        {
            return (T)_sessions[sessionId];
        }
    }
}
