using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A field of a translation table as the public API lists it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TTItemDefinition : BaseDefinition
    {
        /// <summary>
        /// Translation table of the field's own values; Guid.Empty when none.
        /// </summary>
        [DataMember]
        public Guid TtId { get; set; }

        [DataMember]
        public bool Url { get; set; }

        [DataMember]
        public bool HtmlEncode { get; set; }

        [DataMember]
        public ETypeKind Type { get; set; }
    }
}
