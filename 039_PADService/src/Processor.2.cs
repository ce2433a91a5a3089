using IxbeDor.Insight.ApplicationResources;
using System;
using System.Collections.Generic;
using System.Web.Hosting;
using log4net;
using log4net.Config;
using IxbeDor.Insight.DBCore;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;

namespace PADService
{
	public class Processor
	{
		public const string SentByTestClientOperatorRegularPrefix = "<SENT_BY_TEST_CLIENT, REGULAR>";

		public const string SentByTestClientOperatorFinalPrefix = "<SENT_BY_TEST_CLIENT, FINAL>";

		public const string Timeout = "[TIMEOUT]";

		public static Guid GUID = Guid.NewGuid();		
		
		public static DateTime StartTime = DateTime.Now;

		public static string Url = null;

		public static int WriteDBInterval = -1;

		public static int MaxBatchCacheSize = -1;

		public static int FinishedBatchFreshInterval = -1;

		public static int UnfinishedBatchTimeLimit = -1;

		public static int KCDBReadInterval = -1;

		public static int SessionQueueProcessingChunk = -1;

		public static int MaxTempTableValues = -1;

		public static bool IgnoreUserChangedFlag = false;

		public static bool SaveBatchFieldChangesInAutomaticModules = false;

		public static bool ProxyMode = false;

		public static BatchQueue BatchQueue = null;

		/// <summary>
		/// Reads service config settings.
		/// </summary>
		public static void ReadConfig()
		{
			// Each interval is clamped to a floor derived from the one before, so a small config
			// value cannot undercut it. Example: WriteDBInterval 2 becomes 5, and then
			// FinishedBatchFreshInterval is at least 50.
			WriteDBInterval = Math.Max(5, int.Parse(ConfigurationManager.AppSettings["WriteDBInterval"]));
			// A missing or non-numeric setting makes int.Parse throw, so every key read here with
			// Parse is required.
			KCDBReadInterval = Math.Max(WriteDBInterval, int.Parse(ConfigurationManager.AppSettings["KCDBReadInterval"]));
			FinishedBatchFreshInterval = Math.Max(WriteDBInterval * 10, int.Parse(ConfigurationManager.AppSettings["FinishedBatchFreshInterval"]));
			UnfinishedBatchTimeLimit = Math.Max(KCDBReadInterval * 10, int.Parse(ConfigurationManager.AppSettings["UnfinishedBatchTimeLimit"]));
			// The chunk is held to the range 10..10000. A value of 3 gives 10 and a value of 50000
			// gives 10000.
			SessionQueueProcessingChunk = Math.Max(10, Math.Min(10000, int.Parse(ConfigurationManager.AppSettings["SessionQueueProcessingChunk"])));
			// The cache must hold at least four chunks. With a chunk of 10 the minimum size is 40.
			MaxBatchCacheSize = Math.Max(SessionQueueProcessingChunk * 4, int.Parse(ConfigurationManager.AppSettings["MaxBatchCacheSize"]));
			// This value and ProxyMode are taken as configured, with no clamp.
			MaxTempTableValues = int.Parse(ConfigurationManager.AppSettings["MaxTempTableValues"]);
			ProxyMode = bool.Parse(ConfigurationManager.AppSettings["ProxyMode"]);
				
			// These two flags are optional. A missing or unparsable value leaves them false.
			if (!bool.TryParse(ConfigurationManager.AppSettings["IgnoreUserChangedFlag"], out IgnoreUserChangedFlag))
				IgnoreUserChangedFlag = false; // default is false

			if (!bool.TryParse(ConfigurationManager.AppSettings["SaveBatchFieldChangesInAutomaticModules"], out SaveBatchFieldChangesInAutomaticModules))
				SaveBatchFieldChangesInAutomaticModules = false; // default is false
		}

		/// <summary>
		/// Inits some external libraries with their application specific stuff.
		/// Can be called from the service constructor.
		/// </summary>
		public static void InitExternalLibraries()
		{
			// Log4Net
			XmlConfigurator.Configure();

			// AI
			FileDataProvider.SetCurrentAssemblyPath(HostingEnvironment.ApplicationPhysicalPath, true);
		}

