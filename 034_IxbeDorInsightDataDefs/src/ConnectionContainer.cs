/*
 * Bundles a connection description with a key query and a key value as a data-contract type, and
 * Clone copies all three so that the copy gets its own cloned connection while the query string
 * and key value are assigned as they stand.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class ConnectionContainer
    {
        ConnectionInformation _connection;

        string _keyQuery;
        object _keyValue;        

        public ConnectionContainer()
        { }

        public ConnectionContainer(ConnectionInformation connectionInformation)
        {
            _connection = connectionInformation;
        }

        [DataMember]
        [DisplayName("Connection information")]
        [HideLevelAttribute]
        public ConnectionInformation Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        [DataMember]
        public string KeyQuery
        {
            get { return _keyQuery; }
            set { _keyQuery = value; }
        }

        [DataMember]
        public object KeyValue
        {
            get { return _keyValue; }
            set { _keyValue = value; }
        }

        /// <summary>
        /// The copy gets a cloned connection, but KeyValue is an object reference that is assigned
        /// rather than cloned, so both containers point at the same key object.
        /// </summary>
        public virtual ConnectionContainer Clone()
        {            
            var cCopy = new ConnectionContainer(Connection.Clone());
            cCopy.KeyQuery = KeyQuery;
            cCopy.KeyValue = KeyValue;
            return cCopy;
        }        
    }
}
