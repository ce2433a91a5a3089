using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    [DataContract]
    [Serializable]
    public class MarkerDocument : InsightObject
    {
        /// <summary>
        /// Kind of the marker (a flag of EMarkerType).
        /// </summary>
        [DataMember]
        public EMarkerType Type { get; set; }

        [DataMember]
        public EMarkerImportance Importance { get; set; }

        /// <summary>
        /// User properties of the user who set the marker; users must match them to see it.
        /// </summary>
        [DataMember]
        public LoginDataMap UserProperties { get; set; }
    }
}
