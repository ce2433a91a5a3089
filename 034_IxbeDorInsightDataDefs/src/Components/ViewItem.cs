using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// One view a view holder can show.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ViewItem
    {
        [DataMember]
        public ViewObject View { get; set; }
    }
}
