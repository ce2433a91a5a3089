using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ArchetypeDataHandlers
{
    /// <summary>
    /// Check status
    /// </summary>
    [DataContract]
    public enum ECheckStatus
    {
        /// <summary>
        /// All metadata is correct
        /// </summary>
        [EnumMember] Success,

        /// <summary>
        /// There are errors in the archetype data
        /// </summary>
        [EnumMember] Error,
        
        /// <summary>
        /// Metadata are correct, but need to save changes to the database.
        /// </summary>
        [EnumMember] ModifyDatabase
    }
}
