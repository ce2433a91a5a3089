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
    public class ViewHolder : Component
    {
        /// <summary>
        /// What the holder shows: one of its views, a dashboard, or a web page.
        /// </summary>
        [DataMember]
        public EViewHolderContent ViewHolderContent { get; set; }

        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// The views the holder can show (serialized as Views/ViewItem/View).
        /// </summary>
        [DataMember]
        public List<ViewItem> Views { get; set; } = new List<ViewItem>();
    }
}
