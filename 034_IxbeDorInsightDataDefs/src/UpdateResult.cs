/*
 * Data contract reporting the outcome of an update for one document: its id, a result type, and an
 * error message that is null when none is given.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class UpdateResult
    {
        private Guid _documentId;
        private EUpdateResultType _result;
        private string _errorMessage;

        public UpdateResult(Guid documentId, EUpdateResultType result, string errorMessage = null)
        {
            _documentId = documentId;
            _result = result;
            _errorMessage = errorMessage;
        }

        [DataMember]
        public Guid DocumentId
        {
            get => _documentId;
            set => _documentId = value;
        }

        [DataMember]
        public EUpdateResultType Result
        {
            get => _result;
            set => _result = value;
        }

        [DataMember]
        public string ErrorMessage
        {
            get => _errorMessage;
            set => _errorMessage = value;
        }
    }
}
