/*
 * Tracks registered item stores and flushes them, either all at once through SaveAll() or from
 * ThreadMainFunction, which every half second flushes only the stores that CheckForSave finds due.
 * A store is due when it holds more than the minimum row count, or when the timeout is nonzero and
 * at least that much time has passed since its last save. An exception from one store is logged
 * and handed to that store's LogError, and the other stores are still saved. Register and SaveAll
 * lock the same object, so a registration waits for any flush pass in progress.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DataLoad;
using log4net;

namespace IxbeDor.Insight.Storage
{
	public class DBItemsSaver
	{
		private readonly int _timeOutInMilliseconds;
		private readonly int _minimumRowsCountToSave;
		private readonly List<IDBItemsStorage> _savers = new List<IDBItemsStorage>();
		private static readonly ILog _logger = LogManager.GetLogger(typeof (DBItemsSaver));
		public const string CantSaveDbItemsError = "Can't save db items";
		private bool _run = true;

		public DBItemsSaver(int aTimeOutInMilliseconds, int aMinimumRowsCountToSave)
		{
			_timeOutInMilliseconds = aTimeOutInMilliseconds;
			_minimumRowsCountToSave = aMinimumRowsCountToSave;
		}

		public bool Run
		{
			get { return _run; }
			set { _run = value; }
		}

		public void Register(IDBItemsStorage aSaver)
		{
			lock(this)
			{
				_savers.Add(aSaver);
			}
		}

		public bool CheckForSave(IDBItemsStorage saver)
		{
			if(saver == null)
			{
				throw new ArgumentNullException("saver");
			}
			DateTime now = DateTime.Now;
			if(saver.Count <= _minimumRowsCountToSave)
			{
				// Example: with a minimum of 100 and a timeout of 5000, a store holding 100 rows
				// is saved only once 5000 ms have passed since its last save, while 101 rows save
				// at once; a timeout of 0 turns the time rule off.
				return _timeOutInMilliseconds != 0 && (now - saver.LastSaveTime).TotalMilliseconds >= _timeOutInMilliseconds;
			}
			return true;
		}

		public void SaveAll(bool checkTimeoutAndCount = false)
		{
			lock(this)
			{
				foreach(IDBItemsStorage saver in _savers)
				{
					if(checkTimeoutAndCount && !CheckForSave(saver))
						continue;
					try
					{
						saver.Save();
					}
					catch(Exception exception)
					{
						_logger.Error(CantSaveDbItemsError, exception);
						saver.LogError(exception);
					}
				}
			}
		}

		public void ThreadMainFunction()
		{
			// Run is checked only between passes, so clearing it stops the loop after the current
			// sleep and save finish; abort or interrupt ends it at once, and any other error is
			// logged and the loop continues.
			while(_run)
			{
				try
				{
					System.Threading.Thread.Sleep(500);
					SaveAll(true);
				}
				catch(System.Threading.ThreadAbortException)
				{
					_logger.Debug("DBItemsSaver thread aborted");
					break;
				}
				catch(System.Threading.ThreadInterruptedException)
				{
					_logger.Debug("DBItemsSaver thread interrupted");
					break;
				}
				catch(Exception e)
				{
					_logger.Error("DB Items saving failed", e);
				}
			}
		}
	}
}
