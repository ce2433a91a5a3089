/*
 * Abstract data-contract base for events; KnownType lets the serializer accept an Event wherever
 * IEvent is declared.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Process.Interfaces
{
    [DataContract]
    [KnownType(typeof(Event))]
    public abstract class IEvent
    {
        [DataMember]
        public abstract Guid Type { get; set; }
        [DataMember]
        public abstract Object[] Data { get; set; }
    }
}
