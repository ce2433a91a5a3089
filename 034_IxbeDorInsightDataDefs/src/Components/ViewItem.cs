using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// One entry of a view holder's list of views.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ViewItem
    {
        [DataMember]
        public ViewObject View { get; set; }
    }
}
