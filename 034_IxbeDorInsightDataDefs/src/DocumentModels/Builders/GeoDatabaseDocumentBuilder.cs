/*
 * Before a geodatabase document is saved, writes its pending uploaded geo data definitions and
 * layer data changes to the solution's document data source inside a retried transaction. After
 * the commit it clears the pending markers on the document. InternalBeforeSave skips all database
 * work when nothing is pending. The document reports no references, and its attributes gain one
 * "TableName" entry per regular or special layer that names a table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.FileStorage;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class GeoDatabaseDocumentBuilder : DocumentBuilderBase<GeoDatabaseDocument>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(GeoDatabaseDocument document, IDocumentStorage storage, StorageContext context)
        {
            return new DocumentReferenceInfo[]{};
        }
        protected override void InternalBeforeSave(GeoDatabaseDocument document, IDocumentStorage storage, User user, StorageContext context)
        {
            base.InternalBeforeSave(document, storage, user, context);

            // Returns early when no layer data is pending and no uploaded definition is flagged.
            // Example: LayerDataToUpdate empty and two definitions, both with NeedDelete and
            // NeedUpdate false, means no connection is opened.
            if ((document.LayerDataToUpdate == null || document.LayerDataToUpdate.Count == 0))
            {
                if (document.UploadedGeoDataDefinitions == null || 
                    !(document.UploadedGeoDataDefinitions.Count > 0 && 
                        document.UploadedGeoDataDefinitions.Any(d=>d.NeedDelete || d.NeedUpdate)))
                        return;
            }

            SolutionConfiguration configuration = context.GetConfiguration();
            // The geo data is written to the configured document data source; a missing source or
            // connection throws before any connection is opened.
            DataSource publishDataSource = configuration.DataSource.Document;
            if (publishDataSource == null || publishDataSource.Connection == null)
                throw new ApplicationException("Publish datasource not found");

            var dataConnectionInfo = publishDataSource.Connection;
            using (IDbConnection dbConnection = ConnectionManager.GetDBConnection(dataConnectionInfo))
            { 
                (dataConnectionInfo).Retry((transaction) =>
                {
                    // The provider is built inside the callback, so it uses the transaction that
                    // Retry passes in.
                    GeoDataProvider gDataProvider = new GeoDataProvider(document, dataConnectionInfo, transaction);
                    IShapefileHelper _shapefileHelper = GlobalServiceProvider.GetService<IShapefileHelper>();
                    ITenantFolderProvider folderProvider = GlobalServiceProvider.GetService<ITenantFolderProvider>();

                    FilePathSettings viewSettings = FilePathSettings.Create(storage.Project, folderProvider.GetFolderForTenant(user.TenantId));
                    // Uploaded definitions are processed first (shapefile helper plus the tenant
                    // folder paths), then layer data, and both are committed together.
                    gDataProvider.UploadedGeoDataDefinitions(_shapefileHelper, viewSettings);
                    gDataProvider.LayerDataToUpdate();
                    transaction.Commit();


                    // The document's flags are reset only after Commit; an exception before it
                    // leaves them set, so a later attempt still sees the pending work.
                    if(document.UploadedGeoDataDefinitions != null)
                    {
                        foreach (var item in document.UploadedGeoDataDefinitions)
                        {
                            item.NeedUpdate = false;
                        }
                    }

                    if (document.UploadedGeoDataDefinitions != null)
                    {
                        // Definitions flagged for deletion have now been handled and are dropped
                        // from the list, so the saved document no longer carries them.
                        document.UploadedGeoDataDefinitions = document.UploadedGeoDataDefinitions.Where(doc => !doc.NeedDelete).ToList();
                    }

                    // Clearing this makes the next save's early check depend only on the remaining
                    // definition flags.
                    document.LayerDataToUpdate = null;
                }, dbConnection);
            }
        }

        protected override List<DocumentAttribute> InternalGetAttributes(GeoDatabaseDocument typedDocument)
        {
            var attributes = base.InternalGetAttributes(typedDocument);
            // Example: layers with tables "roads" and "" plus a special layer "zones" add
            // "TableName" attributes for "roads" and "zones" only.
            var temp = typedDocument.GeoLayers
                .Concat(typedDocument.SpecialLayers)
                .Where(layer => !string.IsNullOrEmpty(layer.Table))
                .Select(geoLayer => new DocumentAttribute("TableName", geoLayer.Table));
            attributes.AddRange(temp);

            return attributes;
        }
    }
}
