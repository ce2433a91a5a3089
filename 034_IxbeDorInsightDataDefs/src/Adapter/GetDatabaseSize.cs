/*
 * Transport command that holds a database size as a long together with a ConnectionInformation
 * value; both are plain get/set properties.
 */
using IxbeDor.Insight.DBCore;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    public class GetDatabaseSize : TransportCommand
    {
        private long _size;
        private ConnectionInformation _information;

        [DataMember]
        public long Size
        {
            get => _size;
            set => _size = value;
        }

        [DataMember]
        public ConnectionInformation Information
        {
            get => _information;
            set => _information = value;
        }
    }
}
