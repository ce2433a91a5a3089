/*
 * Tells what a relation holds: the first event, the last one, multiple events, or None at value 3.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.EventMapper
{
    [DataContract]
    [Serializable]
    public enum ERelationContentType
    {
        [EnumMember]
        First,
        [EnumMember]
        Last,
        [EnumMember]
        MultipleEvents,
        [EnumMember]
        None
    }
}
