/*
 * Formats messages with string.Format and writes them at Error or Debug level, with an optional
 * exception, to a log4net logger named after ReportDistributor.
 */
namespace WcfDataService.Code.ReportGenerator
{
    using System;
    using log4net;

    internal static class ReportDistributionLogger
    {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ReportDistributor));

        #endregion

        #region Methods

        /// <summary>
        /// In every method here, formatting happens before log4net checks the level, so a bad
        /// format string throws even when that level is turned off.
        /// </summary>
        internal static void Error(Exception exception, string format, params object[] args)
        {
            _logger.Error(string.Format(format, args), exception);
        }

        internal static void Error(string format, params object[] args)
        {
            _logger.Error(string.Format(format, args));
        }

        internal static void Debug(Exception exception, string format, params object[] args)
        {
            _logger.Debug(string.Format(format, args), exception);
        }

        internal static void Debug(string format, params object[] args)
        {
            _logger.Debug(string.Format(format, args));
        }

        #endregion
    }
}
