/*
 * Routes library logging to one log4net logger named Ixbedor.Insight.Pdf. The formatting overloads
 * check whether the level is enabled before formatting their arguments. Trace simply logs at Debug
 * level.
 */
using System;
using System.Diagnostics;
using log4net;

namespace Ixbedor.Insight.Pdf
{
    internal static class Logger
    {
        private static readonly ILog Log = LogManager.GetLogger("Ixbedor.Insight.Pdf");

        public static void Info(string msg)
        {
            Log.Info(msg);
        }

        public static void Debug(string msg)
        {
            Log.Debug(msg);
        }

        /// <summary>
        /// Unlike the formatting overload below, this one is not conditional, so it always reaches
        /// Debug.
        /// </summary>
        public static void Trace(string msg)
        {
            Debug(msg);
        }

        public static void Error(string msg, Exception e)
        {
            if (Log.IsErrorEnabled)
            {
                Log.Error(msg, e);
            }
        }

        public static void Error(string msg, params object[] args)
        {
            if (Log.IsErrorEnabled)
            {
                Log.ErrorFormat(msg, args);
            }
        }

        public static void Info(string msg, params object[] args)
        {
            if (Log.IsInfoEnabled)
            {
                Log.InfoFormat(msg, args);
            }
        }

        public static void Debug(string msg, params object[] args)
        {
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat(msg, args);
            }
        }

        /// <summary>
        /// Calls to this overload are removed at compile time unless the calling code defines the
        /// TRACE symbol.
        /// </summary>
        [Conditional("TRACE")]
        public static void Trace(string msg, params object[] args)
        {
            Debug(msg, args);
        }
    }
}
