/*
 * A saved bookmark stored as an InsightObject. It records the time it was created and the id of
 * the dashboard snapshot it shows.
 */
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
    public class BookmarkDocument : InsightObject
    {
        /// <summary>
        /// Nothing here sets it, so if it is left unset it holds DateTime's default value.
        /// </summary>
        [DataMember]
        public DateTime CreationDateTime { get; set; }

        /// <summary>
        /// The dashboard snapshot the bookmark shows (deleted with the bookmark).
        /// </summary>
        [DataMember]
        public Guid DashboardSnapshotId { get; set; }
    }
}
