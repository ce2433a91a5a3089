using System;
using System.Threading;
using System.Threading.Tasks;
using MasterDevs.ChromeDevTools;
using log4net;

namespace IxbeDor.Insight.DataFileProcessor.Service
{
	/// <summary>
	/// One browser target (tab) with its DevTools connection. Every command sent marks activity, so
	/// LastActivityTimeout tells how long the session has been idle.
	/// </summary>
	public class ChromeSessionWrapper : IDisposable
	{
		private readonly IChromeSession session;
		private readonly TimeSpan commandTimeout;
		private readonly ILog logger;
		private long lastActivityTicks = DateTime.UtcNow.Ticks;
		private int disposed;

		public ChromeSessionWrapper(ChromeSessionInfo info, IChromeSession session, TimeSpan commandTimeout, ILog logger)
		{
			Info = info;
			this.session = session;
			this.commandTimeout = commandTimeout;
			this.logger = logger;
		}

		/// <summary>
		/// Raised once, when the session is disposed or killed.
		/// </summary>
		public event Action<ChromeSessionWrapper> Disposed;

		public ChromeSessionInfo Info { get; }

		public string TargetId => Info.Id;

		public TimeSpan LastActivityTimeout => TimeSpan.FromTicks(DateTime.UtcNow.Ticks - Interlocked.Read(ref lastActivityTicks));

		/// <summary>
		/// Sends a command and waits for its answer at most the command timeout; a refused command
		/// throws with the browser's message.
		/// </summary>
		public async Task<CommandResponse<T>> SendAsync<T>(ICommand<T> command)
		{
			Touch();
			ICommandResponse response;
			using (var timeout = new CancellationTokenSource(commandTimeout))
			{
				response = await session.SendAsync(command, timeout.Token).ConfigureAwait(false);
			}
			Touch();
			if (response is ErrorResponse error)
				throw new InvalidOperationException($"{error.Method} failed: {error.Error?.Message} ({error.Error?.Code})");
			return (CommandResponse<T>)response;
		}

		/// <summary>
		/// Ends a hung session: same as Dispose, logged as a warning.
		/// </summary>
		public void Kill()
		{
			logger?.Warn($"Session {TargetId} idle for {LastActivityTimeout}, killed");
			Dispose();
		}

		public void Dispose()
		{
			if (Interlocked.Exchange(ref disposed, 1) == 1) return;
			session.Dispose();
			Disposed?.Invoke(this);
		}

		private void Touch()
		{
			Interlocked.Exchange(ref lastActivityTicks, DateTime.UtcNow.Ticks);
		}
	}
}
