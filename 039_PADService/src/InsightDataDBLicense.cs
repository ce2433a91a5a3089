/*
 * Saves polled station and volume license data to the InsightData database and projects future
 * volume license consumption. Station licenses are buffered and written in one transaction. Each
 * volume poll is collapsed into one statistic per key, with adjustments for expired one-time-use
 * licenses and periodic renewals worked out against the previous poll held in PrevVolLics or,
 * failing that, the newest stored row. These statistics join an in-memory history loaded once from
 * the stat history table; when the poll time passes the next-prediction mark, a least-squares line
 * fitted to each key's history is walked forward day by day into predicted rows. Both Save
 * overloads share static writers and caches under one lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.ApplicationResources;

namespace PADService
{
    /// <summary>
    /// All members are static, so the caches and writers below are shared across every caller in
    /// the process.
    /// </summary>
    public class InsightDataDBLicense
    {
        #region Column Name

        private const string m_csColumnID = "ID";
        private const string m_csColumnLicenseName = "LicenseName";
        private const string m_csColumnSerialNumber = "SerialNumber";
		private const string m_csColumnServerName = "ServerName";
		private const string m_csColumnReceivedDate = "ReceivedDate";
		private const string m_csColumnRemaining = "Remaining";
        private const string m_csColumnMaxAvailable = "MaxAvailable";
        private const string m_csColumnCombinedUsage = "CombinedUsage";
        private const string m_csColumnAdjusment = "Adjusment";

        private const string m_csColumnFullCount = "FullCount";
        private const string m_csColumnExpirationDate = "ExpirationDate";
        private const string m_csColumnRenewalDate = "RenewalDate";
        private const string m_csColumnLicensePeriods = "LicensePeriods";
        private const string m_csColumnVolumeLicenseType = "VolumeLicenseType";
        #endregion

        #region InsightDB Select Statement
        /// <summary>
        /// Builds a Select on the given table with one column for each public field of the type, in
        /// the order reflection returns them.
        /// </summary>
        private static Select Select(string table, Type type)
        {
            var statement = new Select(table);
            FieldInfo[] allFileds = type.GetFields();
            for (int i = 0; i < allFileds.Length; i++)
                statement.AddColumn(allFileds[i].Name);
            return statement;
        }
        #endregion

        #region Historical Volume License Statistics Caching 

        /// <summary>
        /// Fills the history cache once; later calls return at once because the dictionary is no
        /// longer null, so the cache is then kept current only by Save appending to it.
        /// </summary>
        public static void Load()
        {
            if (HistoricalVolLicStats != null) return;
            HistoricalVolLicStats = new Dictionary<string, List<VolumeLicenseStatistic>>();
            Select statement = new Select("Volume License Stat History");
            statement.AddColumn(m_csColumnID);
            statement.AddColumn(m_csColumnLicenseName);
            statement.AddColumn(m_csColumnSerialNumber);
            statement.AddColumn(m_csColumnServerName);
            statement.AddColumn(m_csColumnReceivedDate);
            statement.AddColumn(m_csColumnRemaining);
            statement.AddColumn(m_csColumnMaxAvailable);
            statement.AddColumn(m_csColumnCombinedUsage);
            statement.AddColumn(m_csColumnAdjusment);
            // Only rows received within the last Processor.LicHistoricalDaysUseToPredict days are
            // read, measured back from the current UTC time and converted with ToInsightTime
            // before comparison.
            statement.Where = new SQLMathExpression(new SQLColumn(statement.From, m_csColumnReceivedDate), SQLOperator.GreaterOrEqual,
                new SQLParameter(DbType.DateTime, InsightDataDB.Writer.ToInsightTime(DateTime.UtcNow.AddDays(-Processor.LicHistoricalDaysUseToPredict))));
            // Rows are ordered by ReceivedDate so that each key's list is built oldest first,
            // which the front trimming in Save depends on.
            statement.OrderItems.Add(new OrderByItem(new SQLColumn(statement.From, m_csColumnReceivedDate), EOrderByDirection.None));
            foreach (DataRow item in sql.Table(statement, "InsightData").Rows)
            {
                // Fields are read by position, so the initializer order must match the order of
                // the AddColumn calls above.
                int i = 0;
                var stat = new VolumeLicenseStatistic()
                {
                    ID = h.i32(item, i++),
                    LicenseName = h.str(item, i++),
                    SerialNumber = h.str(item, i++),
                    ServerName = h.str(item, i++),
                    ReceivedDate = h.dt(item, i++, DateTime.MinValue),
                    Remaining = h.i64(item, i++),
                    MaxAvailable = h.i64(item, i++),
                    CombinedUsage = h.i64(item, i++),
                    Adjusment = h.i64(item, i++)
                };
                // Groups statistics by their Key, appending in row order and creating the list the
                // first time a key appears.
                List<VolumeLicenseStatistic> stats = null;
                if (HistoricalVolLicStats.ContainsKey(stat.Key))
                    stats = HistoricalVolLicStats[stat.Key];
                else
                {
                    stats = new List<VolumeLicenseStatistic>();
                    HistoricalVolLicStats.Add(stat.Key, stats);
                }
                stats.Add(stat);
            }
        }

        #endregion

        #region Save to Database

        /// <summary>
        /// One writer per target table; each is cleared and refilled on every save, so the buffers
        /// hold only the current call's rows.
        /// </summary>
        private static InsightDataDB.Writer _writerStationLic = new InsightDataDB.Writer("Station License", null);
        private static InsightDataDB.Writer _writerVolLic = new InsightDataDB.Writer("Volume License", null);
        private static InsightDataDB.Writer _writerVolStats = new InsightDataDB.Writer("Volume License Stat History", null);
        private static InsightDataDB.Writer _writerVolStatsPredict = new InsightDataDB.Writer("Volume License Stat Predictive", null);
        /// <summary>
        /// Issued inside the save transaction just before new predictions are buffered into the
        /// predictive table.
        /// </summary>
        private static Delete _deleteVolLicStatsPredict = new Delete("Volume License Stat Predictive");

        /// <summary>
        /// Serializes both Save overloads, since they share the writers, PrevVolLics, the history
        /// cache and the prediction mark.
        /// </summary>
        private static object _lockFlag = new object();
        #region Override methods for station licenses

        /// <summary>
        /// Replaces the writer buffer with the given licenses and writes them in a single
        /// transaction.
        /// </summary>
        public static void Save(List<StationLicense> licenses)
        {
            lock (_lockFlag)
            {
                _writerStationLic.ClearBuffers();
                foreach (StationLicense item in licenses)
                    _writerStationLic.Buffer(item);
                try
                {
                    using (var connect = sql.Connection("InsightData"))
                    {
                        using (var transaction = sql.Transaction(connect))
                        {
                            _writerStationLic.Write(transaction);
                            transaction.Commit();
                        }
                    }

                }
                catch (Exception e)
                {
                    // Failures are only logged; the caller is not told, and the buffered rows stay
                    // until the next call clears them.
                    Log.Error(e, "Failed to save Station License info");
                }
            }
        }
        #endregion


        #region Override methods for volume licenses

        /// <summary>
        /// Prediction runs only for a poll later than this mark; after a successful commit it moves
        /// to one day past that poll, so a failed write leaves it unchanged and the next poll
        /// retries.
        /// </summary>
        private static DateTime m_oNextPredictive = DateTime.MinValue;
        /// <summary>
        /// Last seen license per tracking key: the license key plus expiration date for
        /// one-time-use licenses, the bare key for periodic ones. It lives only in memory, so
        /// GetLastestLic covers an empty map after a restart.
        /// </summary>
        private static Dictionary<string, VolumeLicense> PrevVolLics = new Dictionary<string, VolumeLicense>();
        /// <summary>
        /// Null until Load runs, which Save calls first under the lock.
        /// </summary>
        private static Dictionary<string, List<VolumeLicenseStatistic>> HistoricalVolLicStats = null;
        /// <summary>
        /// Reread from the database on each prediction run; if the read fails the previous value,
        /// initially DateTime.MinValue, is kept.
        /// </summary>
        private static DateTime m_oVolumLicTrendingProjStartDate = DateTime.MinValue;
        /// <summary>
        /// Aggregates one poll, updates the history cache, optionally recomputes predictions, and
        /// writes raw licenses, summaries and predictions in one transaction.
        /// </summary>
        public static void Save(List<VolumeLicense> licenses)
        {
            lock (_lockFlag)
            {
                Load();
                _writerVolStats.ClearBuffers();
                _writerVolLic.ClearBuffers();
                _writerVolStatsPredict.ClearBuffers();
                // licenses must hold at least one entry; the first entry's ReceivedDate stamps
                // every summary and drives the prediction window.
                DateTime polledTime = licenses[0].ReceivedDate;
                Dictionary<string, VolumeLicenseStatistic> summaryDict = new Dictionary<string, VolumeLicenseStatistic>();
                List<VolumeLicenseStatistic> predictedStats = new List<VolumeLicenseStatistic>();
                VolumeLicenseStatistic stat = null;
                string idx = "";
                VolumeLicense prevLic = null;
                //**** Handling Case: Volume Licenses of same "licensename, serialnumber and servername" could exist in 1 polling
                foreach (VolumeLicense item in licenses)
                {
                    stat = null;
                    // Several licenses can share a key in one poll, so their counts are summed
                    // into one statistic. Example: full 100 with remaining 40, plus full 50 with
                    // remaining 50, gives MaxAvailable 150, Remaining 90, CombinedUsage 60;
                    // identity fields come from the first license seen for the key.
                    if (!summaryDict.ContainsKey(item.Key))
                        summaryDict.Add(item.Key, new VolumeLicenseStatistic()
                        { ID = item.ID, LicenseName = item.LicenseName, SerialNumber = item.SerialNumber, ServerName = item.ServerName, ReceivedDate = polledTime });
                    stat = summaryDict[item.Key];
                    stat.Remaining += item.Remaining;
                    stat.MaxAvailable += item.FullCount;
                    stat.CombinedUsage = stat.MaxAvailable - stat.Remaining;
                    idx = "";
                    prevLic = null;
                    // ****Handled Data Condition: OTU Licenses (all licenses have same license name, serial number and server name) Remaining which expired are retired
                    //                           For OTUs that have not expired, Full Count will be provided
                    //                           For OTUs that have expired and auto renewed, expired OTU and renewed OTU will not have the same key (different ExpirationDate)
                    if (LicensePolling.IsOTUExpirable(item.VolumeLicenseType))
                    {
                        // Appending the expiration date keeps each one-time-use batch under its
                        // own entry, so an expired batch and its renewal are tracked apart.
                        idx = item.Key + item.ExpirationDate;
                        // A zero FullCount marks an expired batch; only then is an adjustment
                        // taken from its previous state.
                        if (item.FullCount == 0)
                        {
                            if (PrevVolLics.ContainsKey(idx))
                                prevLic = PrevVolLics[idx];
                            else
                                prevLic = GetLastestLic(item);
                            // The adjustment is the previous remaining minus full count, the
                            // negative of what that batch had used. Example: previous full 100,
                            // remaining 30 gives -70.
                            if (prevLic != null) // must be licenses being auto renewed
                                stat.Adjusment += prevLic.Remaining - prevLic.FullCount;
                            else
                                Log.Warning("Lack of Volume License data for adjustment calculating");
                        }
                        // Stored after the check, so the next poll compares against this poll's
                        // state.
                        PrevVolLics[idx] = item;
                    }
                    // ****Handled Data Condition: Consumption License (some licenses have same license name, serial number and server name) Remaining could be reset to Full Count (auto renewal or manual refresh)
                    //                           2 -> FullCount revised every month
                    //                           3 -> Year license (FullCount revised every year)
                    else if (LicensePolling.IsPeriodically(item.VolumeLicenseType))
                    {
                        // Periodic licenses use the bare key, which is also the key
                        // GetPeriodicallyLic reads during prediction.
                        idx = item.Key;
                        if (PrevVolLics.ContainsKey(idx))
                            prevLic = PrevVolLics[idx];
                        else
                            prevLic = GetLastestLic(item);
                        if (prevLic != null)
                        {
                            // A renewal is detected when RenewalDate moved forward by more than
                            // one day since the previous record. Example: previous full 500 with
                            // remaining 120 and a renewal date one month later adds -380 to
                            // Adjusment.
                            TimeSpan span = item.RenewalDate - prevLic.RenewalDate;
                            if (span.TotalDays > 1)
                                stat.Adjusment += prevLic.Remaining - prevLic.FullCount;
                        }
                        PrevVolLics[idx] = item;
                    }
                }
                // Appends this poll's summaries to the history so the fit below includes the
                // current values.
                foreach (VolumeLicenseStatistic summary in summaryDict.Values)
                {
                    if (HistoricalVolLicStats.ContainsKey(summary.Key))
                        HistoricalVolLicStats[summary.Key].Add(summary);
                    else
                        HistoricalVolLicStats.Add(summary.Key, new List<VolumeLicenseStatistic>() { summary });
                }

                // ****Volume License Predicts
                if (polledTime > m_oNextPredictive)
                {
                    try
                    {
                        // Reads only the first row of the configured projection start date.
                        Select statement = new Select("VolumeLicTrendingProjStartDate");
                        statement.AddColumn("Start Date");
                        statement.TopRecordsCount = 1;
                        var data = sql.Table(statement, "InsightData");
                        if (data.Rows.Count > 0)
                            m_oVolumLicTrendingProjStartDate = h.dt(data.Rows[0], 0, DateTime.MinValue);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Failed to read Volume License Trending Projection Start Date from database.");
                    }
                    // History used for fitting goes back at most six months from the poll, or less
                    // if the configured start date is later; dateToUse is the later of the two.
                    DateTime missingTimeThreshold = (DateTime)InsightDataDB.Writer.ToInsightTime(polledTime.AddMonths(-6));
                    DateTime dateToUse = m_oVolumLicTrendingProjStartDate.CompareTo(missingTimeThreshold) < 0 ? missingTimeThreshold : m_oVolumLicTrendingProjStartDate;
                    // Drops older entries from the front of each list until the first entry on or
                    // after dateToUse; this relies on lists being oldest first and permanently
                    // shrinks the cache.
                    foreach (List<VolumeLicenseStatistic> stats in HistoricalVolLicStats.Values)
                        while (stats.Count > 0)
                        {
                            if (stats[0].ReceivedDate.CompareTo(dateToUse) >= 0) break;
                            stats.RemoveAt(0);
                        }

                    foreach (List<VolumeLicenseStatistic> stats in HistoricalVolLicStats.Values)
                    {
                        // A line needs at least two points, so keys with fewer get no predictions.
                        if (stats.Count < 2)
                            continue;
                        double slope = 0, intercept = 0;
                        // Despite its name, accumDays is the running total of Adjusment values,
                        // starting from the history and growing with projected expiries and
                        // renewals.
                        long accumDays = stats.Sum(item => item.Adjusment);
                        long lastCombinedUsage = stats[stats.Count - 1].CombinedUsage;
                        long lastMaxAvailable = stats[stats.Count - 1].MaxAvailable;
                        long lastRemaining = stats[stats.Count - 1].Remaining;
                        DateTime firstDate = stats[0].ReceivedDate;
                        // Projection covers each day from the day after the poll through
                        // Processor.LicPredictPeriodDays days after it.
                        DateTime projDate = polledTime.AddDays(1);
                        DateTime end = polledTime.AddDays(Processor.LicPredictPeriodDays);
                        // Both helpers return copies, so draining and renewing them during
                        // projection leaves PrevVolLics untouched.
                        List<VolumeLicense> otuLics = GetOTULics(stats, projDate);
                        VolumeLicense periodicallyLic = GetPeriodicallyLic(stats);
                        GetSlopeIntercept(stats, ref slope, ref intercept);
                        // A zero denominator in the fit, when every point shares one ReceivedDate,
                        // yields NaN; keys with flat, falling or NaN trends are not projected.
                        if (slope <= 0 || double.IsNaN(slope))
                            continue;
                        while (projDate.CompareTo(end) <= 0)
                        {
                            long diff = 0;
                            if (otuLics.Count > 0)
                                foreach (VolumeLicense otu in otuLics)
                                {
                                    // When a still-counted batch passes its expiry, its unused
                                    // count leaves both totals and its negative usage joins the
                                    // day's adjustment; setting FullCount to zero handles each
                                    // batch once.
                                    if (otu.FullCount != 0 && projDate.CompareTo(otu.ExpirationDate) > 0)
                                    {
                                        diff += otu.Remaining - otu.FullCount;
                                        lastRemaining -= otu.Remaining;
                                        lastMaxAvailable -= otu.FullCount;
                                        otu.FullCount = 0;
                                    }
                                }
                            // On reaching the renewal date the license refills to its full count;
                            // the date then moves one month when LicensePeriods is 2, otherwise
                            // one year.
                            if (periodicallyLic != null && projDate.CompareTo(periodicallyLic.RenewalDate) >= 0)
                            {
                                diff += periodicallyLic.Remaining - periodicallyLic.FullCount;
                                // Subtracting remaining minus full count adds back the used
                                // amount. Example: full 500, remaining 120 raises lastRemaining by
                                // 380 and adds -380 to diff.
                                lastRemaining -= periodicallyLic.Remaining - periodicallyLic.FullCount;
                                periodicallyLic.Remaining = periodicallyLic.FullCount;
                                if (periodicallyLic.LicensePeriods == 2)
                                    periodicallyLic.RenewalDate = periodicallyLic.RenewalDate.AddMonths(1);
                                else
                                    periodicallyLic.RenewalDate = periodicallyLic.RenewalDate.AddYears(1);
                            }
                            accumDays += diff;
                            TimeSpan span = projDate - firstDate;
                            // Projected usage is the fitted line at the day offset plus
                            // accumulated adjustments. Example: slope 2, intercept 10, 30 days
                            // after firstDate and accumDays -50 gives 60 + 10 - 50 = 20.
                            long combinedUsage = (long)(span.TotalDays * slope + intercept) + accumDays;
                            // A non-positive projection falls back to one day of growth, the slope
                            // truncated to a whole number.
                            if (combinedUsage <= 0)
                                combinedUsage = (long)slope;
                            // Only growth over the previous day's projection is consumed; a drop
                            // counts as zero.
                            long incr = Math.Max(0, combinedUsage - lastCombinedUsage);
                            lastRemaining -= incr;
                            // The day's growth is drawn from one-time-use batches earliest expiry
                            // first, by the order GetOTULics returns, then from the periodic
                            // license.
                            foreach (VolumeLicense otu in otuLics)
                            {
                                if (otu.FullCount != 0)
                                {
                                    if (otu.Remaining >= incr)
                                    {
                                        otu.Remaining = otu.Remaining - incr;
                                        incr = 0;
                                    }
                                    else
                                    {
                                        incr -= otu.Remaining;
                                        otu.Remaining = 0;
                                    }
                                    if (incr == 0)
                                        break;
                                }
                            }
                            if (periodicallyLic != null && periodicallyLic.Remaining > 0 && incr > 0)
                            {
                                if (periodicallyLic.Remaining >= incr)
                                {
                                    periodicallyLic.Remaining -= incr;
                                    incr = 0;
                                }
                                else
                                {
                                    incr -= periodicallyLic.Remaining;
                                    periodicallyLic.Remaining = 0;
                                }
                            }
                            var predict = new VolumeLicenseStatistic()
                            {
                                ID = stats[stats.Count - 1].ID,
                                LicenseName = stats[stats.Count - 1].LicenseName,
                                SerialNumber = stats[stats.Count - 1].SerialNumber,
                                ServerName = stats[stats.Count - 1].ServerName,
                                ReceivedDate = projDate,
                                Remaining = Math.Max(0, lastRemaining),
                                MaxAvailable = lastMaxAvailable,
                                CombinedUsage = combinedUsage,
                                Adjusment = diff,
                            };
                            predictedStats.Add(predict);
                            // Projection for a key ends after the first day whose remaining count
                            // reaches zero; that day's row is still kept.
                            if (predict.Remaining <= 0)
                                break;
                            lastCombinedUsage = combinedUsage;
                            projDate = projDate.AddDays(1);
                        }
                    }
                }
                // Every raw license is written, not only the summaries, so keys repeated within
                // one poll appear once per license in the license table.
                foreach (VolumeLicense item in licenses)
                    _writerVolLic.Buffer(item);
                foreach (VolumeLicenseStatistic item in summaryDict.Values)
                    _writerVolStats.Buffer(item);
                foreach (VolumeLicenseStatistic item in predictedStats)
                    _writerVolStatsPredict.Buffer(item);
                try
                {
                    using (var connect = sql.Connection("InsightData"))
                    {
                        using (var transaction = sql.Transaction(connect))
                        {
                            _writerVolLic.Write(transaction);
                            _writerVolStats.Write(transaction);
                            // The delete and the new predictions are only issued on a prediction
                            // run, so predictions already stored stay between runs.
                            if (polledTime > m_oNextPredictive)
                            {
                                sql.Delete(_deleteVolLicStatsPredict, "InsightData", transaction);
                                if (predictedStats.Count > 0)
                                    _writerVolStatsPredict.Write(transaction);
                            }
                            transaction.Commit();
                            // The mark moves only after the commit succeeds.
                            if (polledTime > m_oNextPredictive)
                                m_oNextPredictive = polledTime.AddDays(1);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are only logged; the history cache and PrevVolLics already hold this
                    // poll's data even when nothing was written.
                    Log.Error(e, "Failed to save Volume License History info");
                }
            }
        }

        #region Other License helper methods
        /// <summary>
        /// For OTUs Expired and renewed, old OTU will not be provided. Thus, need to keep old OTU and use this one to adjust projection.
        /// </summary>
        /// <param name="lics"> Volume Licenses from the last polling</param>
        /// <param name="fromDate">Projection date</param>
        /// <returns></returns>
        private static List<VolumeLicense> GetOTULics(List<VolumeLicenseStatistic> lics, DateTime fromDate)
        {
            // Selects stored licenses with the same key as the history list, a one-time-use type,
            // a nonzero full count and an expiry on or after fromDate.
            List<VolumeLicense> otuLics = new List<VolumeLicense>();
            foreach (VolumeLicense item in PrevVolLics.Values)
            {
                if (item.FullCount > 0 && lics[0].Key.Equals(item.Key) && LicensePolling.IsOTUExpirable(item.VolumeLicenseType) && item.ExpirationDate.CompareTo(fromDate) >= 0)
                    otuLics.Add(new VolumeLicense()
                    {
                        ID = item.ID,
                        LicenseName = item.LicenseName,
                        SerialNumber = item.SerialNumber,
                        ServerName = item.ServerName,
                        Remaining = item.Remaining,
                        FullCount = item.FullCount,
                        ExpirationDate = item.ExpirationDate
                    });
            }
            // Sorting by expiration date ascending makes projection consume the soonest-expiring
            // batches first.
            otuLics = otuLics.OrderBy(otu => otu.ExpirationDate).ToList();
            return otuLics;
        }
        /// <summary>
        /// Get periodically refreshed license
        /// </summary>
        /// <param name="lics"></param>
        /// <returns></returns>
        private static VolumeLicense GetPeriodicallyLic(List<VolumeLicenseStatistic> lics)
        {
            // Only the periodic branch of Save stores entries under the bare key, so keys seen
            // only as one-time-use batches get null here.
            if (PrevVolLics.ContainsKey(lics[0].Key))
            {
                var p = PrevVolLics[lics[0].Key];
                return new VolumeLicense()
                {
                    ID = p.ID,
                    LicenseName = p.LicenseName,
                    SerialNumber = p.SerialNumber,
                    ServerName = p.ServerName,
                    Remaining = p.Remaining,
                    FullCount = p.FullCount,
                    RenewalDate = p.RenewalDate,
                    LicensePeriods = p.LicensePeriods
                };
            }
            return null;
        }
        /// <summary>
        /// Calculate Combined Usage = Slope * Day + Intercept
        /// </summary>
        /// <param name="lics"></param>
        /// <param name="slope"></param>
        /// <param name="intercept"></param>
        private static void GetSlopeIntercept(List<VolumeLicenseStatistic> lics, ref double slope, ref double intercept)
        {
            // Points are days since the first statistic against a running total that adds only
            // increases in CombinedUsage, so drops from resets do not bend the line. Example:
            // usages 10, 15, 12, 20 on days 0 to 3 give totals 10, 15, 15, 23.
            List<double> xs = new List<double>() { 0 };
            List<double> ys = new List<double>() { lics[0].CombinedUsage };
            double sum = lics[0].CombinedUsage;
            for (int i = 1; i < lics.Count; i++)
            {
                xs.Add((lics[i].ReceivedDate - lics[0].ReceivedDate).TotalDays);
                if (lics[i].CombinedUsage >= lics[i - 1].CombinedUsage)
                    sum += lics[i].CombinedUsage - lics[i - 1].CombinedUsage;
                ys.Add(sum);
            }
            var xy = xs.Zip(ys, (x, y) => new { x, y });
            double xAvg = xs.Average();
            double yAvg = ys.Average();
            // Ordinary least squares: covariance of x and y over variance of x. For the example,
            // 19.5 / 5 gives slope 3.9 and intercept 15.75 - 3.9 * 1.5 = 9.9.
            slope = xy.Sum(item => (item.x - xAvg) * (item.y - yAvg)) / xs.Sum(x => (x - xAvg) * (x - xAvg));
            intercept = yAvg - slope * xAvg;
        }
        /// <summary>
        /// An alternative plan to the state machine "PrevVolLics" if the state machine be mistakenly reset when the service restarted.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static VolumeLicense GetLastestLic(VolumeLicense item)
        {
            // Fetches the newest stored row matching the license's ID, name, serial number and
            // server, so adjustments work when PrevVolLics lacks the entry.
            Select statement = null;
            statement = new Select("Volume License");
            statement.AddColumn(m_csColumnID);
            statement.AddColumn(m_csColumnLicenseName);
            statement.AddColumn(m_csColumnSerialNumber);
            statement.AddColumn(m_csColumnServerName);
            statement.AddColumn(m_csColumnReceivedDate);
            statement.AddColumn(m_csColumnRemaining);
            statement.AddColumn(m_csColumnFullCount);
            statement.AddColumn(m_csColumnExpirationDate);
            statement.AddColumn(m_csColumnRenewalDate);
            statement.AddColumn(m_csColumnLicensePeriods);
            statement.AddColumn(m_csColumnVolumeLicenseType);
            statement.Where = new SQLMathExpression(
                new SQLColumn(statement.From, m_csColumnID), SQLOperator.Equal, new SQLParameter(DbType.Int32, item.ID));
            statement.Where.AddOperand(SQLOperator.And);
            statement.Where.AddOperands(new SQLMathExpression(
                new SQLColumn(statement.From, m_csColumnLicenseName), SQLOperator.Equal, new SQLParameter(DbType.String, item.LicenseName)));
            statement.Where.AddOperand(SQLOperator.And);
            statement.Where.AddOperands(new SQLMathExpression(
                new SQLColumn(statement.From, m_csColumnSerialNumber), SQLOperator.Equal, new SQLParameter(DbType.String, item.SerialNumber)));
            statement.Where.AddOperand(SQLOperator.And);
            statement.Where.AddOperands(new SQLMathExpression(
                new SQLColumn(statement.From, m_csColumnServerName), SQLOperator.Equal, new SQLParameter(DbType.String, item.ServerName)));
            statement.Where.AddOperand(SQLOperator.And);
            // LicensePeriods 2 or 3 selects the periodic form of the query; other values look for
            // a batch with a positive full count and the same expiration date, the last row stored
            // before the batch expired.
            if (item.LicensePeriods == 2 || item.LicensePeriods == 3)
                statement.Where.AddOperands(new SQLMathExpression(
                    new SQLColumn(statement.From, m_csColumnVolumeLicenseType), SQLOperator.Equal, new SQLParameter(DbType.Int32, 1)));//Consumption
            else
            {
                statement.Where.AddOperands(new SQLMathExpression(
                    new SQLColumn(statement.From, m_csColumnFullCount), SQLOperator.Greater, new SQLParameter(DbType.Int32, 0)));
                statement.Where.AddOperand(SQLOperator.And);
                statement.Where.AddOperands(new SQLMathExpression(
                    new SQLColumn(statement.From, m_csColumnVolumeLicenseType), SQLOperator.Equal, new SQLParameter(DbType.Int32, 2)));//OTU
                statement.Where.AddOperand(SQLOperator.And);
                statement.Where.AddOperands(new SQLMathExpression(
                    new SQLColumn(statement.From, m_csColumnExpirationDate), SQLOperator.Equal,
                    new SQLParameter(DbType.DateTime, InsightDataDB.Writer.ToInsightTime(item.ExpirationDate))));
            }
            // Newest by ReceivedDate, limited to one row.
            statement.TopRecordsCount = 1;
            statement.OrderItems.Add(new OrderByItem(new SQLColumn(statement.From, m_csColumnReceivedDate), EOrderByDirection.Descending));
            var lics = sql.Table(statement, "InsightData");
            if (lics.Rows.Count > 0)
            {
                var row = lics.Rows[0];
                // Values are read by position in AddColumn order; null dates fall back to
                // LicensePolling.m_sNullDate.
                int idx = 0;
                return new VolumeLicense()
                {
                    ID = h.i32(row, idx++),
                    LicenseName = h.str(row, idx++),
                    SerialNumber = h.str(row, idx++),
                    ServerName = h.str(row, idx++),
                    ReceivedDate = h.dt(row, idx++, DateTime.MinValue),
                    Remaining = h.i64(row, idx++),
                    FullCount = h.i64(row, idx++),
                    ExpirationDate = h.dt(row, idx++, LicensePolling.m_sNullDate),
                    RenewalDate = h.dt(row, idx++, LicensePolling.m_sNullDate),
                    LicensePeriods = h.i32(row, idx++),
                    VolumeLicenseType = h.i32(row, idx++)
                };
            }
            // No matching row means no adjustment can be computed; the OTU caller then logs a
            // warning.
            return null;
        }
        #endregion

        #endregion

        #endregion
    }
}
