/*
 * Kinds of definition, serialized by data contract, each with a Description attribute that holds
 * its display label.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    ///Metric type
    /// </summary>
    [DataContract]
    public enum DefinitionType
    {
        ///<summary>
        ///Metric
        ///</summary>
        [EnumMember]
        [Description("Metric")]
        Metric,


        ///<summary>
        ///Record
        ///</summary>
        [EnumMember]
        [Description("Record")]
        Record,

        /// <summary>
        /// Displays as "Translation Table" through its Description, while the serialized name stays
        /// TranslationTable.
        /// </summary>
        [EnumMember]
        [Description("Translation Table")]
        TranslationTable
    }
}
