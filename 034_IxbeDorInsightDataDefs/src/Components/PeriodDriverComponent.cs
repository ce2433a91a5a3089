/*
 * Defines a driver component holding a list of period items, and keeps that list from being read
 * as null by creating it on first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Serializable]
    public class PeriodDriverComponent : Component
    {
        private List<PeriodItem> _periodItems = new List<PeriodItem>();

        /// <summary>
        /// The periods the driver offers; never null.
        /// </summary>
        [DataMember]
        public List<PeriodItem> PeriodItems
        {
            // A null field, left by the setter or by data contract deserialization (which skips
            // field initializers), is replaced here with an empty list that is then kept.
            get { return _periodItems ?? (_periodItems = new List<PeriodItem>()); }
            // Null is stored as given and replaced only on the next read.
            set { _periodItems = value; }
        }
    }
}