		/// <summary>
		/// Checekc login/password.
		/// </summary>
		/// <param name="login">The login.</param>
		/// <param name="password">The password.</param>
		public static void Login(string login, string password)
		{			
			// The login is lower-cased before comparison, so it is case-insensitive. The password
			// is compared as given.
			if (ConfigurationManager.AppSettings["Login"] != CryptoManager.Crypt(login.ToLower()) ||
				ConfigurationManager.AppSettings["Password"] != CryptoManager.Crypt(password))
				throw new Exception("Login failed");				
		}

		public static void Reset()
		{
			// Clearing the queue makes the next processing pass a cold start, which rebuilds the
			// queue and reloads the lookup data.
			BatchQueue = null;
		}
		
		public static void BufferModuleOperatorData()
		{
			List<GaltarixCaptureDB.ModuleOperator> l = GaltarixCaptureDB.GetNewModuleOperatorData();
			if (l != null)
				InsightDataDB.SaveModuleOperator(l);			
		}

		public static void BufferModuleOrder()
		{
			// The first order in the list is saved with -1 and the rest with their index. For
			// orders A, B, C this gives -1, 1, 2.
			List<string> l = GaltarixCaptureDB.GetNewModuleOrder(InsightDataDBModuleOrder.Orders);
			if (l == null)
				return;
			for (int i = 0; i < l.Count; i++)
				InsightDataDB.SaveModuleOrder(l[i], i == 0 ? -1 : i);			
		}

		public static void BufferModuleBatchClass()
		{
			Dictionary<string, List<string>> d = null;
			InsightDataDBModuleBatchClass.Load();
			List<string> l;
			bool ok;
			// A module is saved again only when it is unknown or has gained a batch class.
			// Removing a batch class alone does not trigger a save.
			foreach (KeyValuePair<string, List<string>> pair in GaltarixCaptureDB.GetModuleBatchClass())
			{
				// check if not changed
				ok = true;
				if (!InsightDataDBModuleBatchClass.Map.TryGetValue(pair.Key, out l))
					ok = false;
				if (ok)
					foreach (string bs in pair.Value)
						if (!l.Contains(bs))
						{
							ok = false;
							break;
						}

				// add if changed
				if (!ok)
				{
					if (d == null)
						d = new Dictionary<string, List<string>>();
					d.Add(pair.Key, pair.Value);
				}
			}
			if (d != null) 
				foreach (KeyValuePair<string, List<string>> pair in d)
					InsightDataDB.SaveModuleBatchClass(pair.Key, pair.Value);			
		}

		public static void BufferOperators()
		{
			Dictionary<string, string> d = null;
			InsightDataDBOperator.Load();
			string s;
			// Only operators whose key is not already stored are saved. A changed value under a
			// known key is not written.
			foreach (KeyValuePair<string, string> pair in GaltarixCaptureDB.GetOperators())
			{
				// check if not changed
				if (!InsightDataDBOperator.List.TryGetValue(pair.Key, out s))
				{
					// add if changed
					if (d == null)
						d = new Dictionary<string, string>();
					d.Add(pair.Key, pair.Value);
				}
			}
			if (d != null)
				foreach (KeyValuePair<string, string> pair in d)
					InsightDataDB.SaveOperator(pair.Key, pair.Value);			
		}

