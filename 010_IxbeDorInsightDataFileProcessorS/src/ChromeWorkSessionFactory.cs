/*
 * Opens browser sessions for the pool. Opening starts a new target, connects DevTools to it, and
 * wraps it with the configured command timeout and a per-target logger. Closing disposes the
 * wrapper first, then closes the target and blocks until that is done.
 */
using System;
using System.Threading.Tasks;
using MasterDevs.ChromeDevTools;
using log4net;

namespace IxbeDor.Insight.DataFileProcessor.Service
{
	/// <summary>
	/// Opens each session as a new target (tab) of one browser process, for example the one
	/// ChromeProcessFactory.Create started, and closes the target with the session.
	/// </summary>
	public class ChromeWorkSessionFactory : IWorkSessionFactory
	{
		private readonly IChromeProcess chromeProcess;
		private readonly PdfSettingManager settingsManager;
		private readonly ILog logger;

		public ChromeWorkSessionFactory(IChromeProcess chromeProcess, PdfSettingManager settingsManager, ILog logger)
		{
			this.chromeProcess = chromeProcess;
			this.settingsManager = settingsManager;
			this.logger = logger;
		}

		public async Task<ChromeSessionWrapper> CreateSession()
		{
			// The blocking start and connect run on a pool thread, so the wait below can be
			// bounded by the init timeout.
			var open = Task.Run(() =>
			{
				var info = chromeProcess.StartNewSession().Result;
				var session = new ChromeSessionFactory().Create(info);
				return new ChromeSessionWrapper(info, session, settingsManager.ChromeCommandTimeout, ChartSnapshotServiceLog.GetSessionLogger(info.Id));
			});
			// Whichever task finishes first wins; if the delay wins, a TimeoutException is thrown
			// and no wrapper is returned.
			if (await Task.WhenAny(open, Task.Delay(settingsManager.InitChromeSessionTimeout)).ConfigureAwait(false) != open)
				throw new TimeoutException($"Chrome session not opened within {settingsManager.InitChromeSessionTimeout}");
			var wrapper = await open.ConfigureAwait(false);
			logger.Info($"Chrome session {wrapper.TargetId} opened");
			return wrapper;
		}

		public void CloseSession(ChromeSessionWrapper session)
		{
			// Disposing first raises the wrapper's Disposed event before the browser closes the
			// target.
			session.Dispose();
			chromeProcess.CloseSession(session.Info).Wait();
			logger.Info($"Chrome session {session.TargetId} closed");
		}
	}
}
