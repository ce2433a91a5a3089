/*
 * Measures a process queue by its length or by its age; Length is 0.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
    public enum ProcessQueueMeasure
    {
        [EnumMember]
        Length,
        [EnumMember]
        Age
    }
}
