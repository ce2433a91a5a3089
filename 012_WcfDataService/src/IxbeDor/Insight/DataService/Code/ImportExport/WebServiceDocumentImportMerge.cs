/*
 * Merge strategy for web service documents: flagged PreserveOnImport documents are merged, keeping
 * the stored encrypted password and settings, and others overwrite.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    internal class WebServiceDocumentImportMerge:IImportMerge
    {

        public EImportMergeType GetMergeType(IxbeDor.Insight.Common.IIdentifiable importedDoc)
        {
            return ((IPreserveOnImport)importedDoc).PreserveOnImport ? EImportMergeType.Merge : EImportMergeType.Override;
        }

        public IIdentifiable Merge(IIdentifiable importedDoc, IIdentifiable originalDoc)
        {
            var originalRestDoc = (DataDefs.DocumentModels.WebServiceDocument)originalDoc;
            var importedRestDoc = (DataDefs.DocumentModels.WebServiceDocument)importedDoc;
            // Without an original the imported document is used whole; otherwise the clone keeps
            // every original field except DataType and RequestType.
            if (originalRestDoc != null)
            {
                var merge = originalRestDoc.DeepClone();
                merge.CryptedPassword = originalRestDoc.CryptedPassword;
                merge.DataType = importedRestDoc.DataType;
                merge.RequestType = importedRestDoc.RequestType;

                return merge;
            }
            return importedRestDoc;

        }
    }
}
