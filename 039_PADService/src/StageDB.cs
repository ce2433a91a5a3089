/*
 * Coordinates several service instances that share one stage database by splitting 100 hash slots
 * among them. Each instance record holds a status and a turf string such as "0:33". The local
 * _hashKeyMap maps every slot to the machine name that owns it, and queue reads filter by that
 * map. ReloadInstanceMap rebuilds the map and watches other instances for staleness. When one
 * stays idle too long, when an online one has no turf, or when this instance is offline, it calls
 * RedistributeTurf, which rewrites turfs under a database lock and waits until the instances have
 * re-read them. ReadSessions then returns this instance's queued sessions ordered by end time.
 */
using IxbeDor.Insight.DBCore;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

namespace PADService
{
    public class StageDB
    {
        public static int MaxWait
        {
            get
            {
                // Seconds an instance may stay silent before it is treated as down. With
                // WriteDBInterval 5 this is 500.
                return Processor.WriteDBInterval * 100;
            }
        }

        /// <summary>
        /// 100 slots, each holding the name of the owning machine or null. The map is rebuilt on
        /// every reload.
        /// </summary>
        private static string[] _hashKeyMap = null;
        /// <summary>
        /// The turf string this instance last applied. When the stored turf no longer matches it,
        /// ResetTurf runs.
        /// </summary>
        private static string _turfString = null;

        public static string MachineName;

        public static bool IsMainInstance
        {
            get
            {
                // The owner of slot 0 counts as the main instance. The result is false before any
                // map is built.
                return (_hashKeyMap != null && _hashKeyMap[0] == MachineName);
            }
        }

        /// <summary>
        /// Instances seen stale, each with the time it was first seen so. A name is removed once
        /// its record looks fresh again.
        /// </summary>
        private static Dictionary<string, DateTime> _downCandidates = new Dictionary<string, DateTime>();

        public static void Init()
        {
            try
            {
                // Creates the instance, lock and queue tables before reading the map. Failures are
                // logged and not rethrown, so Start continues.
                StageDBInstance.CreateIfNotExists();
                StageDBLock.CreateIfNotExists();
                StageDBQueue.CreateIfNotExists();
                ReloadInstanceMap(1);
                Log.Trace("Init");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "StageDB.Init");
            }
        }

        private static void ReadTurf(IEnumerable<StageDBInstance.Info> ii)
        {
            // fill the hash key map with the turf of every instance that is not offline
            foreach (StageDBInstance.Info i in ii)
            {
                // Instances are applied in list order, so where turfs overlap, the later instance
                // owns the slot.
                if (i.Status != StageDBInstance.OFFLINE)
                {
                    SetTurf(i.Name, i.Turf, _hashKeyMap);
                }
            }
        }

        private static void ResetTurf(IEnumerable<StageDBInstance.Info> ii, StageDBInstance.Info i)
        {
            // regen stuff
            Log.Trace("Turf", _turfString, i.Turf);
            // Records the turf before Processor.Reset so the next reload treats it as current.
            // Afterwards this instance is marked UPDATING, which the wait loop reads as ready.
            _turfString = i.Turf;
            Processor.Reset();
            ReadTurf(ii);

            StageDBInstance.Update(
                MachineName,
                comment: "turf read and queue reloaded at " + DateTime.UtcNow + "\n" + i.Comment,
                status: StageDBInstance.UPDATING);
        }

        // produce hashKeyMap
        public static void SetTurf(string mn, string trf, string[] hashKeyMap)
        {
            // clear it first
            for (int i = 0; i < hashKeyMap.Length; i++)
            {
                // Clearing the machine's old slots first lets a smaller turf release them. An
                // empty turf leaves the machine with no slots.
                if (hashKeyMap[i] == mn)
                    hashKeyMap[i] = null;
            }
            if (string.IsNullOrWhiteSpace(trf))
                return;

            // after that, set values
            string[] toks = trf.Split(',');
            foreach(string tok in toks)
            {
                // Ranges are clamped to the map, so with 100 slots "-5:120" fills 0 to 99 and
                // "0:33,99" fills 0 to 33 plus 99. Tokens that do not parse are skipped.
                if (tok.IndexOf(':') >= 0)
                {
                    string[] ts = tok.Split(':');
                    int x, y;
                    if (int.TryParse(ts[0].Trim(), out x) && int.TryParse(ts[1].Trim(), out y))
                    {
                        if (x < 0) x = 0;
                        if (y >= hashKeyMap.Length) y = hashKeyMap.Length - 1;
                        for (int i = x; i <= y; i++)
                            hashKeyMap[i] = mn;
                    }
                }
                else
                {
                    int x;
                    if (int.TryParse(tok.Trim(), out x))
                    {
                        hashKeyMap[x] = mn;
                    }
                }
            }
        }

