using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A property (attribute) of a process as the public API lists it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProcessAttributeDefinition : BaseTypedDefinition
    {
        [DataMember]
        public bool UrlField { get; set; }

        [DataMember]
        public bool HtmlEncode { get; set; }
    }
}
