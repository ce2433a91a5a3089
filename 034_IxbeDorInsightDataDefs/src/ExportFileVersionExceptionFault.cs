/*
 * Data contract copy of an ExportFileVersionException, carrying its message and version details as
 * serializable properties; the constructor snapshots the exception's values once.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class ExportFileVersionExceptionFault
    {
        private string _expectedVesion;
        private string _currentVersion;
        private string _message;
        private bool _isSupportedVersion;

        /// <summary>
        /// The exception must not be null; Message is copied already formatted, so later changes to
        /// the version properties do not rewrite it.
        /// </summary>
        public ExportFileVersionExceptionFault(ExportFileVersionException ex)
        {
            _message = ex.Message;
            _expectedVesion = ex.ExpectedVesion;
            _currentVersion = ex.CurrentVersion;
            _isSupportedVersion = ex.IsSupportedVersion;

        }

        [DataMember]
        public string Message
        {
            get => _message;
            set => _message = value;
        }

        [DataMember]
        public string ExpectedVesion
        {
            get => _expectedVesion;
            set => _expectedVesion = value;
        }

        [DataMember]
        public string CurrentVersion
        {
            get => _currentVersion;
            set => _currentVersion = value;
        }

        [DataMember]
        public bool IsSupportedVersion
        {
            get => _isSupportedVersion;
            set => _isSupportedVersion = value;
        }
    }
}
