using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DashboardServer
{
    /// <summary>
    /// This class wrap ServerLogger.AddToLog methods because server and loader project use storage in different ways.
    /// </summary>
    public static class ServerLoggerWrap
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ServerLoggerWrap));

        /// <summary>
        ///   Log item
        /// </summary>
        /// <param name="item"> Log item information. </param>
		public static void AddToLog(LogItem item)
        {

			const string messageFormat = "{0} \n {1}";
			const string shortMessageFormat = "{0} {1}";

			// Without a description only the short text is written, avoiding a trailing line
			// break.
			var formatString = string.IsNullOrEmpty(item.Description) ? shortMessageFormat : messageFormat;

			// Levels outside these four are not written to log4net but are still passed to the
			// data loader below.
			switch (item.Level)
            {
				case EMessageLevel.Error:
					{
						_logger.Error(string.Format(formatString, item.ShortDescription, item.Description), item.Exception);
						break;
					}
                case EMessageLevel.Fatal:
					{
						_logger.Fatal(string.Format(formatString, item.ShortDescription, item.Description), item.Exception);
						break;
					}
                case EMessageLevel.Message:
					{
						_logger.Info(string.Format(formatString, item.ShortDescription, item.Description), item.Exception);
						break;
					}
                case EMessageLevel.Warning:
					{
						_logger.Warn(string.Format(formatString, item.ShortDescription, item.Description), item.Exception);
						break;
					}
            }

            // The database log is written only when a data loader is registered, so logging works
            // before that service exists.
            if (GlobalServiceProvider.ContainsService<IDataLoad>())
            {
                GlobalServiceProvider.GetService<IDataLoad>().AddServerLog(item);
            }
        }

        /// <summary>
        ///   Add to log
        /// </summary>
        /// <param name="level"> Message level. </param>
        /// <param name="shortDescription"> The short message. </param>
        /// <param name="exception"> The exception. </param>
        public static void AddToLog(EMessageLevel level, string shortDescription, System.Exception exception)
        {
            AddToLog(new LogItem(level, shortDescription, exception));
        }

        /// <summary>
        ///   Add to log
        /// </summary>
        /// <param name="level"> Message level. </param>
        /// <param name="shortDescription"> The short message. </param>
        public static void AddToLog(EMessageLevel level, string shortDescription)
        {
            AddToLog(new LogItem(level, shortDescription));
        }

        /// <summary>
        ///   Additional string for TP and Activity
        /// </summary>
        /// <returns> </returns>
        public static string GetAdditionString(System.Type type, object obj)
        {
            return ServerLogger.GetAdditionString(type, obj);
        }

        internal static void ClearLog(int indays)
        {
            // Throws if no data loader is registered, unlike AddToLog, which checks first.
            GlobalServiceProvider.GetService<IDataLoad>().ClearServerLog(indays);
        }
    }

    /// <summary>
    /// Executor that adds a message to the server log
    /// </summary>
    public class MessageExecutor : Executor
    {
        private LogItem _mesage;

        /// <summary>
        /// Creates message executor
        /// </summary>
        /// <param name="mesage"></param>
        /// <param name="job"></param>
        /// <param name="config"></param>
        /// <param name="adapter"></param>
        public MessageExecutor(LogItem mesage, JobSettings job, SQLConfig config, NewSQLAdapter adapter):base(job,config,adapter,null)
        {
            _mesage = mesage;
        }

        public override void Execute(ExecutionContainer executionContainer)
        {
            // Writes the stored message each time Execute is called; the execution container is
            // not used.
            ServerLoggerWrap.AddToLog(_mesage);

        }

        public bool CanAppendTask()
        { 
            return true;
        }
    }
}
