using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A peer group: values of one dimension a user compares against, seen by its owner, admins, the
    /// roles in VisibleForRoles (Custom) or the users whose properties pass UserProperties
    /// (CustomFilter).
    /// </summary>
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "FilterPeerGroup", DocumentType = EDocumentType.Data)]
    [DataContract]
    [Serializable]
    public class FilterPeerGroupDocument : DocumentBase
    {
        [DataMember]
        public string DimensionName { get; set; }

        [DataMember]
        public DimensionFilterValue[] Values { get; set; } = new DimensionFilterValue[0];

        [DataMember]
        public EInsightObjectVisibility Visibility { get; set; }

        [DataMember]
        public List<Guid> VisibleForRoles { get; set; } = new List<Guid>();

        [DataMember]
        public LoginDataMap UserProperties { get; set; }
    }
}
