/*
 * Identity members of a document: Guid Id and ParentId, which as value types can never be null,
 * string Name and OwnerId, and a DocumentDescription string.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
    public interface IIdentifiable : IDocumentMarker
    {
        [DataMember]
        Guid Id { get; set; }

        [DataMember]
        string Name { get; set; }

        [DataMember]
        Guid ParentId { get; set; }

        [DataMember]
        string OwnerId { get; set; }

        [DataMember, XmlIgnore, Browsable(false)]
        string DocumentDescription { get; set; }
    }
}
