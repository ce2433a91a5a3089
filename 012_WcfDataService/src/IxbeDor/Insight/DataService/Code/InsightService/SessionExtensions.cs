/*
 * Tracks, per project, which data-load process ids are running for a user session. When the
 * storage reports load balancing, each server keeps its own SessionData document for the session,
 * matched by session id and machine name and saved back through the storage after a change.
 * Otherwise the session's in-memory SessionData is the only record. Adding writes only to the
 * current machine's record, while removal and lookup go through every record of the session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager;

namespace IxbeDor.Insight.DataService.Code.InsightService
{
    public static class SessionExtensions
    {
        public static void AddRunningDataLoads(this Session session, IDocumentStorage storage, Guid projectId, Guid processId)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            if (storage == null) throw new ArgumentNullException(nameof(storage));

            // With load balancing this may be a new record not yet in storage; the SaveDocument
            // call below stores it.
            var sessionData = GetMachineSessionData(storage, session);

            if (!sessionData.RunningDataLoads.TryGetValue(projectId, out var dataLoads))
            {
                dataLoads = new List<Guid>();
                sessionData.RunningDataLoads.Add(projectId, dataLoads);
            }

            dataLoads.Add(processId);

            // Without load balancing the returned record is session.SessionData itself, so the
            // list change already lands on the session and nothing is saved.
            if (storage.LoadBalancingEnabled)
                storage.SaveDocument(sessionData, session.User);
        }

        public static void RemoveRunningDataLoads(this Session session, IDocumentStorage storage, Guid projectId, IEnumerable<Guid> processIds = null, bool isExclude = false)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            if (storage == null) throw new ArgumentNullException(nameof(storage));

            // Duplicate ids in processIds collapse in the set.
            var processes = processIds?.ToHashSet();

            foreach (var sessionData in GetAllSessionData(storage, session))
            {
                if (sessionData.RunningDataLoads.TryGetValue(projectId, out var dataLoads))
                {
                    // The count snapshot lets the save be skipped when nothing was removed. With
                    // isExclude false, ids in processes are removed; with isExclude true, every id
                    // not in processes is removed; with processIds null, the list is cleared
                    // whatever isExclude says.
                    var count = dataLoads.Count;

                    // Use `XOR` operator to combinate exclusion and processes flags
                    if (processes != null) dataLoads.RemoveAll(id => isExclude ^ processes.Contains(id));
                    else dataLoads.Clear();

                    if (storage.LoadBalancingEnabled && count != dataLoads.Count)
                        storage.SaveDocument(sessionData, session.User);
                }
            }
        }

        /// <summary>
        /// Concatenates the project's ids from every record of the session. A record without the
        /// project adds nothing, and an id stored on two servers appears twice.
        /// </summary>
        public static ReadOnlyCollection<Guid> GetRunningDataLoads(this Session session, IDocumentStorage storage, Guid projectId) =>
            GetAllSessionData(storage, session)
                .SelectMany(data => data.RunningDataLoads.GetValueOrDefault(projectId, null) ?? Enumerable.Empty<Guid>(), (data, dataload) => dataload)
                .ToReadOnlyList();

        private static SessionData GetMachineSessionData(IDocumentStorage storage, Session session)
        {
            if (storage == null) throw new ArgumentNullException(nameof(storage));
            if (session == null) throw new ArgumentNullException(nameof(session));

            if (!storage.LoadBalancingEnabled)
                return session.SessionData;

            var server = InsightServiceProvider.GetMachineName();

            // Server names are matched ignoring case.
            var sessionData = GetAllSessionData(storage, session)
                .FirstOrDefault(data => StringComparer.OrdinalIgnoreCase.Equals(data.Server, server));

            if (sessionData == null)
            {
                // Session id and server are set so that GetAllSessionData and the match above find
                // this record once it is saved.
                sessionData = new SessionData();
                sessionData.SessionId = session.Id;
                sessionData.Server = server;
            }

            return sessionData;
        }

        private static IEnumerable<SessionData> GetAllSessionData(IDocumentStorage storage, Session session)
        {
            if (storage == null) throw new ArgumentNullException(nameof(storage));
            if (session == null) throw new ArgumentNullException(nameof(session));

            // Wrapping the in-memory record lets callers iterate the same way in both modes.
            if (!storage.LoadBalancingEnabled)
                return Sequence.Single(session.SessionData);

            return storage.GetAllDocuments<SessionData>()
                .Where(data => data.SessionId == session.Id);
        }
    }
}
