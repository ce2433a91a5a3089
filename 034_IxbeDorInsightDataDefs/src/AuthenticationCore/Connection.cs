/*
 * Connection is a serializable, project-scoped connection record registered for WCF document
 * serialization with a ConnectionBuilder. It carries either a single ConnectionInformation or a
 * list of id-tagged connection containers, with IsMultipleConnection as a separate flag that
 * callers set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    [DataContract]
    [DAL.DocumentSerialization(DAL.DocumentSerializationEngine.Wcf, Category = "Connection", DocumentBuilder = typeof(Builders.ConnectionBuilder))]
    public class Connection : InsightObject
    {
        /// <summary>
        /// Leaves ProjectId as Guid.Empty, ConnectionInformation null and Connections an empty
        /// list.
        /// </summary>
        public Connection()
        {
        }

        /// <summary>
        /// Sets Id and Name through inherited members; Connections keeps its initial empty list.
        /// </summary>
        public Connection(Guid connectionId, Guid projectId, string name, ConnectionInformation connectionInformation)
        {
            Id = connectionId;
            _projectId = projectId;
            Name = name;
            _connectionInformation = connectionInformation;
        }

        /// <summary>
        /// A connection object holding the given connections (029 stores one row per connection).
        /// </summary>
        public Connection(Guid connectionId, Guid projectId, string name, List<ConnectionContainerWithId> connections)
            : this(connectionId, projectId, name, (ConnectionInformation)null)
        {
            // Chains to the single-information constructor with null, so Id, project and name are
            // set the same way. It then passes the list through the Connections setter, which
            // turns null into an empty list. IsMultipleConnection is not set here.
            Connections = connections;
        }

        Guid _projectId;
        [DataMember]
        public Guid ProjectId 
        {
            get { return _projectId;}
            set { _projectId = value; }
        }

        ConnectionInformation _connectionInformation;
        [DataMember]
        public ConnectionInformation ConnectionInformation
        {
            get { return _connectionInformation; }
            set { _connectionInformation = value; }
        }

        private List<ConnectionContainerWithId> _connections = new List<ConnectionContainerWithId>();

        /// <summary>
        /// The connections (each with its id) the object holds.
        /// </summary>
        [DataMember]
        public List<ConnectionContainerWithId> Connections
        {
            get { return _connections; }
            // Replacing null with a new empty list lets readers enumerate Connections after any
            // assignment without a null check.
            set { _connections = value ?? new List<ConnectionContainerWithId>(); }
        }

        /// <summary>
        /// The object holds several connections (one per server of a multi-server setup).
        /// </summary>
        [DataMember]
        public bool IsMultipleConnection { get; set; }
    }
}
