/*
 * Defines a test document that references one data source, either a metric or another test
 * document, and a builder that reports that reference. The DocumentSerialization attribute ties
 * the document to TestDocumentBuilder, whose reference list is empty when no data source is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DAL.DocumentSerialization(DAL.DocumentSerializationEngine.Xml, Category = "TestDocument", TypeForSerialization = typeof(TestDocument), DocumentBuilder = typeof(TestDocumentBuilder))]
    [DataContract]
    [DisplayName("TestDocument")]
    public class TestDocument : DocumentBase
    {
        private DocumentReferenceBase _datasource;

        public TestDocument()
        {
        }

        /// <summary>
        /// Generates a fresh Guid, so each call creates a new document identity.
        /// </summary>
        public TestDocument(string name) : base(Guid.NewGuid(), name)
        {
        }

        public TestDocument(Guid id, string name) : base(id, name)
        {
        }

        /// <summary>
        /// The XML element name follows the runtime type: "metric" for a Metric reference and
        /// "dataSource" for a TestDocument reference.
        /// </summary>
        [XmlElement("metric", typeof (DocumentReference<Metric>))]
        [XmlElement("dataSource", typeof (DocumentReference<TestDocument>))]
        [DataMember]
        public DocumentReferenceBase DataSource
        {
            get { return _datasource; }
            set { _datasource = value; }
        }
    }

    public class TestDocumentBuilder : DocumentBuilderBase<TestDocument>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(TestDocument document, IDocumentStorage storage)
        {
            // A null DataSource means no dependency, so an empty sequence is returned rather than
            // null.
            if(document.DataSource != null)
            {
                return new[] { new DocumentReferenceInfo(document.DataSource) };
            }
            else
            {
                return Enumerable.Empty<DocumentReferenceInfo>();
            }
        }
    }
}
