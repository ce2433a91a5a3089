/*
 * User settings document holding a list of group filters. It is stored through the XML document
 * serialization engine under the "UserSettings" category, with an EmptyDocumentBuilder.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "UserSettings", DocumentBuilder = typeof(EmptyDocumentBuilder))]
    public class UserSettings : InsightObject
    {
        public UserSettings()
        {
            // A newly constructed settings object starts with an empty, non-null filter list.
            GroupFilters = new List<GroupFilter>();
        }

        [DataMember]
        public List<GroupFilter> GroupFilters { get; set; }
    }
}
