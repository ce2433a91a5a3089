/*
 * Serializable settings object: a flag plus a map from component type to format string, both
 * exposed through DataMember properties over backing fields; the three-argument constructor sets
 * Id, Name and the flag.
 */
using IxbeDor.Insight.Common;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "TooltipFormat")]
    [DataContract]
    public class TooltipFormat:InsightObject
    {
        private bool _isLabelFormat;

        /// <summary>
        /// Starts empty so a new instance has no entries rather than null; the setter can still
        /// replace it.
        /// </summary>
        private SerializableDictionary<EComponentType, string> _formatItems=new SerializableDictionary<EComponentType, string>();

        public TooltipFormat() { }

        public TooltipFormat(Guid id,string name, bool isLabelFormat)
        {
            Id = id;
            Name = name;
            _isLabelFormat = isLabelFormat;
        }

        [DataMember]
        public bool IsLabelFormat { get { return _isLabelFormat; } set { _isLabelFormat = value; } }

        [DataMember]
        public SerializableDictionary<EComponentType, string> FormatItems { get { return _formatItems; } set { _formatItems = value; } }

    }
}
