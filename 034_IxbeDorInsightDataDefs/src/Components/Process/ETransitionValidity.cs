/*
 * Grades a transition as correct, partial or wrong, from 0 to 2.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
    [DataContract]
    public enum ETransitionValidity
    {
        [EnumMember]
        Correct,
        [EnumMember]
        Partial,
        [EnumMember]
        Wrong
    }
}
