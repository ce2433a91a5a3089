using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A calculation parameter as the public API lists it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ParameterDefinition : BaseDefinition
    {
        [DataMember]
        public object DefaultValue { get; set; }

        [DataMember]
        public ETypeKind ValueType { get; set; }

        [DataMember]
        public string FormatName { get; set; }
    }
}
