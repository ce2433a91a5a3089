using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A driver (filter) group of a project; a local group applies only to the view it is used
    /// in.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "GriverGroup")]
    public class DriverGroup : DocumentBase, IDriverGroup, IDocumentMarker
    {
        public DriverGroup()
        {
        }

        /// <summary>
        /// With isNew, a new group: new id, owned by the default studio user.
        /// </summary>
        public DriverGroup(bool isNew)
        {
            if (isNew)
            {
                Id = Guid.NewGuid();
                OwnerId = AdministratorUser.DefaultStudioUserId.ToString("B");
            }
        }

        [DataMember]
        public bool IsLocal { get; set; }
    }
}