		/// <summary>
		/// Puts a new Session (from DB queue) into the buffer and checks if it finishes any batch.
		/// If checked, finished batch records are also written to DB.
		/// </summary>
		/// <param name="fetchKC">If true, also read new information from KC DB (always true on initialization).</param>
		public static void AddToBatchQueueAndCheckForFinishedAndWrite(bool fetchKC)
		{
			// Count is -1 before the first pass, because the queue does not exist yet.
			Log.Trace("Process", GUID, StartTime, BatchQueue == null ? -1 : BatchQueue.Count);

			// check if it's time to read new sessions
			if (!StageDB.ReloadInstanceMap(1))
				return;

			// reset batch queue if needed
			bool coldStart = BatchQueue == null;
			// Lookup data is reloaded on a cold start, even when fetchKC is false, so the new
			// queue always starts from fresh state.
			if (coldStart || fetchKC)
			{				
				InsightDataDBCustom.Load();			
				GaltarixCaptureDB.Load();
			}
			if (coldStart)
				BatchQueue = new BatchQueue(MaxBatchCacheSize, InsightDataDB.BufferQueue);

			// read new sessions
			DateTime beforeReadSessions = DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 2 * WriteDBInterval));
			DateTime nowAfterReadSessions;
			List<Session> sessions = StageDB.ReadSessions(beforeReadSessions, SessionQueueProcessingChunk, out nowAfterReadSessions);
			for (int i = 0; i < sessions.Count; i++)
				AddToQueueAndCheckForSplitsAndNewBatchClass(sessions[i]);

			// check for finished stuck batches and for created/deleted batches created in scan
			if (fetchKC)
			{
				// The time returned from the session read is used here, so stuck-batch checks line
				// up with what was just read.
				GaltarixCaptureDB.FinishBatches(SessionQueueProcessingChunk, UnfinishedBatchTimeLimit, nowAfterReadSessions);
				if (StageDB.IsMainInstance)
					GaltarixCaptureDB.ImportBatchesCreatedAndDeletedInScan(SessionQueueProcessingChunk, UnfinishedBatchTimeLimit, UnfinishedBatchTimeLimit * 12);
			}

			// prepare information and write managment tables
			List<BatchDescriptor> deleteFromBatchQueue = null;
			if (StageDB.IsMainInstance && (coldStart || fetchKC))
			{
				BufferModuleBatchClass();
				BufferModuleOrder();
				BufferOperators();
				BufferModuleOperatorData();
			}
			
			// duplicate queue for reading by other instances
			Batch[] batchesArray = BatchQueue.BatchCache.ToArray();

			// read newly written sessions from KC table, buffer them, and then update them in KC table
			for (int i = 0; i < batchesArray.Length; i++)
			{
				// update instance record
				StageDBInstance.Update();

				// buffer new sessions
				List<Session2> buffer = null;
				// This walks back from the newest session and stops at the first one already
				// written or belonging to another batch. Only the unwritten tail is collected.
				for (Session2 s = batchesArray[i].Last; s != null; s = s.Prev)								
					if (s.Written || s.Batch != batchesArray[i])
						break;												
					else
					{
						if (buffer == null)
							buffer = new List<Session2>();
						buffer.Add(s);
					}
				if (buffer != null)
				{
					// The tail was gathered newest first, so it is reversed to buffer the sessions
					// in arrival order.
					if (buffer.Count > 1)
						buffer.Reverse();
					foreach (Session2 s in buffer)
					{
						// delay by 1 write time
						if (s.ReceivedTime >= beforeReadSessions)
							break;
						
						s.Buffered = InsightDataDB.Buffer(s, coldStart);
					}
				}

				// buffer final session if needed
				if (batchesArray[i].Final != null)
					if (batchesArray[i].Last == null || batchesArray[i].Last.Buffered || batchesArray[i].Last.Written)												
						if (!batchesArray[i].Final.Written)
						{
							if (batchesArray[i].finalSessionHasToBeRewritten)
								InsightDataDB.HistoryDelete(batchesArray[i].Final);
							InsightDataDB.Buffer(batchesArray[i].Final, coldStart);
							batchesArray[i].Final.Buffered = true;								
						}				
			}