        // return true if map is updated
        public static bool ReloadInstanceMap(int count)
        {
            // Rebuilds this instance's own map first. The scan below only decides whether turf
            // must be redistributed.
            ReloadSelfAndWaitForOthers(false);

            // read from table
            IList<StageDBInstance.Info> ii = StageDBInstance.GetAll();
            // Another instance is stale when its last run is older than ten write intervals, which
            // is 50 seconds with WriteDBInterval 5.
            DateTime now = DateTime.UtcNow.AddSeconds(-10 * Processor.WriteDBInterval);
            foreach (StageDBInstance.Info i in ii)
            {
                if (i.Status != StageDBInstance.OFFLINE && i.Name != MachineName && i.LastRun.HasValue && i.LastRun.Value < now)
                {
                    // mark as offline if the instance has been idle for too long
                    if (_downCandidates.ContainsKey(i.Name))
                    {
                        // A stale instance is only recorded on first sighting. It triggers
                        // redistribution on a later call, once both its last run and that first
                        // sighting are more than MaxWait old.
                        if (DateTime.UtcNow.Subtract(i.LastRun.Value).TotalSeconds > MaxWait
                            && DateTime.UtcNow.Subtract(_downCandidates[i.Name]).TotalSeconds > MaxWait)
                            return RedistributeTurf(i.LastRun);
                    }
                    else
                        _downCandidates.Add(i.Name, DateTime.UtcNow);
                }
                else if (_downCandidates.ContainsKey(i.Name))
                    _downCandidates.Remove(i.Name);

                // regenerate turf if this instance is offline or has no turf
                if (i.Status == StageDBInstance.OFFLINE && i.Name == MachineName || i.Status == StageDBInstance.ONLINE && string.IsNullOrWhiteSpace(i.Turf))
                    return RedistributeTurf(null);
            }
            return true;
        }

        private static bool RedistributeTurf(DateTime? oldestLastRun)
        {
            // Only one instance may redistribute at a time. Failing to get the lock returns false
            // and leaves turfs untouched.
            if (!StageDBLock.Acquire(default(DateTime)))
            {
                // the attempt to change turf in another instance must've been failed...
                Log.Trace("Failed to acquire lock & redistribute turf!");
                return false;
            }
            _downCandidates.Clear();
            try
            {
            do
            {
                // regenerate turf from those with status=online;
                List<StageDBInstance.Info> ii = new List<StageDBInstance.Info>();
                foreach (StageDBInstance.Info i in StageDBInstance.GetAll())
                {
                    DateTime lastRun;
                    // Instances whose last run is at or before the stale one's are put down
                    // together. With a null oldestLastRun, none are.
                    if (i.Status != StageDBInstance.OFFLINE && i.Name != MachineName && i.LastRun.HasValue && oldestLastRun.HasValue && (lastRun = i.LastRun.Value) <= oldestLastRun)
                    {
                        Log.Info(null, "\"{0}\" detected that \"{1}\" has been idle for {2} seconds", MachineName, i.Name, DateTime.UtcNow.Subtract(i.LastRun.Value).TotalSeconds);
                        StageDBInstance.Update(i.Name, turf: null,
                            comment: "put down by " + MachineName + " at " + DateTime.UtcNow, status: StageDBInstance.OFFLINE);
                        i.Status = StageDBInstance.OFFLINE;
                    }
                    else if (i.Status == StageDBInstance.ONLINE && string.IsNullOrWhiteSpace(i.Turf))
                    {
                        Log.Info(null, "\"{0}\" detected that \"{1}\" has no turf", MachineName, i.Name);
                    }
                    else if (i.Status == StageDBInstance.OFFLINE && i.Name == MachineName)
                    {
                        Log.Info(null, "\"{0}\" is up now", MachineName);
                        // On coming back online, this instance clears its cached turf and stores
                        // an empty one, so it receives a share below.
                        _turfString = null;
                        StageDBInstance.Update(i.Name, "", "up at " + DateTime.UtcNow, StageDBInstance.ONLINE);
                        i.Status = StageDBInstance.ONLINE;
                    }
                    if (i.Status != StageDBInstance.OFFLINE)
                        ii.Add(i);
                }

                // assign new turf to all online instances
                bool f = true;
                int lb = -1;
                foreach (StageDBInstance.Info i in ii)
                {
                    int n = lb + 1;
                    if (f)
                    {
                        // Slots 0 to 99 are split evenly, with the remainder going to the first
                        // instance. With three instances the first gets 100/3 + 100%3 = 34 slots,
                        // giving 0:33, 34:66 and 67:99.
                        lb = 100 / ii.Count + 100 % ii.Count - 1;
                        f = false;
                    }
                    else
                        lb += 100 / ii.Count;
                    string trf = string.Format("{0}:{1}", n, lb);
                    StageDBInstance.Update(i.Name, turf: trf,
                        comment: "turf updated by " + MachineName + " at " + DateTime.UtcNow + "\n" + i.Comment,
                        status: StageDBInstance.TURF_ASSIGNED);
                    Log.Info(null, "\"{0}\" turf = \"{1}\"", i.Name, trf);
                }
            }
            while (!ReloadSelfAndWaitForOthers(true));
            }
            finally
            {
                StageDBLock.Release();
            }
            return true;
        }

