using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    [DataContract]
    [Serializable]
    public class EmptyDocumentBuilder : DocumentBuilderBase<IIdentifiable>
    {
        /// <summary>
        /// A document without a builder refers to nothing (the base's two InternalGetReference
        /// overloads call each other, so every builder overrides one).
        /// </summary>
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(IIdentifiable document, IDocumentStorage storage)
        {
            return new DocumentReferenceInfo[0];
        }
    }
}
