  /*
   * Carries a save result for serialization: a timestamp and the list of changed documents, each
   * behind a plain get/set property.
   */
  using IxbeDor.Insight.Common.JsonConverters;
  using IxbeDor.Insight.DataDefs.Components.ServiceInterface;
  using System;
  using System.Collections.Generic;
  using System.Runtime.Serialization;

  namespace WcfDataService.Code
  {
    [DataContract]
    [JsonIncludeType]
    public class SaveDocumentResponce
    {
        private DateTime _lastChangedTime;

        private List<BaseDefinition> _changedDocuments;

        /// <summary>
        /// Leaves the list null and the time at DateTime.MinValue.
        /// </summary>
        public SaveDocumentResponce()
        {
        }

        /// <summary>
        /// Keeps the caller's list reference, not a copy.
        /// </summary>
        public SaveDocumentResponce(DateTime lastChangedTime, List<BaseDefinition> changedDocuments)
        {
            _lastChangedTime = lastChangedTime;
            _changedDocuments = changedDocuments;
        }

        [DataMember]
        public DateTime LastChangedTime
        {
            get => _lastChangedTime;
            set => _lastChangedTime = value;
        }

        /// <summary>
        /// Under DataContract, only the DataMember properties are serialized, not the backing
        /// fields.
        /// </summary>
        [DataMember]
        public List<BaseDefinition> ChangedDocuments
        {
            get => _changedDocuments;
            set => _changedDocuments = value;
        }
    }
  }
