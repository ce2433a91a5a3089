using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.QueryOptimizers
{
    /// <summary>
    /// Information which is used to identify where cache is used. 
    /// </summary>
    [Serializable]
    [DataContract]
    public class UsedInEventInfo : DocumentReference<RecordDocument>
    {
        /// <summary>
        /// Root table path of the table group that uses the cache inside the referenced record.
        /// </summary>
        private string _groupRootPath;
        /// <summary>
        /// Default constructor which is required by serializer interface.
        /// </summary>
        public UsedInEventInfo()
        {
        }

        /// <summary>
        /// Creates new instance of this class using Document id and document name.
        /// </summary>
        /// <param name="id">The Id of the document.</param>
        /// <param name="recordName">The document name</param>
        public UsedInEventInfo(Guid id, string recordName, string groupRootPath)
            : base(id, recordName)
        {
            _groupRootPath = groupRootPath;
        }


        /// <summary>
        /// Serialized through the data contract. The field has no DataMember, so only this property
        /// carries the value.
        /// </summary>
        [DataMember]
        public string GroupRootPath
        {
            get { return _groupRootPath; }
            set { _groupRootPath = value; }
        }
    }
}
