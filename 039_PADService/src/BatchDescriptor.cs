/*
 * Holds a compact summary that BatchQueue keeps for every known batch, even when the full Batch is
 * not cached. Identity fields are read once from the batch's Last session, or from Final when Last
 * is null. Update refreshes the mutable state and sets the batch's Descriptor back-link whenever
 * the batch is added or loaded. The freshness property combines this state with lookups of parent
 * and children in the owning queue.
 */
using System;
using System.Collections.Generic;

namespace PADService
{
  public class BatchDescriptor
  {
    public readonly string BatchGuid;
    public readonly string BatchReferenceId;
    public readonly string ExternalBatchId;
    public readonly string BatchClass;
    public readonly int SiteId;
    public string SiteName;
		public readonly BatchQueue _container;

    public string ParentGuid;
    public Guid PublishGuid;
    /// <summary>
    /// Holds the batch's live dictionary key collection, so it reflects children added while that
    /// Batch object lives.
    /// </summary>
    private ICollection<string> _childrenGuids;

    public bool Finalized;
		public bool FinalWritten;
    public DateTime? FinalSessionEncounterTime;
		public DateTime LastReceivedTime;
    
    public bool IsFreshOrHasFreshChildrenOrParent
    {
      get
      {
        if (!this.Finalized)
        {
          return true;
        }

        if (!this.FinalWritten)
        {
          return true;
        }

        // FinishedBatchFreshInterval is in seconds: with 60, a batch last received 30 seconds ago
        // still counts as fresh.
        if ((DateTime.UtcNow - this.LastReceivedTime).TotalSeconds <= Processor.FinishedBatchFreshInterval)
        {
          return true;
        }

        if (this.ParentGuid != null && this._container.FindBatchDescriptor(this.ParentGuid) != null)
        {
          return true;
        }

        // Children absent from the queue are ignored; one present child whose final is not yet
        // written keeps this batch fresh.
        if (this._childrenGuids != null)
        {
          foreach (string cguid in this._childrenGuids)
          {
            BatchDescriptor d = this._container.FindBatchDescriptor(cguid);
            if (d != null && !d.FinalWritten)
            {
              return true;
            }
          }
        }

        return false;
      }
    }

    public BatchDescriptor(BatchQueue q, Batch b)
    {
			this._container = q;
			Session s = b.Last == null ? b.Final.Session : b.Last.Session;
      this.SiteId = s.SiteId;
      this.BatchGuid = s.BatchGuid;
      this.BatchReferenceId = s.BatchReferenceId;
      this.ExternalBatchId = s.ExternalBatchId;
      this.BatchClass = s.BatchClassName;
			this.PublishGuid = s is Session20 ? ((Session20)s).PublishGuid : Guid.Empty;
      this.Update(b);
    }

    public void Update(Batch b)
    {
			this.SiteName = (b.Last == null ? b.Final : b.Last).Session.SiteName;
      b.Descriptor = this;
      this.ParentGuid = b.ParentGuid;
      this.Finalized = b.Final != null;
			this.FinalWritten = b.Final != null ? b.Final.Written : false;
			// Needs Final or Last to be non-null.
			this.LastReceivedTime = b.Final != null ? b.Final.ReceivedTime : b.Last.ReceivedTime;
      this._childrenGuids = b.GetChildrenGuids();
    }
  }
}