        // return true if everyone else has read the new turf
        private static bool ReloadSelfAndWaitForOthers(bool postRedistribution)
        {
            // The map starts empty, so it stays empty when this instance is offline.
            _hashKeyMap = new string[100];
            IList<StageDBInstance.Info> ii = StageDBInstance.GetAll();

            // read own turf first
            bool f = false;
            foreach (StageDBInstance.Info i in ii)
            {
                if (i.Name == MachineName)
                {
                    f = true;
                    // An unchanged turf while online needs no coordination: the map is filled and
                    // the call returns at once.
                    if (i.Status == StageDBInstance.ONLINE && i.Turf == _turfString)
                    {
                        ReadTurf(ii);
                        return true;
                    }
                    if (i.Status == StageDBInstance.OFFLINE)
                    {
                        _turfString = null;
                        Processor.Reset();
                        return false;
                    }
                    // A newly assigned turf, or a stored turf equal to the cached one, is left to
                    // the wait loop. Any other change is applied here through ResetTurf.
                    if (i.Status == StageDBInstance.TURF_ASSIGNED || i.Turf == _turfString)
                        break;

                    ResetTurf(ii, i);
                    break;
                }
            }
            if (!f)
                throw new Exception("Instance record not found");

            // wait for others to update their turf
            bool goAhead = true, allReady = false;
            int n = 0;
            while (goAhead)
            {
                goAhead = false;
                allReady = false;
                ii = StageDBInstance.GetAll();
                foreach (StageDBInstance.Info i in ii)
                {
                    if (i.Status == StageDBInstance.TURF_ASSIGNED)
                    {
                        // A missing last run gets a fixed old value, so that instance counts as
                        // past MaxWait.
                        if (!i.LastRun.HasValue)
                            i.LastRun = new DateTime(2000, 1, 1);
                        if (i.Name == MachineName)
                        {
                            // This instance applies its assigned turf, which sets it to UPDATING.
                            // The loop then runs again to see the new statuses.
                            ResetTurf(ii, i);
                            goAhead = true;
                        }
                        else if (DateTime.UtcNow.Subtract(i.LastRun.Value).TotalSeconds >= MaxWait)
                        {
                            // An instance that leaves its assigned turf unread past MaxWait fails
                            // the wait. After a redistribution it is also marked offline, so the
                            // next pass leaves it out.
                            if (postRedistribution)
                            {
                                StageDBInstance.Update(i.Name, comment: "was inactive for too long, put down by " + MachineName, status: StageDBInstance.OFFLINE);
                                Log.Trace("Down", i.Name);
                            }
                            return false;
                        }
                        else
                            goAhead = true;
                    }
                    else if (i.Status == StageDBInstance.UPDATING)
                        allReady = true;
                }
                // Polls once a second until no instance remains in TURF_ASSIGNED.
                System.Threading.Thread.Sleep(1000);
                n += 1;
                StageDBInstance.Update();
            }
            // Once no instance is TURF_ASSIGNED, a bulk update with ONLINE and UPDATING runs if
            // the last pass saw any instance in UPDATING.
            if (allReady)
            {
                Log.Info(null, "All instances ready, back to work");
                StageDBInstance.Update(null, null, null, StageDBInstance.ONLINE, StageDBInstance.UPDATING);
            }
            return true;
        }

