/*
 * Progress record for a long-running operation, filled in through the IProcessingCallBack members
 * and carried by data contract or XML serialization. Each explicit interface setter writes the
 * matching public property and then invokes the callback given to the constructor. This happens
 * only when the value actually changes, so repeated reports of the same value raise no
 * notification. The public properties can be set directly without any notification. The callback
 * is not a data member, so an instance made by the parameterless constructor or by deserialization
 * notifies nobody.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.Tools;

namespace IxbeDor.Insight.DataDefs
{
    [Serializable]
    [DataContract]
    public class ProcessingResult : IProcessingCallBack
    {
        /// <summary>
        /// Receives this instance after each change made through the interface. When it is null,
        /// changes are recorded without notification.
        /// </summary>
        private Action<ProcessingResult> _processingChanged;

        public ProcessingResult()
        {
        }

        public ProcessingResult(Action<ProcessingResult> processingChanged, Guid id)
        {
            _processingChanged = processingChanged;
            Id = id;
        }

        private void DoProcessingChanged()
        {
            // The null-conditional invoke lets instances without a callback run every interface
            // setter without throwing.
            _processingChanged?.Invoke(this);
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(null)]
        public Guid Id { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(null)]
        public string Title { get; set; }

        [DataMember]
        [XmlElement]
        [DefaultValue(null)]
        public string StatusMessage { get; set; }

        [DataMember]
        [XmlElement]
        [DefaultValue(null)]
        public string OverallStatusMessage { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(0)]
        public int MaxIndicatorValue { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(0)]
        public int CurrentIndicatorValue { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(0)]
        public int OverallMaxIndicatorValue { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(0)]
        public int CurrentOverallIndicatorValue { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsPercent { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(false)]
        public bool OverallStatusVisible { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Cancelled { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Complete { get; set; }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(null)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The interface exposes these flags as write-only; readers use the public properties.
        /// </summary>
        bool IProcessingCallBack.IsPercent
        {
            set
            {
                if (IsPercent != value)
                {
                    IsPercent = value;
                    DoProcessingChanged();
                }
            }
        }

        bool IProcessingCallBack.OverallStatusVisible
        {
            set
            {
                if (OverallStatusVisible != value)
                {
                    OverallStatusVisible = value;
                    DoProcessingChanged();
                }
            }
        }

        bool IProcessingCallBack.Cancelled
        {
            get => Cancelled;
            // Cancellation can be read through the interface but not requested through it.
            // Assigning throws NotSupportedException, so only the public Cancelled setter changes
            // the flag.
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Example: with CurrentIndicatorValue at 5, SetCurrentIndicatorValue(5) does nothing,
        /// while SetCurrentIndicatorValue(6) stores 6 and fires one notification.
        /// </summary>
        void IProcessingCallBack.SetCurrentIndicatorValue(int current)
        {
            if (CurrentIndicatorValue != current)
            {
                CurrentIndicatorValue = current;
                DoProcessingChanged();
            }
        }

        void IProcessingCallBack.SetCurrentOverallIndicatorValue(int current)
        {
            if (CurrentOverallIndicatorValue != current)
            {
                CurrentOverallIndicatorValue = current;
                DoProcessingChanged();
            }
        }

        void IProcessingCallBack.SetMaxIndicatorValue(int maxValue)
        {
            if (MaxIndicatorValue != maxValue)
            {
                MaxIndicatorValue = maxValue;
                DoProcessingChanged();
            }
        }

        void IProcessingCallBack.SetOverallMaxIndicatorValue(int overallMaxValue)
        {
            if (OverallMaxIndicatorValue != overallMaxValue)
            {
                OverallMaxIndicatorValue = overallMaxValue;
                DoProcessingChanged();
            }
        }

        void IProcessingCallBack.SetOverallStatusMessage(string overallStatus)
        {
            // String != compares by value, so setting an equal string fires nothing. Null and ""
            // count as different values.
            if (OverallStatusMessage != overallStatus)
            {
                OverallStatusMessage = overallStatus;
                DoProcessingChanged();
            }
        }

        void IProcessingCallBack.SetStatusMessage(string status)
        {
            if (StatusMessage != status)
            {
                StatusMessage = status;
                DoProcessingChanged();
            }
        }

        void IProcessingCallBack.SetTitle(string title)
        {
            if (Title != title)
            {
                Title = title;
                DoProcessingChanged();
            }
        }

        void IProcessingCallBack.SetComplete(bool complete)
        {
            if (Complete != complete)
            {
                Complete = complete;
                DoProcessingChanged();
            }
        }

        void IProcessingCallBack.SetErrorMessage(string errorMessage)
        {
            if (ErrorMessage != errorMessage)
            {
                ErrorMessage = errorMessage;
                // Reporting an error also marks the operation complete, within one notification.
                // Reporting the same message again changes neither field.
                Complete = true;
                DoProcessingChanged();
            }
        }

        /// <summary>
        /// Returns every reported field to its starting state by direct assignment, so no
        /// notification is raised. Id and the callback are kept. The status messages become empty
        /// strings, while Title and ErrorMessage become null.
        /// </summary>
        public void Reset()
        {
            Title = null;
            StatusMessage = "";
            OverallStatusMessage = "";
            MaxIndicatorValue = 0;
            CurrentIndicatorValue = 0;
            OverallMaxIndicatorValue = 0;
            CurrentOverallIndicatorValue = 0;
            IsPercent = false;
            OverallStatusVisible = false;
            Cancelled = false;
            Complete = false;
            ErrorMessage = null;
        }

        public Guid GetId()
        {
            return Id;
        }
    }
}
