using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// A loaded view: the view component (translated for the user) and its folder path.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ViewData
    {
        [DataMember]
        public ViewComponent Component { get; set; }

        [DataMember]
        public string FullComponentName { get; set; }
    }
}
