/*
 * Serializable data-contract record of one data load: the time interval it covers, the batch the
 * load belongs to and the project, each one a data member.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using Newtonsoft.Json;


namespace IxbeDor.Insight.DataDefs.DataLoad
{
    [DataContract]
    public class DataLoadParameters
    {
        [DataMember]
        public DateTimeInterval TimeInterval { get; set; }
        [DataMember]
        public Guid BatchId { get; set; }
        [DataMember]
        public Guid ProjectId { get; set; }
    }
}