			// write InsightData buffers
			int writeIteration;
			// The buffers are written in one transaction. On failure the loop retries every
			// second, and after the seventh failed attempt the pass ends without touching the
			// stage queue.
			for (writeIteration = 0; ; writeIteration++)
			{
				try
				{
					// update instance record
					StageDBInstance.Update();
					using (var conn = sql.Connection("InsightData"))
						using (var tran = sql.Transaction(conn))
						{
							InsightDataDB.WriteBuffers(tran);
							tran.Commit();
						}
					// Buffers are cleared only after the commit succeeds, so a failed attempt
					// retries with the same content.
					InsightDataDB.ClearBuffers();	
	
					// Buffered flags are turned into Written only after the commit, so an
					// unfinished write never marks a session as persisted.
					foreach (Batch batchInQueue in batchesArray)
					{
						if (batchInQueue.Final != null && batchInQueue.Final.Buffered)
						{
							batchInQueue.Changed = true;
							batchInQueue.Final.Buffered = false;
							batchInQueue.Final.Written = true;
							if (batchInQueue.finalSessionHasToBeRewritten)
								batchInQueue.finalSessionHasToBeRewritten = false;
						}

						Session2 s2, s2prev;
						for (s2 = batchInQueue.Last; s2 != null; s2 = s2prev)
						{
							s2prev = s2.Prev;

							// clear (if all is written)
							if (s2.Buffered && !s2.Written)
							{
								batchInQueue.Changed = true;
								s2.Written = true;
								// Earlier sessions are unlinked only when the batch has no split
								// children.
								if (batchInQueue.ChildrenCount == 0)
									s2.PrevClear();
							}
						}

						// update queue
						if (batchInQueue.Changed)
							batchInQueue.Descriptor.Update(batchInQueue);
					}

					// get batches with final written
					foreach (BatchDescriptor bd in BatchQueue)
						if (bd.FinalWritten && !bd.IsFreshOrHasFreshChildrenOrParent)
						{
							if (deleteFromBatchQueue == null)
								deleteFromBatchQueue = new List<BatchDescriptor>();
							deleteFromBatchQueue.Add(bd);
						}
					break;
				}
				catch (Exception e)
				{
					Log.Error(e, "Error updating Insight DB #{0}", writeIteration); // ignore error
					Thread.Sleep(1000);
					if (writeIteration > 5)
					{
						StageDBInstance.Update();
						return;
					}
				}
			}

			// create queue
			FastInsert queueInsert = StageDBQueue.CreateQueueInsert();
			foreach (Batch batchInQueue in batchesArray)
				if (batchInQueue.Changed)
					StageDBQueue.Buffer(batchInQueue, queueInsert);
			
			// write Main DB buffers (Session, Queue)
			for (writeIteration = 0; ; writeIteration++)
			{
				try
				{
					// update instance record
					StageDBInstance.Update();

					// write			
					using (var conn = sql.Connection("Master"))
						using (var tran = sql.Transaction(conn))
						{							
							// clear
							StageDBQueue.Clear((from b in batchesArray where b.Changed select (b.Last == null ? b.Final : b.Last).Session.BatchGuid), null, tran);
							StageDBQueue.Save(queueInsert, tran);
							// The stage queue rows of the sessions just read are cleared in the
							// same transaction, so a rollback keeps them for the next pass.
							StageDBQueue.Clear(from s in sessions select StageDBQueue.GetQueueId(s, false), null, tran);
							if (deleteFromBatchQueue != null)
							{
								string[] ids = (from bd in deleteFromBatchQueue select bd.BatchGuid).ToArray();
								StageDBQueue.Clear(ids, null, tran);
								Log.Trace("Queue.Clear", string.Join(",", ids));
							}

							// commit
							tran.Commit();
						}

					// delete from queue
					if (deleteFromBatchQueue != null)
						foreach (BatchDescriptor bd in deleteFromBatchQueue)
							BatchQueue.Remove(bd);

					// update queue
					foreach (Batch batchInQueue in batchesArray)
						if (batchInQueue.Changed)
							batchInQueue.Changed = false;
					break;
				}
				catch (Exception e)
				{
					Log.Error(e, "Error updating Stage DB #{0}", writeIteration); // ignore error
					Thread.Sleep(1000);
					// Unlike the first write loop, giving up here still updates the instance
					// record below.
					if (writeIteration > 5)
						break;
				}
			}

