/*
 * Adds the Guid of a data source connection to an execution step document reference. The Guid is
 * written as an XML attribute and a data member, and it is edited in a property grid through a
 * combo box listing data source Guids.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [Serializable]
    [DataContract]
    public class ExecutionStepConnectionDocumentReference : ExecutionStepDocumentReference
    {
        [XmlAttribute]
        [DataMember]
        [DisplayName("Data Source")]
        [CustomEditor(IxbeDor.Insight.Common.EPropertyGridEditorType.Combo, IxbeDor.Insight.Common.EPropertyGridItemType.DataSourcesGuid)]
        [Common.Attributes.AllowNull]
        public Guid ConnectionId { get; set; }
    }
}
