/*
 * Configures log4net once from the application's XML configuration in the static constructor, then
 * hands out a shared logger and per-session loggers named beneath this class's full name.
 */
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace IxbeDor.Insight.DataFileProcessor.Service
{
	public class ChartSnapshotServiceLog
	{
		public static  ILog Logger { get; }
		static ChartSnapshotServiceLog()
		{
			XmlConfigurator.Configure();
			Logger = LogManager.GetLogger(typeof(ChartSnapshotServiceLog));
		}

		public static ILog GetSessionLogger(string sessionId)
        {
			return LogManager.GetLogger(typeof(ChartSnapshotServiceLog).FullName + ".Session." + sessionId);
		}
	}
}
