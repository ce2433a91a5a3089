/*
 * Signals that a project is busy updating or importing and carries the status and the id of the
 * progress to follow. A data contract fault carries the same three values (message, status,
 * progress id) across a service boundary.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    public class ProjectUpdatingException : ApplicationException
    {
        private readonly EProjectUpdatingStatus _status;
        private readonly Guid _progressId;

        internal static string GetMessageByStatus(EProjectUpdatingStatus status)
        {
            // Only EProjectUpdatingStatus.Updating produces the word "updating"; every other
            // status value produces "importing".
            return $"The project is in the {(status == EProjectUpdatingStatus.Updating ? "updating" : "importing")} process";
        }

        public ProjectUpdatingException(EProjectUpdatingStatus status, Guid progressId)
            : base(GetMessageByStatus(status))
        {
            _status = status;
            _progressId = progressId;
        }

        public EProjectUpdatingStatus Status => _status;

        public Guid ProgressId => _progressId;
    }

    [DataContract]
    public class ProjectUpdatingExceptionFault
    {
        private EProjectUpdatingStatus _status;
        private string _message;
        private Guid _progressId;

        /// <summary>
        /// Copies the exception's message, status and progress id; ex must not be null.
        /// </summary>
        public ProjectUpdatingExceptionFault(ProjectUpdatingException ex)
        {
            _message = ex.Message;
            _status = ex.Status;
            _progressId = ex.ProgressId;
        }

        public ProjectUpdatingExceptionFault(EProjectUpdatingStatus status, Guid progressId)
        {
            // Builds the same message the exception would, so a fault created without an exception
            // reads the same.
            _message = ProjectUpdatingException.GetMessageByStatus(status);
            _status = status;
            _progressId = progressId;
        }

        [DataMember]
        public string Message
        {
            get => _message; 
            set => _message = value;
        }

        [DataMember]
        public EProjectUpdatingStatus Status
        {
            get => _status; 
            set => _status = value;
        }

        [DataMember]
        public Guid ProgressId
        {
            get => _progressId; 
            set => _progressId = value;
        }
    }
}
