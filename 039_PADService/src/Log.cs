using System;
using System.Linq;
using System.Web;
using log4net;
using log4net.Appender;
using System.Text;

namespace PADService {
    /// <summary>
    /// Implements a wrapper for the log4net.Log.
    /// </summary>
    public class Log {
        /// <summary>
        /// Writes an exception to error log
        /// </summary>
        public static void Error(Exception ex, string f = null, params object[] pp) {
            _log.Error(fpp(f, pp), ex);
        }

        private static readonly ILog _log = LogManager.GetLogger("Log");

        public static void Warning(string f = null, params object[] pp) {
            _log.Warn(fpp(f, pp));
        }

        public static bool DebugLevel { get { return _log.IsDebugEnabled; } }
        public static bool InsightDataDBDebugLevel { get { return _InsightDataDB.IsDebugEnabled; } }

        public static void Info(Exception ex, string f = null, params object[] pp) {
            try {
                // sFTP consolidator has no workspace service, so don't bail out
                StageDBInstance.Update(false);
            } catch (Exception) {
                // ignore
            }
            _log.Info(fpp(f, pp), ex);
        }

        static string _key = "";
        /// <summary>
        /// Setting "W1" prefixes every later message with "[W1] ". Until it is set, the prefix is
        /// empty.
        /// </summary>
        public static string Key { set { _key = string.Format("[{0}] ", value); } }

        static readonly ILog _InsightDataDB = LogManager.GetLogger("InsightDataDB");

        public static void Trace(Type type, string call, params object[] pp) {
            try {
                // sFTP consolidator has no workspace service, so don't bail out
                StageDBInstance.Update(false);
            } catch (Exception) {
                // ignore
            }

            // as we are doing debug writes now - check the InsightDataDB debug flag 
            if (type == typeof(InsightDataDB) && !_InsightDataDB.IsDebugEnabled)
                return;

            // build the function call
            StringBuilder _sb = new StringBuilder();
            _sb.Append(_key);
            _sb.Append(call);
            _sb.Append("(");
            if (pp != null) {
                for (int i = 0; i < pp.Length; ++i) {
                    // Strings are quoted and nulls written as null, so Trace("Save", "a", null, 3)
                    // logs Save("a", null, 3) after the key prefix.
                    string r = pp[i] == null ? "null" : (pp[i] is string ? string.Format("\"{0}\"", pp[i]) : pp[i].ToString());
                    if (i > 0)
                        _sb.Append(", ");
                    _sb.Append(r);
                }
            }
            _sb.Append(")");
            string at = _sb.ToString();

            if(type == typeof(InsightDataDB)) {
                _InsightDataDB.Debug(at);
                return;
            }


            // write
            for (int i = 1; i <= 10; ++i) {
                try {
                    _log.Info(at);
                } catch (Exception) {
                    // log may be in use! We only need a message in roughly one second, so wait for 1/10 of a second and try
                    System.Threading.Thread.Sleep(i * 100);
                    continue;
                }
                break;
            }
        }

        public static void Trace(string call, params object[] pp) {
            Trace(null, call, pp);
        }

        static string _logPath = null;
        public static string File {
            get {
                // The path is cached once a file appender is found. With none it stays null, and
                // the appenders are scanned again on each read.
                if (_logPath == null) {
                    foreach (IAppender appender in _log.Logger.Repository.GetAppenders()) {
                        var fileAppender = appender as FileAppender;
                        if (fileAppender != null) {
                            // use the path from first log file appender to locate log folder
                            _logPath = fileAppender.File;
                            break;
                        }
                    }
                }
                return _logPath;
            }
        }

        /// <summary>
        /// Format function parameters
        /// </summary>
        static string fpp(string f, params object[] pp) {
            f = f ?? "";
            // Formatting happens only when arguments are given, so a message with braces and no
            // arguments is written as is.
            if (pp != null && pp.Length > 0)
                f = string.Format(f, pp);
            return _key + f;
        }
    }
}
