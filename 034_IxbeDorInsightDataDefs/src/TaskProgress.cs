/*
 * Tracks a long task's progress in a serializable object that a worker updates through the Set
 * methods and a poller compares by state id. Each Set method and Reset first stores its value and
 * then calls OnChanged, which issues a fresh StateId before raising StateChanged, so handlers
 * already see the new id. Writing a property directly changes no StateId and raises no event, so
 * pollers would miss it. The event delegate is excluded from serialization, so a deserialized copy
 * has no subscribers.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Tools;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Progress of a long service task (database update or creation) as the client polls it:
    /// titles, messages, indicator values, error and completion. Every change gives a new StateId
    /// and raises StateChanged, so a poller holding an older state id can wait for the next one.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TaskProgress : IProcessingCallBack
    {
        [NonSerialized]
        private EventHandler _stateChanged;

        public TaskProgress()
            : this(null, null)
        {
        }

        public TaskProgress(string title)
            : this(title, null)
        {
        }

        public TaskProgress(string title, string overallStatusMessage)
        {
            // TaskId stays fixed for the object's life and is what GetId returns; StateId is
            // replaced on every change made through the methods.
            TaskId = Guid.NewGuid();
            StateId = Guid.NewGuid();
            Title = title;
            OverallStatusMessage = overallStatusMessage;
        }

        public event EventHandler StateChanged
        {
            add { _stateChanged += value; }
            remove { _stateChanged -= value; }
        }

        [DataMember]
        public Guid TaskId { get; set; }

        /// <summary>
        /// New on every change.
        /// </summary>
        [DataMember]
        public Guid StateId { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string OverallStatusMessage { get; set; }

        [DataMember]
        public string StatusMessage { get; set; }

        [DataMember]
        public int MaxIndicatorValue { get; set; }

        [DataMember]
        public int CurrentIndicatorValue { get; set; }

        [DataMember]
        public int OverallMaxIndicatorValue { get; set; }

        [DataMember]
        public int CurrentOverallIndicatorValue { get; set; }

        [DataMember]
        public bool IsPercent { get; set; }

        [DataMember]
        public bool OverallStatusVisible { get; set; }

        [DataMember]
        public bool Cancelled { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public bool Completed { get; set; }

        public bool IsStateChanged(TaskProgressDescriptor descriptor)
        {
            // A null descriptor counts as changed, so a poller with no known state always gets the
            // current one.
            return descriptor == null || descriptor.StateId != StateId;
        }

        public void SetException(Exception exception)
        {
            // A null exception clears the error message and still raises a change.
            SetErrorMessage(exception == null ? null : exception.Message);
        }

        public void SetCompleted(bool completed)
        {
            Completed = completed;
            OnChanged();
        }

        public void SetTitle(string title)
        {
            Title = title;
            OnChanged();
        }

        public void SetOverallStatusMessage(string overallStatus)
        {
            OverallStatusMessage = overallStatus;
            OnChanged();
        }

        public void SetStatusMessage(string status)
        {
            StatusMessage = status;
            OnChanged();
        }

        public void SetMaxIndicatorValue(int maxValue)
        {
            MaxIndicatorValue = maxValue;
            OnChanged();
        }

        public void SetCurrentIndicatorValue(int current)
        {
            CurrentIndicatorValue = current;
            OnChanged();
        }

        public void SetOverallMaxIndicatorValue(int overallMaxValue)
        {
            OverallMaxIndicatorValue = overallMaxValue;
            OnChanged();
        }

        public void SetCurrentOverallIndicatorValue(int current)
        {
            CurrentOverallIndicatorValue = current;
            OnChanged();
        }

        public void SetErrorMessage(string errorMessage)
        {
            ErrorMessage = errorMessage;
            OnChanged();
        }

        /// <summary>
        /// Delegates to SetCompleted, so it raises exactly one change, just as SetCompleted does.
        /// </summary>
        public void SetComplete(bool complete)
        {
            SetCompleted(complete);
        }

        /// <summary>
        /// Clears only per-run values and keeps Title, OverallStatusMessage and both maximum
        /// indicator values. All six fields change under a single new StateId and one event.
        /// Cancelled has no Set method, so besides its setter only this clears it.
        /// </summary>
        public void Reset()
        {
            StatusMessage = null;
            ErrorMessage = null;
            CurrentIndicatorValue = 0;
            CurrentOverallIndicatorValue = 0;
            Completed = false;
            Cancelled = false;
            OnChanged();
        }

        public Guid GetId()
        {
            return TaskId;
        }

        private void OnChanged()
        {
            StateId = Guid.NewGuid();
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a call through null.
            EventHandler handler = _stateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
