/*
 * Adds per-field flags and a format name to BaseTypedDefinition. The members carry no logic, so a
 * new instance has every flag false and no format name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A field of a record as the public API lists it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class RecordFieldDefinition : BaseTypedDefinition
    {
        [DataMember]
        public bool KeyField { get; set; }

        [DataMember]
        public bool DisplayField { get; set; }

        [DataMember]
        public bool CategoryField { get; set; }

        [DataMember]
        public bool IsEditable { get; set; }

        [DataMember]
        public bool UrlField { get; set; }

        [DataMember]
        public bool HtmlEncode { get; set; }

        [DataMember]
        public bool TemplateParameter { get; set; }

        /// <summary>
        /// Null when the field has no format name set.
        /// </summary>
        [DataMember]
        public string FormatName { get; set; }
    }
}
