/*
 * Connects DataCacheAccelerator to document storage. The accelerator's references are its used-in
 * events, and inserting outer documents rebuilds its derived cache layout from storage.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.QueryOptimizers;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    class DataCacheAcceleratorBuilder : DocumentBuilderBase<DataCacheAccelerator>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(DataCacheAccelerator document, IDocumentStorage storage)
        {

            // One reference per used-in event entry, in list order.
            return document.UsedInEvents.Select(info => new DocumentReferenceInfo(info));
        }

        protected override void InternalInsertOuterDocument(List<IIdentifiable> documents, DataCacheAccelerator currentDocument, IDocumentStorage storage)
        {
            currentDocument.SetUsedInEvents(storage);
        }
    }
}
