using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    [Serializable]
    public class DriverAppearance : BaseComponentAppearance
    {
        /// <summary>
        /// The driver offers no "no selection" entry.
        /// </summary>
        [DataMember]
        public bool HideNoSelection { get; set; }

        /// <summary>
        /// Text of the "no selection" entry.
        /// </summary>
        [DataMember]
        public string NoSelectionText { get; set; }
    }
}
