/*
 * Shares queue work among several service instances that use one stage database. It does this by
 * splitting 100 hash buckets ("turf") among the live instances. Each instance record holds a
 * status (UP, DOWN, WAIT, READY), a LastRun time and a turf string such as "0:49".
 * ReloadInstanceMap watches for instances that have gone stale or lack turf and calls
 * RedistributeTurf under a database lock. RedistributeTurf writes new ranges with WAIT status,
 * then ReloadSelfAndWaitForOthers polls until no record is waiting. The resulting _hashKeyMap is
 * passed to every StageDBQueue read, and ReadSessions sorts what it gets by end time.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PADService
{
    public class StageDB
    {
        /// <summary>
        /// Status codes are stored in the instance records; other instances read and write the same
        /// values.
        /// </summary>
        private const int UP = 0;
        private const int DOWN = 1;
        private const int WAIT = 2;
        private const int READY = 3;

        /// <summary>
        /// Rebuilt as 100 slots on each reload. Each slot holds the name of the instance owning
        /// that bucket, or null. Slot 0's owner counts as the main instance.
        /// </summary>
        private static string[] _hashKeyMap = null;
        /// <summary>
        /// The turf this instance last applied, compared with its database record to detect a
        /// changed assignment.
        /// </summary>
        private static string _turfString = null;
        /// <summary>
        /// Maps an instance name to when it was first seen stale. An instance is put down only
        /// after this time and its LastRun are both older than MaxWait.
        /// </summary>
        private static Dictionary<string, DateTime> _downCandidates = new Dictionary<string, DateTime>();

        public static int MaxWait
        {
            // Given in seconds; a WriteDBInterval of 5 gives 500 seconds.
            get { return Processor.WriteDBInterval * 100; }
        }

        public static string MachineName
        {
            get { return Processor.Url; }
        }

        public static bool IsMainInstance
        {
            get { return _hashKeyMap != null && _hashKeyMap[0] == MachineName; }
        }

        /// <summary>
        /// Creates the tables before the first map load. Errors are logged and not rethrown, so
        /// Start goes on to create its timer.
        /// </summary>
        public static void Init()
        {
            try
            {
                Log.Trace("Init");
                StageDBLock.CreateIfNotExists();
                StageDBInstance.CreateIfNotExists();
                StageDBQueue.CreateIfNotExists();
                ReloadInstanceMap(1);
            }
            catch (Exception e)
            {
                Log.Error(e, "StageDB.Init");
            }
        }

        private static void ReadTurf(IEnumerable<StageDBInstance.Info> ii)
        {
            // DOWN instances are skipped, so their buckets stay null until turf is redistributed.
            foreach (var i in ii)
                if (i.Status != DOWN)
                    SetTurf(i.Name, i.Turf, _hashKeyMap);
        }

        private static void ResetTurf(IEnumerable<StageDBInstance.Info> ii, StageDBInstance.Info i)
        {
            // Adopts the new turf, resets Processor, rebuilds the map and marks this instance
            // READY in its record.
            Log.Trace("Turf", _turfString, i.Turf);
            _turfString = i.Turf;
            Processor.Reset();
            ReadTurf(ii);
            StageDBInstance.Update(MachineName, null, "turf read and queue reloaded at " + DateTime.UtcNow + "\n" + i.Comment, READY, -1);
        }

        /// <summary>
        /// Clears the slots already owned by mn, then applies comma-separated entries. An "a:b"
        /// range is clamped to the array bounds and a single number sets one slot; unparsable
        /// entries are ignored. For example, "0:49,75" on 100 slots assigns slots 0 to 49 and slot
        /// 75.
        /// </summary>
        public static void SetTurf(string mn, string trf, string[] hashKeyMap)
        {
            for (int i = 0; i < hashKeyMap.Length; i++)
                if (hashKeyMap[i] == mn)
                    hashKeyMap[i] = null;

            if (string.IsNullOrWhiteSpace(trf))
                return;

            foreach (var s in trf.Split(','))
            {
                int n1, n2, n3;
                if (s.IndexOf(':') >= 0)
                {
                    var parts = s.Split(':');
                    if (int.TryParse(parts[0].Trim(), out n1) && int.TryParse(parts[1].Trim(), out n2))
                    {
                        if (n1 < 0)
                            n1 = 0;
                        if (n2 >= hashKeyMap.Length)
                            n2 = hashKeyMap.Length - 1;
                        for (int j = n1; j <= n2; j++)
                            hashKeyMap[j] = mn;
                    }
                }
                else if (int.TryParse(s.Trim(), out n3))
                    hashKeyMap[n3] = mn;
            }
        }

        public static bool ReloadInstanceMap(int count)
        {
            ReloadSelfAndWaitForOthers(false);

            var instances = StageDBInstance.GetAll();
            // With WriteDBInterval 5, another instance whose LastRun is over 50 seconds old
            // becomes a down candidate. A later call redistributes only after 500 seconds have
            // passed both since its LastRun and since it was first seen stale.
            var old = DateTime.UtcNow.AddSeconds(-10 * Processor.WriteDBInterval);
            foreach (var info in instances)
            {
                if (info.Status != DOWN && info.Name != MachineName && info.LastRun != null && info.LastRun < old)
                {
                    if (_downCandidates.ContainsKey(info.Name))
                    {
                        if ((DateTime.UtcNow.Subtract((DateTime)info.LastRun).TotalSeconds > MaxWait) && 
                            (DateTime.UtcNow.Subtract(_downCandidates[info.Name]).TotalSeconds > MaxWait))
                            return RedistributeTurf(info.LastRun);
                    }
                    else
                        _downCandidates.Add(info.Name, DateTime.UtcNow);
                }
                else if (_downCandidates.ContainsKey(info.Name))
                    _downCandidates.Remove(info.Name);

                // Finding this instance marked DOWN, or an UP instance with no turf, forces a
                // redistribution with no instance to put down.
                if ((info.Status == DOWN && info.Name == MachineName) ||
                    (info.Status == UP && string.IsNullOrWhiteSpace(info.Turf)))
                    return RedistributeTurf(null);
            }

            return true;
        }

        private static bool RedistributeTurf(DateTime? oldestLastRun)
        {
            // Only the lock holder redistributes. Without the lock this returns false and the
            // current map is left as it is.
            if (!StageDBLock.Acquire())
            {
                Log.Trace("Failed to acquire lock & redistribute turf!");
                return false;
            }
            
            _downCandidates.Clear();

            try
            {
            do
            {
                var liveInstances = new List<StageDBInstance.Info>();

                foreach (var info in StageDBInstance.GetAll())
                {
                    // Instances idle at or before the stale time that triggered this are marked
                    // DOWN and get no range.
                    if (info.Status != DOWN && info.Name != MachineName && info.LastRun != null && oldestLastRun != null && info.LastRun <= oldestLastRun)
                    {
                        Log.Info(null, "\"{0}\" detected that \"{1}\" has been idle for {2} seconds", MachineName, info.Name, DateTime.UtcNow.Subtract((DateTime)info.LastRun).TotalSeconds);
                        StageDBInstance.Update(info.Name, null, "put down by " + MachineName + " at " + DateTime.UtcNow, DOWN, -1);
                        info.Status = DOWN;
                        continue;
                    }

                    if (info.Status == UP && string.IsNullOrWhiteSpace(info.Turf))
                        Log.Info(null, "\"{0}\" detected that \"{1}\" has no turf", MachineName, info.Name);
                    else if (info.Status == DOWN && info.Name == MachineName)
                    {
                        Log.Info(null, "\"{0}\" is up now", MachineName);
                        // Coming back up clears the applied turf, so the new range is always read
                        // in afresh.
                        _turfString = null;
                        StageDBInstance.Update(info.Name, "", "up at " + DateTime.UtcNow, UP, -1);
                        info.Status = UP;
                    }

                    if (info.Status != DOWN)
                        liveInstances.Add(info);
                }

                var first = true;
                var lastNumber = -1;
                foreach (var info in liveInstances)
                {
                    var firstNumber = lastNumber + 1;
                    if (first)
                    {
                        // Any remainder goes to the first instance. With 3 live instances, the
                        // first gets 0:33 (33+1-1), then 34:66 and 67:99.
                        lastNumber = 100/liveInstances.Count + 100%liveInstances.Count - 1;
                        first = false;
                    }
                    else
                        lastNumber += 100/liveInstances.Count;
                    var turf = string.Format("{0}:{1}", firstNumber, lastNumber);
                    // WAIT status makes each instance pick up its new range in
                    // ReloadSelfAndWaitForOthers. The loop repeats whenever some instance fails to
                    // do so in time.
                    StageDBInstance.Update(info.Name, turf, "turf updated by " + MachineName + " at " + DateTime.UtcNow + "\n" + info.Comment, WAIT, -1);
                    Log.Info(null, "\"{0}\" turf = \"{1}\"", info.Name, turf);
                }
            }
            while (!ReloadSelfAndWaitForOthers(true));
            }
            finally
            {
                // The lock is released even if a database call throws.
                StageDBLock.Release();
            }
            return true;
        }

        private static bool ReloadSelfAndWaitForOthers(bool postRedistribution)
        {
            // Own record UP with unchanged turf just rebuilds the map. A DOWN record clears
            // everything and returns false. Otherwise a changed turf is applied unless the record
            // is still WAIT. A missing own record throws.
            _hashKeyMap = new string[100];

            var ii = StageDBInstance.GetAll();
            
            var found = false;
            foreach (var i in ii)
                if (i.Name == MachineName)
                {
                    found = true;
                    if (i.Status == UP && i.Turf == _turfString)
                    {
                        ReadTurf(ii);
                        return true;
                    }
                    if (i.Status == DOWN)
                    {
                        _turfString = null;
                        Processor.Reset();
                        return false;
                    }
                    if (i.Status != WAIT && i.Turf != _turfString)
                        ResetTurf(ii, i);
                    break;
                }

            if (!found)
                throw new Exception("Instance record not found");

            var cont = true;
            var allReady = false;
            var seconds = 0;
            // Polls once a second while any record is WAIT. Its own WAIT is applied at once; other
            // instances get MaxWait from their LastRun. After that a post-redistribution call
            // marks them DOWN, and either call returns false.
            while (cont)
            {
                cont = false;
                allReady = false;
                ii = StageDBInstance.GetAll();
                foreach (var i in ii)
                {
                    if (i.Status == WAIT)
                    {
                        if (i.LastRun == null)
                            i.LastRun = new DateTime(2000, 1, 1);

                        if (i.Name == MachineName)
                        {
                            ResetTurf(ii, i);
                            cont = true;
                            continue;
                        }
                        if (DateTime.UtcNow.Subtract((DateTime) i.LastRun).TotalSeconds < MaxWait)
                        {
                            cont = true;
                            continue;
                        }

                        if (postRedistribution)
                        {
                            StageDBInstance.Update(i.Name, null, "was inactive for too long, put down by " + MachineName, DOWN, -1);
                            Log.Trace("Down", i.Name);
                        }
                        return false;
                    }

                    if (i.Status == READY)
                        allReady = true;
                }

                Thread.Sleep(1000);
                seconds++;
                StageDBInstance.Update();
            }

            // The ready log and bulk status update happen only when the final poll found no WAIT
            // record and at least one READY record.
            if (allReady)
            {
                Log.Info(null, "All instances ready, back to work");
                StageDBInstance.Update(null, null, null, UP, READY);
            }

            return true;
        }

        /// <summary>
        /// Sessions are ordered by EndTime, then by SessionNumber when both are numbered; other
        /// ties count as equal. Both EndTimes must be non-null.
        /// </summary>
        private static int CompareSessions(Session a, Session b)
        {
            if (a == b)
                return 0;

            var x = a.EndTime.Value.CompareTo(b.EndTime.Value);
            if (x != 0)
                return x;

            var asn = a as NumberedSession;
            var bsn = b as NumberedSession;
            if (asn != null && bsn != null)
                x = asn.SessionNumber.CompareTo(bsn.SessionNumber);

            return x;
        }

        public static void Trace(string code, Session s)
        {
        }


        public static IEnumerable<Batch> ReadBatches()
        {
            return StageDBQueue.Read<Batch>(null, 0, null, _hashKeyMap);
        }

        /// <summary>
        /// When the read likely hit its limit (LastRowsRead at least max/2, e.g. 500 for max 1000),
        /// numbered sessions at or after the last end time are dropped so they are read whole next
        /// time. This happens only when the last end time is later than the first, so a page that
        /// all shares one time is not emptied.
        /// </summary>
        public static List<Session> ReadSessions(DateTime? until, int max, out DateTime sessionQueueReadUpTo)
        {
            var ret = new List<Session>(StageDBQueue.Read<Session>(until, max, null, _hashKeyMap));
            if (ret.Count > 1 && max > 0 && StageDBQueue.LastRowsRead >= max/2)
            {
                var lastSession = ret[ret.Count - 1];
                if (lastSession != null && lastSession.EndTime > ret[0].EndTime)
                {
                    if (lastSession is NumberedSession)
                        // last session will be replaced by ReadBatch().GetNextSession() and must be removed 
                        ret.RemoveAt(ret.Count - 1);
                    // there may be other sesions with same time from previous read
                    for (var i = ret.Count - 1; i >= 0; i--)
                    {
                        var ns = ret[i] as NumberedSession;
                        if (ns != null && ns.EndTime >= lastSession.EndTime)
                            ret.RemoveAt(i);
                    }
                }
            }

            for (var i = 0; i < ret.Count; i++)
                Trace("=", ret[i]);

            // bubble sort
            var loops = ret.Count;
            // Each pass sorts only up to the last swap position, so an already-sorted list ends
            // after one pass.
            do
            {
                var last = 0;
                for (var i = 1; i < loops; i++)
                {
                    if (CompareSessions(ret[i - 1], ret[i]) > 0)
                    {
                        Trace("-", ret[i]);
                        Trace("+", ret[i - 1]);
                        var tmp = ret[i - 1];
                        ret[i - 1] = ret[i];
                        ret[i] = tmp;
                        last = i;
                    }
                }
                loops = last;
            } while (loops != 0);

            for (var i = 0; i < ret.Count; i++)
                Trace("<", ret[i]);

            // The caller gets the latest end time read, or the current time when nothing was read.
            sessionQueueReadUpTo = ret.Count > 0 ? ret[ret.Count - 1].EndTime.Value : DateTime.UtcNow;

            return ret;
        }

        public static Batch ReadBatch(string guid)
        {
            // Returns the first batch read for the guid, or null when there is none.
            foreach (Batch batch in StageDBQueue.Read<Batch>(null, 0, guid, _hashKeyMap))
                return batch;

            return null;
        }
    }
}
