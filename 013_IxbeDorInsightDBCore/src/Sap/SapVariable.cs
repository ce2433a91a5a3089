/*
 * Describes an SAP variable: where it lives (catalog, cube, dimension, hierarchy), how it is
 * shown, its kind, selection and entry modes, and an optional default value. Every stored member
 * is a data-contract member, and the scalar ones are also XML attributes.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DBCore.Sap
{
    /// <summary>
    ///     Содержит описание переменной SAP.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SapVariable
    {
        [DataMember]
        [XmlAttribute]
        public Guid Id { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Catalog { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Cube { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Name { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Caption { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Description { get; set; }

        [DataMember]
        [XmlAttribute]
        public ESapVariableType VariableType { get; set; }

        [DataMember]
        [XmlAttribute]
        public ESapVariableSelectionType SelectionType { get; set; }

        [DataMember]
        [XmlAttribute]
        public ESapVariableEntryType EntryType { get; set; }
        
        [DataMember]
        [XmlAttribute]
        public ushort Length { get; set; }
        
        [DataMember]
        [XmlAttribute]
        public string Dimension { get; set; }
        
        [DataMember]
        [XmlAttribute]
        public string Hierarchy { get; set; }

        /// <summary>
        /// Unlike the other members this has no XmlAttribute, because an object value can't be an
        /// attribute, so XmlSerializer writes it as a child element instead.
        /// </summary>
        [DataMember]
        public SapObjectId DefaultValue { get; set; }

        /// <summary>
        /// Every entry type except Optional counts as mandatory. This member has no DataMember and
        /// no setter, so it is computed on each read and is not serialized.
        /// </summary>
        public bool IsMandatory => EntryType != ESapVariableEntryType.Optional;
    }
}
