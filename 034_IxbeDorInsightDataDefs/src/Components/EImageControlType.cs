using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Image types for image control
    /// </summary>
    [DataContract]
    public enum EImageControlType
    {
        /// <summary>
        /// Simple image
        /// </summary>
        [EnumMember]
        [Description("Image")]
        Image,

        /// <summary>
        /// Url image 
        /// </summary>
        [EnumMember]
        [Description("Url")]
        Url,

        /// <summary>
        /// From database image
        /// </summary>
        [Description("Record field")]
        [EnumMember]
        RecordField,

        // Names the service (012/035) reads
        [EnumMember]
        Binary,
        [EnumMember]
        BinaryData,
        [EnumMember]
        Record,
        [EnumMember]
        RecordImage,
        [EnumMember]
        WebUrl
    }
}