        private static int CompareSessions(Session a, Session b)
        {
            if (a == b)
                return 0;
            // Requires EndTime on both sessions. Ties are broken by SessionNumber only when both
            // are numbered; otherwise they stay equal.
            int r = a.EndTime.Value.CompareTo(b.EndTime.Value);
            if (r == 0)
            {
                NumberedSession ns_a = a as NumberedSession, ns_b = b as NumberedSession;
                if (ns_a != null && ns_b != null)
                {
                    r = ns_a.SessionNumber.CompareTo(ns_b.SessionNumber);
                }
            }
            return r;
        }

        public static void Trace(string code, Session s)
        {
        }

        public static IEnumerable<Batch> ReadBatches()
        {
            // Returns the queued batches that fall in this instance's slots.
            return StageDBQueue.Read<Batch>(null, 0, hashKeyMap: _hashKeyMap);
        }

        // read up to "max" rows of session data which belong to this instance
        public static List<Session> ReadSessions(DateTime? until, int max, out DateTime sessionQueueReadUpTo)
        {
            List<Session> ss = new List<Session>(StageDBQueue.Read<Session>(until, max, hashKeyMap: _hashKeyMap));
            // A read that reached at least half of max may have cut off sessions sharing the
            // latest EndTime. Numbered sessions at that time are therefore dropped so a later read
            // returns them together. For example, with max 100 and 70 rows ending at time T,
            // numbered sessions at T are removed and others stay. If every session shares one
            // EndTime, nothing is trimmed.
            if (ss.Count > 1 && max > 0 && StageDBQueue.LastRowsRead >= max / 2)
            {
                // trim off the sessions with EndTime equal to the largest one
                // because there may be some more sessions with that EndTime that are out of reach
                Session lastS = ss[ss.Count - 1];
                if (lastS != null && lastS.EndTime > ss[0].EndTime)
                {
                    if (lastS is NumberedSession)
                        ss.RemoveAt(ss.Count - 1);
                    for (int i = ss.Count - 1; i >= 0; i--)
                    {
                        NumberedSession ns = ss[i] as NumberedSession;
                        if (ns != null && ns.EndTime >= lastS.EndTime)
                            ss.RemoveAt(i);
                    }
                }
            }
            for (int i = 0; i < ss.Count; i++)
                Trace("=", ss[i]);
            // perform a bubbling to reorder the sessions
            int n = ss.Count;
            do
            {
                int m = 0;
                for (int i = 1; i < n; i++)
                {
                    if (CompareSessions(ss[i - 1], ss[i]) > 0)
                    {
                        Trace("-", ss[i]);
                        Trace("+", ss[i - 1]);
                        Session tmp = ss[i - 1];
                        ss[i - 1] = ss[i];
                        ss[i] = tmp;
                        m = i;
                    }
                }
                n = m;
            }
            while (n != 0);
            for (int i = 0; i < ss.Count; i++)
                Trace("<", ss[i]);
            // The read-up-to time is the last session's EndTime after sorting, or the current UTC
            // time when nothing was returned.
            sessionQueueReadUpTo = ss.Count <= 0 ? DateTime.UtcNow : ss[ss.Count - 1].EndTime.Value;
            return ss;
        }

        // get a batch by guid
        public static Batch ReadBatch(string guid)
        {
            // Returns the first batch with this GUID in this instance's slots, or null when there
            // is none.
            foreach (Batch b in StageDBQueue.Read<Batch>(null, 0, guid, _hashKeyMap))
            {
                return b;
            }
            return null;
        }
    }
}
