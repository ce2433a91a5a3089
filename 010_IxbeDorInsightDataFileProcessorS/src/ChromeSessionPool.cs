/*
 * Limits concurrent Chrome work sessions with a semaphore. GetSession waits for a slot, creates a
 * session through the factory under a lock, and registers it by TargetId. Disposing a session
 * removes it, frees its slot and closes it through the factory. A timer kills sessions whose idle
 * time reaches IsZombieTimeout. The killed sessions' slots come back only through that same
 * Disposed path.
 */
using MasterDevs.ChromeDevTools;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using log4net;

namespace IxbeDor.Insight.DataFileProcessor.Service
{
	internal class ChromeSessionPool
	{
		private readonly  IWorkSessionFactory factory;
		private readonly  SemaphoreSlim maxSessionCountGuard;
		private readonly Timer killZombiTimer;
		private readonly ConcurrentDictionary<string, ChromeSessionWrapper> currentWorkSessions = new ConcurrentDictionary<string, ChromeSessionWrapper>();
		private readonly object killZombieSyncRoot = new object();
		private readonly object sessionFactorySyncRoot =	new object();
		public TimeSpan CheckZombieInterval = TimeSpan.FromSeconds(10);
		public TimeSpan IsZombieTimeout = TimeSpan.FromMinutes(1); 
		public  ChromeSessionPool(int maxSessionCount, IWorkSessionFactory factory)
		{
			this.factory = factory;
			maxSessionCountGuard = new SemaphoreSlim(maxSessionCount, maxSessionCount);
			// The timer period is read once here, so changing CheckZombieInterval later only
			// affects the wait in GetSession.
			killZombiTimer = new Timer(state => { FreeZombie(); }, null, CheckZombieInterval, CheckZombieInterval);
		}

		public int Count => currentWorkSessions.Count;
		public ILog Logger { get; internal set; }

		public ChromeSessionWrapper GetSession()
		{
			// Waits in CheckZombieInterval steps, giving the zombie timer a chance to free slots
			// between log messages.
			while (!maxSessionCountGuard.Wait(CheckZombieInterval)) //need check zombie during waiting
			{
				// CurrentCount is the number of free slots.
				Logger.InfoFormat($"Maximum connection count = {maxSessionCountGuard.CurrentCount} reached , try late");
			}
			lock (sessionFactorySyncRoot)
			{
				ChromeSessionWrapper wrapper;
				try
				{
					wrapper = factory.CreateSession().Result;
				}
				catch (Exception)
				{
					// Returns the slot when creation fails, so failures don't shrink the pool.
					maxSessionCountGuard.Release();
					throw;
				}
				wrapper.Disposed += ReleaseSession;
				currentWorkSessions[wrapper.TargetId] = wrapper;
				return wrapper;
			}
		}

		private void FreeZombie()
		{
				lock (killZombieSyncRoot)
				{
					currentWorkSessions.Values.Where(ws => ws.LastActivityTimeout >= IsZombieTimeout)
						.ForEach(zombieSession => zombieSession.Kill());
				}
		}

		private void ReleaseSession(ChromeSessionWrapper session)
		{
			// The TryRemove guard means a session disposed twice, or one never registered,
			// releases the semaphore at most once.
			if (!currentWorkSessions.TryRemove(session.TargetId, out _)) return;
			maxSessionCountGuard.Release();
			lock (sessionFactorySyncRoot)
			{
				factory.CloseSession(session);
			}
		}
	}
}
