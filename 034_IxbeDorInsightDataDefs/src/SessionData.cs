/*
 * A session document that records a session id, a server name and a map from Guid keys to lists of
 * Guids under RunningDataLoads.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, DocumentBuilder = typeof(EmptyDocumentBuilder), Category = "SessionData")]
    public class SessionData : InsightObject
    {
        /// <summary>
        /// Each new instance gets a fresh random id, so separately created sessions are stored as
        /// separate documents.
        /// </summary>
        public SessionData() : base(Guid.NewGuid(), "SessionData")
        {
        }

        [DataMember]
        public Guid SessionId
        {
            get;
            set;
        }

        [DataMember]
        public string Server
        {
            get;
            set;
        }

        /// <summary>
        /// Initialized empty, so a new instance never has a null map.
        /// </summary>
        [DataMember]
        public SerializableDictionary<Guid, System.Collections.Generic.List<Guid>> RunningDataLoads { get; set; } = new SerializableDictionary<System.Guid, System.Collections.Generic.List<System.Guid>>();
    }
}
