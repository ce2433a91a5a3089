using System;
using IxbeDor.Insight.DataDefs.Process.Interfaces;

namespace IxbeDor.Insight.Storage
{
    /// <summary>
    /// Insight Storage Interface
    /// </summary>
    public interface IDBItemsStorage
    {
        /// <summary>
        /// Saves this instance.
        /// </summary>
        void Save();

        /// <summary>
        /// Gets the last save time.
        /// </summary>
        /// <value>The last save time.</value>
        DateTime LastSaveTime { get; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        int Count { get; }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        void LogError(Exception exception);
    }

    #region IRecordSaver Interface

    /// <summary>
    /// Record Saver Interface
    /// </summary>    
    public interface IRecordSaver : IDBItemsStorage
    {        

        /// <summary>
        /// Adds the event.
        /// </summary>
        /// <param name="aEvent">The event.</param>
        /// <param name="aBatchID">Id of the Batch</param>
        void AddEvent(IEvent aEvent, Guid aBatchID);
    }
    #endregion
}
