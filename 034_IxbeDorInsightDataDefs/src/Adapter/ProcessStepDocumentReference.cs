/*
 * Document reference from a process step, with an obsolete Simulate flag written as an XML
 * attribute.
 */
using System;

using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [Serializable]
    public class ProcessStepDocumentReference : ExecutionStepDocumentReference
    {
        [XmlAttribute]
        [Obsolete]
        public bool Simulate
        {
            get;
            set;
        }
    }
}
