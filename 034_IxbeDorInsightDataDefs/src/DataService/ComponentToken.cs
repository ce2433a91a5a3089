/*
 * Identifies a component by a session Guid and a project Guid, with a storage type alongside, all
 * exposed as serializable data members. Equality and hashing use only the two Guids, so tokens
 * that differ only in Type compare equal.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DataService
{
    [DataContract]
    public class ComponentToken
    {
        [DataMember]
        public EStorageType Type { get; set; }

        private Guid _sessionId;

        private Guid _projectId;

        public ComponentToken()
        {
        }

        /// <summary>
        /// A session-only token carries Guid.Empty as its project, so it equals any other token
        /// with the same session and an empty project.
        /// </summary>
        public ComponentToken(Guid sessionId) : this(sessionId, Guid.Empty)
        {
        }

        public ComponentToken(Guid sessionId, Guid projectId)
        {
            _sessionId = sessionId;
            _projectId = projectId;
        }

        [DataMember]
        public Guid SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        [DataMember]
        public Guid ProjectId
        {
            get { return _projectId; }
            set { _projectId = value; }
        }

        public bool Equals(ComponentToken obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return ReferenceEquals(this, obj) || obj._sessionId.Equals(_sessionId) && obj._projectId.Equals(_projectId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a subclass never equals a ComponentToken
            // here.
            if (obj.GetType() != typeof (ComponentToken)) return false;
            return Equals((ComponentToken) obj);
        }

        public override int GetHashCode()
        {
            // Mixes both Guids, the same fields that Equals compares.
            return _sessionId.GetHashCode()*397 ^ _projectId.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Session Id: '{0}'; project Id: '{1}'.", _sessionId, _projectId);
        }
    }
}
