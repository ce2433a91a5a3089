/*
 * Indexes every known batch by guid through a descriptor map and keeps a bounded,
 * least-recently-used cache of full Batch objects on top of it. The constructor loads all batches
 * from the staging store, registering and caching each one and then passing it to the optional
 * callback. Lookups return a cached batch and refresh its access time, or reload it from the
 * store, which also refreshes its descriptor. Eviction removes a batch only from the cache, so it
 * stays findable and is reloaded on demand, while Remove drops it from both maps. Enumeration
 * yields descriptors, not batches.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PADService
{
  public class BatchQueue : IEnumerable<BatchDescriptor>
  {
    IEnumerator<BatchDescriptor> IEnumerable<BatchDescriptor>.GetEnumerator()
    {
      return this._queue.Values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this._queue.Values.GetEnumerator();
    }

    private readonly int _maxBatchCacheSize = -1;
    private Dictionary<string, BatchDescriptor> _queue = new Dictionary<string, BatchDescriptor>();
    private Dictionary<string, Batch> _cache = new Dictionary<string, Batch>();

    public ICollection<Batch> BatchCache
    {
      get { return this._cache.Values; }
    }

    public delegate void AfterBatchRead(Batch b);

    public BatchQueue(int cacheSize, AfterBatchRead afterBatchRead)
    {
      this._maxBatchCacheSize = cacheSize;

      foreach (Batch b in StageDB.ReadBatches())
      {
        this.Add(b);

        if (afterBatchRead != null)
        {
          afterBatchRead(b);
        }
      }
    }

    public int Count
    {
      get { return this._queue.Count; }
    }

    public void Add(Batch b)
    {
      // Dictionary.Add throws if the guid is already registered.
      this._queue.Add(b.Last == null ? b.Final.Session.BatchGuid : b.Last.Session.BatchGuid, new BatchDescriptor(this, b));
      this.Cache(b);
    }

    public void Remove(Batch b)
    {
      this.Remove(b.Last == null ? b.Final.Session.BatchGuid : b.Last.Session.BatchGuid);
    }

    public void Remove(BatchDescriptor d)
    {
      this.Remove(d.BatchGuid);
    }

    public Batch FindBatch(string guid)
    {
      BatchDescriptor d;
      if (!this._queue.TryGetValue(guid, out d))
        return null;

      // Returns null when the descriptor exists but the store has no matching batch.
      return this[d];
    }

    public BatchDescriptor FindBatchDescriptor(string guid) {
      BatchDescriptor d;
      if (!this._queue.TryGetValue(guid, out d)) return null;
      return d;
    }

    public Batch this[BatchDescriptor d]
    {
      get
      {
        Batch b;
        if (this._cache.TryGetValue(d.BatchGuid, out b))
        {
          b.LastAccessTime = DateTime.UtcNow;

          return b;
        }

        b = this.Load(d);

        return b;
      }
    }

    private void Shrink()
    {
      // Removes the least recently accessed batch, found by a full scan, until the count is within
      // Processor.MaxBatchCacheSize. With a limit of 0, the batch just added is dropped as well.
      while (this._cache.Count > Processor.MaxBatchCacheSize)
      {
        Batch obsolete = null;// The least recently used Batch
        foreach (Batch b in this._cache.Values)
        {
          if (obsolete == null)
          {
            obsolete = b;
            continue;
          }

          if (b.LastAccessTime < obsolete.LastAccessTime)
          {
            obsolete = b;
          }
        }

        if (obsolete != null)
        {
          // The cache key comes from Last, or from Final when Last is null, matching how entries
          // were added.
          if (obsolete.Last != null) {
            this._cache.Remove(obsolete.Last.Session.BatchGuid);
          }
					else {
            this._cache.Remove(obsolete.Final.Session.BatchGuid);
          }
        }
      }
    }

    private void Cache(Batch b)
    {
			String guid = b.Last == null ? b.Final.Session.BatchGuid : b.Last.Session.BatchGuid;

      Batch found;
      // If the guid is already cached, the existing object is kept and only touched; the passed
      // instance is not stored.
      if (this._cache.TryGetValue(guid, out found))
      {
				found.LastAccessTime = DateTime.UtcNow;
        return;
      }

      b.LastAccessTime = DateTime.UtcNow;
      this._cache.Add(guid, b);

      this.Shrink();
    }

    private void Remove(string guid)
    {
      if (this._queue.ContainsKey(guid))
      {
        this._queue.Remove(guid);
      }

      if (this._cache.ContainsKey(guid))
      {
        this._cache.Remove(guid);
      }
    }

    private Batch Load(BatchDescriptor d)
    {
      Batch b = StageDB.ReadBatch(d.BatchGuid);
      if (b != null)
      {
        d.Update(b);
        this.Cache(b);
      }
			else {
				// The descriptor stays in the queue, so a later lookup tries the store again.
				Log.Error(null, "Batch {0} missing in the staging DB!", d.BatchGuid);
			}
      return b;
    }
  }
}
