/*
 * Base reference type for documents used by execution steps. KnownType and XmlInclude register the
 * connection subclass, so DataContract and XML serialization can both read and write it through
 * this base type.
 */
using System;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(ExecutionStepConnectionDocumentReference))]
    [XmlInclude(typeof(ExecutionStepConnectionDocumentReference))]
    public class ExecutionStepDocumentReference : DocumentReferenceBase
    {
        /// <summary>
        /// The runtime type of the referenced document, or null when Document is null.
        /// </summary>
        public override Type DocumentType => Document?.GetType();

        protected override DocumentReferenceBase InternalClone()
        {
            throw new NotImplementedException();
        }
    }
}
