using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Style names of a menu's items.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MenuStyle
    {
        [DataMember]
        public string DefaultStyleName { get; set; }

        [DataMember]
        public string SelectedStyleName { get; set; }
    }
}
