/*
 * Formats messages with string.Format and writes them, with or without an exception, to a log4net
 * logger named after ReportDistributor. Because every message goes through string.Format, literal
 * braces must be doubled, and the formatting runs even when the level is off. Logger exposes the
 * raw ILog for other levels.
 */
using System;

using log4net;

namespace WcfDataService.Code.ReportGenerator
{
    internal static class ReportDistributionLogger
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ReportDistributor));

        internal static void Error(Exception exception, String format, params Object[] args)
        {
            _logger.Error(string.Format(format, args), exception);
        }

        internal static void Error(String format, params Object[] args)
        {
           _logger.Error(string.Format(format, args));
        }

        internal static void Debug(Exception exception, String format, params Object[] args)
        {
           _logger.Debug(string.Format(format, args), exception);
        }

        internal static void Debug(String format, params Object[] args)
        {
            _logger.Debug(string.Format(format, args));
        }

        internal static ILog Logger
        {
            get { return _logger; }
        }
    }
}
