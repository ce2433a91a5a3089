using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// Represents an import type.
    /// </summary>
    [DataContract]
    public enum EImportType
    {
        /// <summary>
        /// Shows that an operation is Append.
        /// </summary>
        [EnumMember]
        Append,
        /// <summary>
        /// Shows that an operation is Replace.
        /// </summary>
        [EnumMember]
        Replace
    }
}
