using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A data source document: one or more connections to the same kind of database, the tables
    /// read from it and how a failed connection is treated.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DataSource : DocumentBase
    {
        private List<ConnectionContainer> _connections = new List<ConnectionContainer>();

        public DataSource()
        {
        }

        public DataSource(string name, ConnectionInformation connection)
        {
            Name = name;
            Connection = connection;
        }

        /// <summary>
        /// The first connection of the source; setting it replaces the first container's
        /// connection, or adds a container when there is none.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public ConnectionInformation Connection
        {
            get { return _connections.Count == 0 ? null : _connections[0].Connection; }
            set
            {
                if (_connections.Count == 0)
                {
                    _connections.Add(new ConnectionContainer(value));
                }
                else
                {
                    _connections[0].Connection = value;
                }
            }
        }

        [DataMember]
        public List<ConnectionContainer> Connections
        {
            get { return _connections; }
            set { _connections = value ?? new List<ConnectionContainer>(); }
        }

        [XmlIgnore]
        public bool IsMultipleConnection
        {
            get { return _connections.Count > 1; }
        }

        [XmlIgnore]
        public bool IsWS
        {
            get { return Connection != null && Connection.DatabaseType == EDatabaseType.WS; }
        }

        [DataMember]
        public EConnectionFailure FailureCondition { get; set; }

        [DataMember]
        public EKeyQueryType KeyQueryType { get; set; }

        [DataMember]
        public ETypeKind KeyQueryReturnType { get; set; }

        [DataMember]
        public DocumentReference<DataSourceTable>[] Tables { get; set; }

        [DataMember]
        public int TriesCount { get; set; }

        [DataMember]
        public int TimeBetweenTries { get; set; }

        /// <summary>
        /// Hours added to the source's times to bring them to server time.
        /// </summary>
        [DataMember]
        public int TimeShift { get; set; }

        [DataMember]
        public bool ConvertOnlyEventTime { get; set; }

        [DataMember]
        public bool UseSchema { get; set; }

        [DataMember]
        public WSAutorization WSAutorization { get; set; }

        /// <summary>
        /// Web service sources: the C# source of the client proxy (WSStubGenerator.GenerateCode)
        /// and the client type created from it.
        /// </summary>
        [DataMember]
        public string AssemblyData { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        /// <summary>
        /// The client proxy compiled from AssemblyData (once per instance); null without it.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public System.Reflection.Assembly Assembly
        {
            get
            {
                if (_assembly == null && !string.IsNullOrEmpty(AssemblyData))
                {
                    _assembly = System.Reflection.Assembly.Load(IxbeDor.Insight.DBCore.DBMetadata.WSUtils.CompileSource(AssemblyData));
                }
                return _assembly;
            }
        }

        [NonSerialized]
        private System.Reflection.Assembly _assembly;
    }
}
