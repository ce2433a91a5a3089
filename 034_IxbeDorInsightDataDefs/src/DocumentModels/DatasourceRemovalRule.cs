/*
 * Decides whether a data source may be removed. If any documents use it, removal is allowed only
 * when every user is a data source table or a data source, and all users are returned. With no
 * users, it still blocks removal when the solution configuration's data source is this document.
 * In that case it returns one reference for the configuration, marked CanDelete false. Otherwise
 * references is null and removal is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    internal class DatasourceRemovalRule : IDocumentRemovalRule
    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages, IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            if (documentUsages == null)
            {
                throw new ArgumentNullException(nameof(documentUsages));
            }

            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            if (documentUsages.References.Count > 0)
            {
                references = documentUsages.References;
                // The full list is returned even when removal is allowed. For example, one
                // DataSourceTable user plus one View user returns both and blocks removal.
                return documentUsages.References.All(reference =>
                    reference.UsedInDocumentCategory == "DataSourceTable" ||
                    reference.UsedInDocumentCategory == "DataSource");
            }

            // This check is reached only when nothing references the document directly. Note that
            // LoadOrCreateDocument may create the configuration document.
            var configuration = storage.LoadOrCreateDocument<SolutionConfiguration>();
            if (configuration != null && configuration.DataSource.Id == documentId)
            {
                var configurationReference = new DocumentReferenceItem(configuration.Id, "DataSource", default(EPartType), string.Empty)
                {
                    UsedInDocumentCategory = "SolutionConfigDocument",
                    CanDelete = false
                };

                references = new List<DocumentReferenceItem> { configurationReference };
                return false;
            }

            references = null;
            return true;
        }
    }
}
