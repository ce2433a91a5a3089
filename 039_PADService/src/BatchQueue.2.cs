/*
 * Keeps a BatchDescriptor for every known batch in _queue and a bounded cache of full Batch
 * objects in _cache, both keyed by batch guid. The constructor reads every batch from StageDB and
 * adds it. The indexer returns the cached batch or reloads it from StageDB, which also refreshes
 * its descriptor. Each insert into the cache runs Shrink, which evicts the least recently accessed
 * batches until the count is within Processor.MaxBatchCacheSize. BatchDescriptor is the
 * lightweight summary that stays in memory after eviction, and it answers freshness checks using
 * only other descriptors.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PADService
{
  public class BatchDescriptor
  {
    #region ctors
    /// <summary>
    /// The identity fields are read once, from Last or from Final when Last is null. Update then
    /// fills in the fields that can change.
    /// </summary>
    public BatchDescriptor(BatchQueue q, Batch b)
    {
      _container = q;
      SiteId = (b.Last == null ? b.Final : b.Last).Session.SiteId;
      BatchGuid = (b.Last == null ? b.Final : b.Last).Session.BatchGuid;
      BatchReferenceId = (b.Last == null ? b.Final : b.Last).Session.BatchReferenceId;
      ExternalBatchId = (b.Last == null ? b.Final : b.Last).Session.ExternalBatchId;
      Update(b);
    }
    /// <summary>
    /// When Final is null this needs a non-null Last for LastReceivedTime. It also sets
    /// b.Descriptor, which is not serialized, so every newly loaded Batch gets its descriptor back
    /// here.
    /// </summary>
    public void Update(Batch b)
    {
      SiteName = (b.Last == null ? b.Final : b.Last).Session.SiteName;
      b.Descriptor = this;
      ParentGuid = b.ParentGuid;
      Finalized = !(b.Final == null);
      FinalWritten = b.Final != null ? b.Final.Written : false;
      LastReceivedTime = b.Final != null ? b.Final.ReceivedTime : b.Last.ReceivedTime;
      // Holds the batch's live key collection, not a copy, so children later registered on that
      // same Batch instance show up here too.
      _childrenGuids = b.GetChildrenGuids();
    }
    #endregion
    #region properties
    public readonly string BatchGuid;
    public readonly string BatchReferenceId;
    public readonly string ExternalBatchId;
    public readonly int SiteId;
    public string SiteName;
    public readonly BatchQueue _container;
    public string ParentGuid;
    private System.Collections.Generic.ICollection<string> _childrenGuids;
    public bool Finalized;
    public bool FinalWritten;
    public DateTime? FinalSessionEncounterTime;
    public DateTime LastReceivedTime;
    /// <summary>
    /// The checks run cheapest first. Example: finalized and written, last received 30 s ago with a
    /// 60 s interval, gives true. If that interval has passed, the result depends on whether the
    /// parent or any child descriptor is still unwritten.
    /// </summary>
    public bool IsFreshOrHasFreshChildrenOrParent
    {
      get
      {
        if (!this.Finalized) return true;
        if (!this.FinalWritten) return true;
        if (DateTime.UtcNow.Subtract(this.LastReceivedTime).TotalSeconds <= Processor.FinishedBatchFreshInterval) return true;

        if (this.ParentGuid != null)
        {
          BatchDescriptor d = this._container.FindBatchDescriptor(this.ParentGuid);
          if (d != null && !d.FinalWritten) return true;
        }

        if (_childrenGuids != null)
          foreach (string guid in _childrenGuids)
          {
            BatchDescriptor child = this._container.FindBatchDescriptor(guid);
            if (child != null && !child.FinalWritten) return true;
          }

        return false;
      }
    }
    #endregion
  } //BatchDescriptor

  public class BatchQueue : IEnumerable<BatchDescriptor>
  {
    #region ctors
    public BatchQueue(int cacheSize, AfterBatchRead afterBatchRead)
    {
      _maxBatchCacheSize = cacheSize;

      // Each batch is queued and cached, so Shrink may already evict during the load. The callback
      // runs after Add, so FindBatch can resolve the batch inside it.
      foreach (Batch b in StageDB.ReadBatches())
      {
        Add(b);
        if (afterBatchRead != null) afterBatchRead(b);
      }
    }
    #endregion
    #region IEnumerable<BatchDescriptor> Members
    /// <summary>
    /// Enumerates descriptors, not batches, so enumerating never loads anything from the DB.
    /// </summary>
    IEnumerator<BatchDescriptor> IEnumerable<BatchDescriptor>.GetEnumerator()
    {
      return _queue.Values.GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
      return _queue.Values.GetEnumerator();
    }
    #endregion
    #region Collection properties
    /// <summary>
    /// Holds only the batches currently cached, a subset of what Count reports.
    /// </summary>
    public ICollection<Batch> BatchCache
    {
      get
      {
        return this._cache.Values;
      }
    }
    public int Count
    {
      get
      {
        return _queue.Count;
      }
    }
    #endregion
    /// <summary>
    /// Dictionary.Add throws if a batch with the same guid is already queued.
    /// </summary>
    public void Add(Batch b)
    {
      _queue.Add((b.Last == null ? b.Final : b.Last).Session.BatchGuid, new BatchDescriptor(this, b));
      Cache(b);
    }
    public void Remove(Batch b)
    {
      this.Remove((b.Last == null ? b.Final : b.Last).Session.BatchGuid);
    }
    public void Remove(BatchDescriptor d)
    {
      this.Remove(d.BatchGuid);
    }
    /// <summary>
    /// Returns null for an unknown guid or when the batch is missing from the staging DB. A known
    /// but evicted batch is reloaded.
    /// </summary>
    public Batch FindBatch(string guid)
    {
      BatchDescriptor d;
      if (!_queue.TryGetValue(guid, out d))
        return null;

      return this[d];
    }
    public BatchDescriptor FindBatchDescriptor(string guid)
    {
      BatchDescriptor d;
      if (!_queue.TryGetValue(guid, out d))
        return null;

      return d;
    }

    #region Indexer
    /// <summary>
    /// A hit refreshes the access time used by Shrink, and a miss loads the batch through Load.
    /// </summary>
    public Batch this[BatchDescriptor d]
    {
      get
      {
        Batch b;
        if (this._cache.TryGetValue(d.BatchGuid, out b))
        {
          b.LastAccessTime = DateTime.UtcNow;
        }
        else
        {
          b = Load(d);
        }
        return b;
      }
    }
    #endregion

    #region Implementation
    /// <summary>
    /// Scans the whole cache for each eviction. On equal access times the first one enumerated is
    /// removed.
    /// </summary>
    private void Shrink()
    {
      while (_cache.Count > Processor.MaxBatchCacheSize)
      {
        Batch first = null;
        foreach (Batch b1 in this._cache.Values)
        {
          if (first == null)
          {
            first = b1;
          }
          else
          {
            if (b1.LastAccessTime < first.LastAccessTime) first = b1;
          }
        }
        if (first != null) this._cache.Remove((first.Last == null ? first.Final : first.Last).Session.BatchGuid);
      }
    }
    /// <summary>
    /// If the guid is already cached, the existing instance is kept and only its timestamp updates,
    /// so the passed object is not stored.
    /// </summary>
    private void Cache(Batch b)
    {
      string guid = (b.Last == null ? b.Final : b.Last).Session.BatchGuid;

      Batch b1;
      if (_cache.TryGetValue(guid, out b1))
      {
        b1.LastAccessTime = DateTime.UtcNow;
      }
      else
      {
        b.LastAccessTime = DateTime.UtcNow;
        _cache.Add(guid, b);
        Shrink();
      }
    }

    /// <summary>
    /// Drops the guid from both the descriptor map and the cache. A guid that is absent from either
    /// is ignored.
    /// </summary>
    private void Remove(string guid)
    {
      if (_queue.ContainsKey(guid)) _queue.Remove(guid);
      if (_cache.ContainsKey(guid)) _cache.Remove(guid);
    }
    /// <summary>
    /// Logs and returns null when the staging DB has no such batch. The descriptor stays queued in
    /// that case.
    /// </summary>
    private Batch Load(BatchDescriptor d)
    {
      Batch b = StageDB.ReadBatch(d.BatchGuid);
      if (b != null)
      {
        d.Update(b);
        Cache(b);
      }
      else
      {
        Log.Error(null, "Batch {0} missing in the staging DB!", d.BatchGuid);
      }
      return b;
    }
    #endregion
    #region Internals
    private readonly int _maxBatchCacheSize = -1;
    private Dictionary<string, BatchDescriptor> _queue = new Dictionary<string, BatchDescriptor>();
    private Dictionary<string, Batch> _cache = new Dictionary<string, Batch>();
    public delegate void AfterBatchRead(Batch b);
    #endregion
  } // BatchQueue
} //namespace PADService
