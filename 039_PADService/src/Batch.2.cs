/*
 * Tracks one batch as a chain of Session2 objects: Last is the newest session and Prev links lead
 * back to older ones, and Final is set once the batch is finished. The SplitParent setter links a
 * split-off batch to its parent. It records the child's guid and the parent session that preceded
 * the split in the parent's _childrenLast map, and adds the child's descriptor to the parent's
 * _children list. Parent and child batches are looked up by guid through Processor.BatchQueue,
 * which may load them from the staging DB. FinalFromLastSession builds a finishing Session from
 * Last, and Finish stores it as Final and sets Changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.DataDefs;

namespace PADService
{
  [DebuggerDisplay("Batch = {Last.Session.BatchGuid}, Finished={Final != null}")]
  [Serializable]
  public class Batch
  {
    #region Legacy Public Fields
    /// <summary>
    /// Newest session of the chain. Other code falls back to Final when this is null, so a batch
    /// may hold only a Final session.
    /// </summary>
    public Session2 Last;
    public Session2 Final;
    /// <summary>
    /// Not serialized; BatchDescriptor.Update reattaches it whenever a batch is added to or loaded
    /// by BatchQueue.
    /// </summary>
    [NonSerialized]
    public BatchDescriptor Descriptor;
    #endregion

    #region public fields recently added
    public bool finalSessionHasToBeRewritten;
    public int CentralBatchId;
    #endregion

    #region Properties
    public string SplitParentGuid
    {
      get
      {
        return this._parentGuid;
      }
    }
    public Session2 SplitSession
    {
      get
      {
        return this._splitSession;
      }
    }
    /// <summary>
    /// Resolving the parent goes through BatchQueue, so reading this property can load the parent
    /// batch from the staging DB.
    /// </summary>
    public Batch SplitParent
    {
      get
      {
        if (!string.IsNullOrWhiteSpace(this._parentGuid))
          return Processor.BatchQueue.FindBatch(this._parentGuid);
        else
          return null;
      }
      // Needs non-null Last on both batches and this.Descriptor already set. Example: parent
      // sessions ended 10:00, 10:05 and 10:10 and the child's last ended 10:07; the walk starts at
      // 10:10, and 10:05 is the first earlier one, so it is stored. If none ended earlier, no map
      // entry is made, but the descriptor is still added to _children.
      set
      {
        value.Changed = true;
        // register with parent
        if (value._childrenLast == null) value._childrenLast = new Dictionary<string, Session2>();
        // A child already registered keeps its first recorded parent session; setting the parent
        // again does not move it.
        if (!value._childrenLast.ContainsKey(this.Last.Session.BatchGuid))
        {
          //search for the last session in the parent's sessions list which ended earlier than us
          for (Session2 parentsLastSession = value.Last; parentsLastSession != null; parentsLastSession = parentsLastSession.Prev)
          {
            if (parentsLastSession.Session.EndTime < this.Last.Session.EndTime)
            {
              // if found: add our guid->last_session to the dictionary
              value._childrenLast[this.Last.Session.BatchGuid] = parentsLastSession;
              break;
            }
            //Do not break here - if not found, try the previous one
          }
        }
        if (value._children == null) value._children = new List<BatchDescriptor>();
        if (!value._children.Contains(this.Descriptor)) value._children.Add(this.Descriptor);
        // The split point is the child's current last session at the moment the parent is
        // assigned.
        this._splitSession = this.Last;
        this._parentGuid = value.Last.Session.BatchGuid;
      }
    }
    public string ParentGuid
    {
      get
      {
        return this._parentGuid;
      }
    }
    /// <summary>
    /// Returns the live key collection of the map, or null if no child was ever registered.
    /// </summary>
    public ICollection<string> GetChildrenGuids()
    {
      if (this._childrenLast == null) return null;
      return this._childrenLast.Keys;
    }
    public int ChildrenCount
    {
      get
      {
        return null != this._childrenLast ? this._childrenLast.Count : 0;
      }
    }
    /// <summary>
    /// _children is not serialized, so after loading it is null and gets rebuilt from the guid map
    /// here. Guids whose batch cannot be found are skipped, which leaves the counts unequal, so the
    /// list is rebuilt again on later calls.
    /// </summary>
    public ICollection<BatchDescriptor> Children
    {
      get
      {
        if (this._childrenLast == null || this._childrenLast.Count == 0) return null;

        if (this._children != null && this._children.Count == this._childrenLast.Count) return this._children;

        this._children = new List<BatchDescriptor>();
        foreach (string guid in this._childrenLast.Keys)
        {
          Batch b = GetBatch(guid);
          if (null != b) this._children.Add(b.Descriptor);
        }

        return this._children;
      }
    }
    #endregion

    #region Constructors
    public Batch() { }
    public Batch(Session2 first) { this.Last = first; first.Batch = this; }
    #endregion

    #region Methods
    private static Batch GetBatch(string guid)
    {
      return Processor.BatchQueue.FindBatch(guid);
    }
    /// <summary>
    /// Keys on b's Last session, or on Final when Last is null. Returns null if b was never
    /// registered as a child.
    /// </summary>
    public Session2 GetChildLast(Batch b)
    {
      if (this._childrenLast == null) return null;

      Session2 session;
      var temp = b.Last == null ? b.Final : b.Last;
      if (this._childrenLast.TryGetValue(temp.Session.BatchGuid, out session))
        return session;

      return null;
    }
    /// <summary>
    /// Needs Descriptor and Last set and a non-null stationId. The first call stamps
    /// FinalSessionEncounterTime, and later calls reuse it as the received time.
    /// </summary>
    public Session FinalFromLastSession(DateTime start, DateTime end, string oper, string moduleId, string moduleName, string stationId)
    {
      if (!Descriptor.FinalSessionEncounterTime.HasValue) Descriptor.FinalSessionEncounterTime = DateTime.UtcNow;

      // Keeps the runtime type of the last session, checking Session121 before NumberedSession, so
      // the property copy carries the matching members.
      Session final = Last.Session is Session121 ? new Session121() : Last.Session is NumberedSession ? new NumberedSession() : new Session();
      h.CopyPublicProperties(Last.Session, final);
      // The final session's number is negated to tell it apart, e.g. 7 becomes -7.
      if (final is NumberedSession) ((NumberedSession)final).SessionNumber *= -1;
      final.StartTime = start;
      final.EndTime = end;
      final.Operator = oper;
      final.ModuleUniqueId = moduleId;
      final.ModuleName = moduleName;
      final.StationId = stationId;
      int i = stationId.IndexOf(':');
      // The machine name is the part of the station id before the first colon: "HOST:2" gives
      // "HOST", and "HOST" stays "HOST".
      final.MachineName = i < 0 ? stationId : stationId.Substring(0, i);
      final.SessionReceivedTime = Descriptor.FinalSessionEncounterTime;
      final.BatchCreated = 0;
      Processor.CustomPrepare(final);

      return final;
    }
    /// <summary>
    /// The session is dumped before Final is replaced, and Changed flags the batch as modified.
    /// </summary>
    public void Finish(Session final)
    {
      Processor.Dump(final, true);
      Changed = true;
      Final = new Session2(this, final);
      Log.Trace("Final", final.BatchGuid, final.EndTime, string.Format("{0}/{1}/{2}", final.ModuleName, final.Operator, final.SessionReceivedTime));
    }
    #endregion
    [NonSerialized]
    private List<BatchDescriptor> _children;

    public List<string> Sessions = new List<string>();
    private string _parentGuid;
    private Dictionary<string, Session2> _childrenLast;
    private Session2 _splitSession;
    [NonSerialized]
    public bool Changed;
    [NonSerialized]
    public DateTime LastAccessTime = DateTime.UtcNow;

    public bool TrackedFromCreated;

  } //Batch
} //PADService
