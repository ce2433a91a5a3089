/*
 * Static logging helpers over two log4net loggers. Messages carry the bracketed prefix set through
 * Key, and format arguments are applied only when some are given. Info and Trace first call
 * StageDBInstance.Update(false) and ignore any exception it throws. Traces for the InsightDataDB
 * type go to a separate logger at Debug level, and only when that logger has debug enabled. All
 * other traces go to the main logger at Info level, with retries. File finds the path of the first
 * file appender and caches it.
 */
using System;
using log4net;
using log4net.Config;
using System.Text;

namespace PADService
{

    public class Log
    {
        /// <summary>
        /// Setting Key to "db" makes the prefix "[db] ". Until Key is set, _key is empty and
        /// messages have no prefix.
        /// </summary>
        static public string Key { set { _key = string.Format("[{0}] ", value); } }
        static readonly ILog _log = LogManager.GetLogger("Log");
        static readonly ILog _InsightDataDB = LogManager.GetLogger("InsightDataDB");
        static string _key = "";

        static private string fpp(string f, params object[] pp)
        {
            f = f ?? "";
            // A message with no arguments is passed through unformatted, so braces in it cannot
            // make string.Format throw.
            if (pp != null && pp.Length > 0)
                f = string.Format(f, pp);
            return _key + f;
        }

        static public void Error(Exception ex, string f = null, params object[] pp)
        {
            _log.Error(fpp(f, pp), ex);
        }

        public static bool DebugLevel { get { return _log.IsDebugEnabled; } }
        public static bool InsightDataDBDebugLevel { get { return _InsightDataDB.IsDebugEnabled; } }

        static public void Info(Exception ex, string f = null, params object[] pp)
        {
            try
            {
                StageDBInstance.Update(false);
            }
            catch (Exception)
            {
            }
            _log.Info(fpp(f, pp), ex);            
        }

        static string _logPath = null;

        static public void Trace(Type type, string call, params object[] pp)
        {
            try
            {
                StageDBInstance.Update(false);
            }
            catch (Exception)
            {
            }

            // This check runs before the string is built, so a disabled InsightDataDB trace costs
            // no formatting.
            if (type == typeof(InsightDataDB) && !_InsightDataDB.IsDebugEnabled)
                return;

            StringBuilder sb = new StringBuilder();
            sb.Append(_key);
            sb.Append(call);
            sb.Append("(");           
            if (pp != null)
                for (int i = 0; i < pp.Length; i++)
                {
                    // Strings are quoted and null is written as null. For example, Trace("Open",
                    // "a", 3, null) logs the key followed by Open("a", 3, null).
                    string s = pp[i] == null ? "null" : (pp[i] is string ? string.Format("\"{0}\"", pp[i]) : pp[i].ToString());
                    if (i > 0)
                        sb.Append(", ");
                    sb.Append(s);
                }
            sb.Append(")");

            string f = sb.ToString();

            if (type == typeof(InsightDataDB))
            {
                _InsightDataDB.Debug(f);
                return;
            }

            // There are up to ten attempts, sleeping 100, 200, … 1000 ms after each failure. If
            // all ten fail, the message is silently dropped.
            for (int i = 1; i <= 10; i++)
            {
                try
                {
                    _log.Info(f);
                    break;
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(i*100);
                }
            }
        }

        static public void Trace(string call, params object[] pp)
        {
            // A null type never equals typeof(InsightDataDB), so these traces always go to the
            // main logger.
            Trace(null, call, pp);
        }


        public static string File
        {
            get
            {
                // If there is no file appender, the cache stays null and the search repeats on
                // every call.
                if (_logPath == null)
                {
                    var repo = _log.Logger.Repository;
                    var appenders = repo.GetAppenders();
                    foreach (var item in appenders)
                    {
                        log4net.Appender.FileAppender fapp = item as log4net.Appender.FileAppender;
                        if (fapp != null)
                        {
                            _logPath = fapp.File;
                            break;
                        }
                    }
                }
                return _logPath;
            }
        }
    }
}
