/*
 * A plain holder that pairs the Guid of the document a reference comes from with that
 * DocumentReferenceInfo.
 */
using System;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.Storage.Repository
{
    class CacheReferenceInfo
    {
        private Guid _fromDocument;
        private DocumentReferenceInfo _reference;

        public Guid FromDocument
        {
            get { return _fromDocument; }
            set { _fromDocument = value; }
        }

        public DocumentReferenceInfo Reference
        {
            get { return _reference; }
            set { _reference = value; }
        }
    }
}