			// update instance record
			StageDBInstance.Update();
		}

		/// <summary>
		/// Puts a newly read session from DB into BatchClass array.
		/// </summary>
		/// <param name="s">The session to add into the queue.</param>
		private static void AddToQueueAndCheckForSplitsAndNewBatchClass(Session s)
		{
			// Sessions that are not numbered are logged with number 0.
			Log.Trace("Add", s.BatchGuid, s.EndTime, s is NumberedSession ? ((NumberedSession)s).SessionNumber : 0);

			// add batch class list
			if (!InsightDataDBBatchClass.List.Contains(s.BatchClassName))
				InsightDataDBBatchClass.List.Add(s.BatchClassName);

			// find
			Session2 s2 = null;
			Batch b = BatchQueue.FindBatch(s.BatchGuid);
			if (b == null)
			{				
				// create
				s2 = new Session2(s, null, false);
				b = new Batch(s2);
				BatchQueue.Add(b);

				// check for possible split (for regular sessions only)
				foreach (BatchDescriptor bd in BatchQueue)
					if (bd.BatchReferenceId == s2.Session.BatchReferenceId && bd.BatchGuid != s2.Session.BatchGuid && bd.ParentGuid != s2.Session.BatchGuid)
					{
						Log.Trace("Split", s2.Session.BatchGuid, bd.BatchGuid);
						Batch bParent = BatchQueue[bd];
						s2.Batch.SplitParent = bParent;
						break; // assume there is up to one "possible" parent candidate, so break at first find (if any)										
					}
			}
			else
			{
				// check dupicated
				string id = Session2.GetId(s);
				// A session whose id is already in the batch is ignored.
				if (b.Sessions.Contains(id))
				{
					Log.Trace("Duplicated", id);
					return;
				}

				// simply add
				s2 = new Session2(s, b.Last, false);
				s2.Batch = b;
				b.Last = s2;

				// check operator
				if (b.Final != null)
				{
					// don't reset if Ontimeout (fresh session after timeout may be received later by the hosting program and we don't want to mark it final)
					if (b.Final.Session.Operator == Timeout)
					{
						b.Final = null;
						return;
					}

					// Any other final is rebuilt after the newly added last session, keeping the
					// same operator, module and station.
					b.Finish(b.FinalFromLastSession(b.Final.SessionStartTime, b.Final.SessionEndTime, b.Final.Session.Operator, b.Final.Session.ModuleUniqueId, b.Final.Session.ModuleName, b.Final.Session.StationId));
				}
			}
		}

		/// <summary>
		/// If not already set, sets custom fields for InsighData databse.
		/// </summary>
		/// <param name="s">The session.</param>
		public static void CustomPrepare(Session s) // after read and before processing (modifies the session)
		{
			if (!s.SessionReceivedTime.HasValue)
				s.SessionReceivedTime = DateTime.UtcNow;

			// generate unique ids, if not sent
			s.Id = Guid.NewGuid().ToString(); // we need unique ids
			s.ParentId = null;			
			if (s.Documents != null)
				Array.ForEach(s.Documents, d =>
				{										
					d.Id = Guid.NewGuid().ToString(); // we need unique ids						
					d.ParentId = s.Id;

					// copy to minimize joins later
					d.SessionReceivedTime = s.SessionReceivedTime;
					d.SessionEndTime = s.EndTime;

					if (d.Fields != null)
						Array.ForEach(d.Fields, f =>
							{
								f.Id = Guid.NewGuid().ToString(); // we need unique ids
								f.ParentId = d.Id;

								// copy to minimize joins later
								f.SessionReceivedTime = s.SessionReceivedTime;
								f.SessionEndTime = s.EndTime;
								f.DocumentGuid = d.DocumentGuid;
								// A null table name is stored as an empty string.
								f.TableName = f.TableName ?? ""; // don't save nulls to minimize joins later
							});
				});
			if (s.Pages != null)
				Array.ForEach(s.Pages, p =>
				{
					p.Id = Guid.NewGuid().ToString(); // we need unique ids
					p.ParentId = s.Id;

					// copy to minimize joins later
					p.SessionReceivedTime = s.SessionReceivedTime;
					p.SessionEndTime = s.EndTime;
				});			
		}

		public static void Dump(StreamWriter w, object o)
		{						
			if (o == null)
			{
				w.WriteLine("null");
				return;
			}
				
			w.WriteLine(o.GetType().FullName);
			// Non-public instance properties are dumped too. Arrays are handled recursively,
			// element by element.
			foreach (PropertyInfo p in o.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				w.WriteLine(p.Name);
											
				// get value
				object val = p.GetValue(o);
				if (val == null)					
					w.WriteLine("null");				
				else if (p.PropertyType.IsArray)
				{
					Array arr = (Array) val;
					w.WriteLine(p.PropertyType.GetElementType().FullName);
					w.WriteLine(arr.Length);
					for (int i = 0; i < arr.Length; i++)
						Dump(w, arr.GetValue(i));
				}				
				else if (p.PropertyType == typeof(int?) || p.PropertyType == typeof(int))
					w.WriteLine((int)val); // simple int representation
				else if (p.PropertyType == typeof(DateTime?) || p.PropertyType == typeof(DateTime))
					w.WriteLine(string.Format("{0:yyyyMMddHHmmssfff}", (DateTime)val)); // verbose string representation
				else if (p.PropertyType == typeof(bool?) || p.PropertyType == typeof(bool))
					w.WriteLine((bool)val); // simple bool representation
				else if (p.PropertyType == typeof(double?) || p.PropertyType == typeof(double))
					w.WriteLine((double)val); // doulbe
				else
				{					
					// string
					string s = val.ToString();
					w.Write('"');
					for (int i = 0; i < s.Length; i++)
					{
						char c = s[i];
						// Backslash and control characters are escaped, so each string value stays
						// on one line inside quotes.
						if (c == '\\')
							w.Write("\\\\");
						else if (c =='\n')
							w.Write("\\n");
						else if (c =='\r')
							w.Write("\\r");
						else if (c =='\t')
							w.Write("\\t");
						else
							w.Write(c);
					}
					w.WriteLine('"'); // string
				}												
			}
			w.WriteLine();
		}

		const string _dumpFilePattern = "SessionDump*.log";

		static object _dumpFlag = new object();

		static bool _dumpCleaning = false;

		static DateTime _lastDumpCleanup = DateTime.Now;

		public static void Dump(Session o, bool final)
		{
			if (!Log.DebugLevel)
				return;
			
			// dump
			string p = null;
			try
			{
				if (Log.File == null)
					return;
				p = Path.GetDirectoryName(Log.File);
				// The file name is built from received time, a Final marker and the batch guid. An
				// existing file with the same name is never overwritten.
				string f = Path.Combine(p, string.Format("SessionDump{0:yyyyMMdd_HHmm_ssfff}{1}{2}.log", o.SessionReceivedTime, final ? "Final" : "", o.BatchGuid));
				if (!File.Exists(f))
				{
					using (StreamWriter w = File.CreateText(f))
						Dump(w, o);
				}								
			}
			catch (Exception e)
			{
				Log.Error(e, "Dump.Error");
				return;
			}
			
			// clean
			DateTime n = System.DateTime.Now;
			TimeSpan t = n.Subtract(Processor._lastDumpCleanup);
			// Cleanup runs at most once a minute. The flag and lock let only one thread clean at a
			// time.
			if (t.TotalSeconds < 60)
				return;
			if (_dumpCleaning)
				return;
			lock (_dumpFlag)
			{
				// read again protected
				if (_dumpCleaning)
					return;
				_dumpCleaning = true;

				try
				{
					string[] f = Directory.GetFiles(p, _dumpFilePattern);
					// Only the newest 100 dumps are kept. The timestamp in the name makes the name
					// sort match the time order, so the oldest files are deleted first.
					if (f.Length > 100)
					{
						List<string> l = new List<string>(f);
						l.Sort();
						for (int i = 0; i < l.Count - 100; i++)
						{
							try
							{
								File.Delete(l[i]);
							}
							catch (Exception)
							{
							}
						}
					}
					// The cleanup time advances only after a successful scan, so a failed scan is
					// tried again on the next dump.
					Processor._lastDumpCleanup = System.DateTime.Now;
				}
				catch (Exception e)
				{
					Log.Error(e, "Dump.Clean.Error");
				}
				_dumpCleaning = false;
			}
		}
	}
}
