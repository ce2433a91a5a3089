/*
 * Keeps the active profiler session for one database and forwards session and query work to
 * ProfilerMetadata, passing the stored connection information. Initialize must run first and only
 * once: it stores the connection data and loads whatever session the database reports as current.
 * StartSession, EndSession and AddQuery then replace or read the shared CurrentSession field, and
 * SyncRoot serializes the locked accesses to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ProfilerService
    {
        /// <summary>
        /// Set only by Initialize; IsInitialized reports whether that has happened.
        /// </summary>
        private ConnectionInformation ConnectionInformation { get; set; }

        private ProfilerSession CurrentSession { get; set; }

        public bool IsInitialized => ConnectionInformation != null;

        public bool IsStarted
        {
            // Lets the debugger step over this locked getter.
            [DebuggerStepThrough]
            get { lock(SyncRoot) return CurrentSession != null; }
        }

        public void Initialize(ConnectionInformation connectionInformation)
        {
            if(connectionInformation == null)
                throw new ArgumentNullException(nameof(connectionInformation));

            // Both checks run inside the lock, so two concurrent Initialize calls cannot both pass
            // them.
            lock(SyncRoot)
            {
                if(ConnectionInformation != null)
                    throw new InvalidOperationException("ConnectionInformation != null");

                if(CurrentSession != null)
                    throw new InvalidOperationException("CurrentSession != null");

                // This is assigned before the lookup because FindCurrentSession is given this
                // property.
                ConnectionInformation = connectionInformation;

                var currentSession = ProfilerMetadata.FindCurrentSession(ConnectionInformation);

                Log.Print("ProfilerService initialized with \"{0}\"", SessionString(currentSession, "<Empty Session>"));

                CurrentSession = currentSession;
            }
        }

        public ProfilerSession GetCurrentSession()
        {
            ProfilerSession result;
            // The field is read under the lock and returned as a snapshot, so the caller keeps a
            // stable reference even if another thread starts or ends a session afterwards.
            lock(SyncRoot) result = CurrentSession;
            return result;
        }

        public ProfilerSession GetLastSession() => ProfilerMetadata.FindLastSession(ConnectionInformation);

        public int GetQueriesCount(Guid sessionId) => ProfilerMetadata.GetQueriesCount(ConnectionInformation, sessionId);

        private object SyncRoot { get; } = new object();

        public LogWriter Log { get; } = LogWriter.Create(typeof(ProfilerService), false);

        public ProfilerSession StartSession(DateTime started, string name = null, string description = null, string user = null)
        {
            lock(SyncRoot)
            {
                var session = ProfilerMetadata.StartSession(ConnectionInformation, started, name, description, user);

                Log.Print("ProfilerService started new session \"{0}\"", SessionString(session));

                // The new session replaces CurrentSession; no earlier session is ended here.
                CurrentSession = session;

                return session;
            }
        }

        public void EndSession(DateTime ended)
        {
            lock(SyncRoot)
            {
                var currentSession = CurrentSession;
                // With no current session the call does nothing and nothing is written to the
                // database.
                if(currentSession != null)
                {
                    Log.Print("ProfilerService ending session \"{0}\"", SessionString(currentSession));

                    ProfilerMetadata.EndSession(ConnectionInformation, currentSession.Id, ended);

                    // Instead of clearing the field, this reloads the current session, so the
                    // field ends up null or holds whichever session ProfilerMetadata still reports
                    // as current.
                    CurrentSession = ProfilerMetadata.FindCurrentSession(ConnectionInformation);
                }
            }
        }

        public void ClearEndedSessions()
        {
            Log.Print("ProfilerService clearing ended sessions");

            ProfilerMetadata.DeleteEndedSessions(ConnectionInformation);

            CurrentSession = ProfilerMetadata.FindCurrentSession(ConnectionInformation);
        }

        public void AddQuery(IQueryParameters query, TimeSpan executionTime, bool log = false)
        {
            // This takes a locked snapshot, then writes outside the lock; with no active session
            // the query is dropped without a message or an error.
            var currentSession = GetCurrentSession();

            if (currentSession != null)
            {
                // The log flag only controls this message; the query is stored either way.
                if (log)
                {
                    Log.Print("ProfilerService adds query to a session \"{0}\"", SessionString(currentSession));
                }

                ProfilerMetadata.AddQuery(ConnectionInformation, currentSession.Id, query, executionTime);
            }
        }

        public IQueryParameters[] GetQueries(Guid sessionId, IEnumerable<SourceId> projects = null)
        {
            return ProfilerMetadata.GetQueries(ConnectionInformation, sessionId, projects, Log);
        }

        /// <summary>
        /// For a missing session this returns emptyValue, or an empty string when that is null.
        /// Otherwise it formats the fields through LogBuilder, including Id, which
        /// ProfilerSession.ToString leaves out.
        /// </summary>
        private static string SessionString(ProfilerSession session, string emptyValue = null)
        {
            if(session == null)
                return emptyValue ?? string.Empty;

            return new LogBuilder(null, false, 0, 0)
                .Value("Name", session.Name)
                .Value("Description", session.Description)
                .Value("User", session.User)
                .Value("Started", session.Started)
                .Value("Ended", session.Ended)
                .Value("Id", session.Id).ToString();
        }
    }
}
