/*
 * Tracks one batch as a chain of session wrappers ending at Last, plus an optional Final session,
 * and links split batches to their parent through the shared Processor.BatchQueue. A child records
 * its parent's guid and its own split session. The parent keeps, per child guid, its own latest
 * session that ended before the child's last session. Guid lookups go through the queue, which may
 * load a batch from the staging store. FinalFromLastSession builds the closing session from Last,
 * and Finish must then be called with it to attach it as Final.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PADService
{
  [Serializable]
  [DebuggerDisplay("Batch = {Last.Session.BatchGuid}, Finished={Final != null}")]
	public class Batch
	{
		private static Batch GetBatch(string guid)
		{
			return Processor.BatchQueue.FindBatch(guid);
		}

		/// <summary>
		/// Newest session of the chain; earlier ones are reached through Prev. It may be null, in
		/// which case guid lookups fall back to Final.
		/// </summary>
		public Session2 Last;
		public Session2 Final;

    [NonSerialized] 
    public BatchDescriptor Descriptor;
		public bool finalSessionHasToBeRewritten;
		public int    CentralBatchId;
		public bool   TrackedFromCreated = false;
		public List<string> Sessions = new List<string>();

		/// <summary>
		/// Drives least-recently-used eviction in BatchQueue; the queue's Cache method and indexer
		/// refresh it.
		/// </summary>
		[NonSerialized] 
		public DateTime LastAccessTime = DateTime.UtcNow;

		public Batch() 
		{
		}

		public Batch(Session2 first)
		{
			this.Last = first;
			// Back-link so the session can reach its batch.
			first.Batch = this;
		}



		#region Split batch

    private string _parentGuid;
    /// <summary>
    /// Filled on a parent: for each child batch guid, the parent's session that was current when
    /// that child split off.
    /// </summary>
    private Dictionary<string, Session2> _childrenLast;
    private Session2 _splitSession;
    [NonSerialized] 
    private List<BatchDescriptor> _children;
		[NonSerialized] 
		public bool Changed;

    public string SplitParentGuid
    {
      get { return this._parentGuid; }
    }

    public Session2 SplitSession
    {
      get { return this._splitSession; }
    }

    public Batch SplitParent
    {
      get
      {
        if (!string.IsNullOrWhiteSpace(this._parentGuid))
        {
          return Processor.BatchQueue.FindBatch(this._parentGuid);
        }

        return null;
      }

      // Both batches need Last set. The parent's chain is walked from newest to oldest, and the
      // first session that ended strictly before this batch's last session is recorded. For
      // example, with parent sessions ending at minutes 5, 10 and 15 and the child's last session
      // ending at minute 12, the walk passes 15 and records 10. If no session qualifies, no entry
      // is made, and a child already recorded keeps its first entry.
      set
      {
				value.Changed = true;
        if (value._childrenLast == null)
        {
          value._childrenLast = new Dictionary<string, Session2>();
        }

        if (!value._childrenLast.ContainsKey(this.Last.Session.BatchGuid))
        {
          for (Session2 s = value.Last; s != null; s = s.Prev)
          {
            if (s.Session.EndTime < this.Last.Session.EndTime)
            {
              value._childrenLast[this.Last.Session.BatchGuid] = s;
              break;
            }
          }
        }

        if (value._children == null)
        {
          value._children = new List<BatchDescriptor>();
        }
        if (!value._children.Contains(this.Descriptor))
        {
          value._children.Add(this.Descriptor);
        }

        // The split point is this batch's newest session at the time of assignment.
        this._splitSession = this.Last;
        this._parentGuid = value.Last.Session.BatchGuid;
      }
    }

    public string ParentGuid
    {
      get { return _parentGuid; }
    }

    public ICollection<string> GetChildrenGuids()
    {
      if (_childrenLast != null)
      {
        return _childrenLast.Keys;
      }

      return null;
    }

    public int ChildrenCount 
    {
      get { return _childrenLast == null ? 0 : _childrenLast.Count; }
    }

    public ICollection<BatchDescriptor> Children
    {
      get
      {
        if (_childrenLast == null || _childrenLast.Count == 0)
        {
          return null;
        }

        // Guids whose batch cannot be found are skipped, so the count stays short and the list is
        // rebuilt on every later call. Resolving guids may load batches from the staging store.
        if (_children == null || _children.Count != _childrenLast.Count)
        {
          _children = new List<BatchDescriptor>();

          foreach (string guid in _childrenLast.Keys)
          {
            Batch b = GetBatch(guid);
            if (b != null)
            {
              _children.Add(b.Descriptor);
            }
          }
        }

        return _children;
      }
    }

    public Session2 GetChildLast(Batch b)
    {
      if (_childrenLast == null)
      {
        return null;
      }

      Session2 sess;
      // The child is identified by its Last guid, or by its Final guid when Last is null.
      if (_childrenLast.TryGetValue(b.Last == null ? b.Final.Session.BatchGuid : b.Last.Session.BatchGuid, out sess))
      {
        return sess;
      }

      return null;
    }



    #endregion

		public Session FinalFromLastSession(DateTime start, DateTime end, string oper, string moduleId, string moduleName, string stationId)
		{
			// The encounter time is fixed on the first call and reused by later calls.
			if (!Descriptor.FinalSessionEncounterTime.HasValue)
			{
				Descriptor.FinalSessionEncounterTime = DateTime.UtcNow;
			}

			// The new session has the same concrete type as Last.Session among the listed types,
			// falling back to plain Session.
			Session final = Last.Session is Session20 ? (Session)new Session20() : (Last.Session is Session121 ? (Session)new Session121() : (Last.Session is NumberedSession ? (Session)new NumberedSession() : new Session()));

			h.CopyPublicProperties(Last.Session, final);

			// The copied session number is negated, so 7 becomes -7.
			if (final is NumberedSession) {
				((NumberedSession)final).SessionNumber *= -1;
			}
			
			final.StartTime = start;
			final.EndTime = end;
			final.Operator = oper;

			final.ModuleUniqueId = moduleId;
			final.ModuleName = moduleName;
			final.StationId = stationId;
			// MachineName is the part of stationId before the first colon, so "ST1:2" gives "ST1";
			// without a colon the whole id is used. A null stationId throws here.
			int pos = stationId.IndexOf(':');
			final.MachineName = pos < 0 ? stationId : stationId.Substring(0, pos);
			
			final.BatchCreated = 0;
			final.SessionReceivedTime = Descriptor.FinalSessionEncounterTime;
			if (Last != null)
			{
				// Keeps the final's received time at least 1.1 seconds after the last session's.
				// If Last was received at t and the encounter time is t+0.4 s, the time becomes
				// t+1.1 s.
				if (final.SessionReceivedTime.Value.Subtract(Last.ReceivedTime).TotalSeconds < 1.1)
				{
					final.SessionReceivedTime = Last.ReceivedTime.AddSeconds(1.1);
				}
			}

			Processor.CustomPrepare(final, true);
			// The returned session is not yet attached to the batch; pass it to Finish.
			return final;
		}

		public void Finish(Session final)
		{
			Processor.Dump(final, true);

			Changed = true;

			// Final's state exists only once this wrapper is built, so the state copies below must
			// follow this line.
			Final = new Session2(this, final);

			final.NextState = Final.State;
			if (final is Session121) {
				((Session121)final).CurrentState = Final.State;
			}

			Log.Trace("Final", final.BatchGuid, final.EndTime, String.Format("{0}/{1}/{2}", final.ModuleName, final.Operator, final.SessionReceivedTime) );
		}
	}
}
