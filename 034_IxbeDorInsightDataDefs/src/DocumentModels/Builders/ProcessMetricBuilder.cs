/*
 * Handles process metric documents: marking them virtual when not stored, listing their
 * references, building their database mapping and creating their table update. InternalBeforeSave
 * replaces the mapping with a single root source that points at the metric's process and links
 * each dimension id to itself. InternalInsertOuterDocument later completes that root source,
 * filling in its document and, where supported, the deploy source from the solution configuration.
 * CreateUpdates passes the metric and its old version to one table updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class ProcessMetricBuilder : DocumentBuilderBase<ProcessMetric>
    {
        protected override List<DocumentAttribute> InternalGetAttributes(ProcessMetric typedDocument)
        {
            List<DocumentAttribute> att = new List<DocumentAttribute>();
            // A metric that does not store data to the database is flagged virtual; the value is
            // written with bool.ToString, so "True" or "False".
            bool virtualRecord = !typedDocument.StoreDataToDatabase;
            att.Add(new DocumentAttribute("RecordVirtual", virtualRecord.ToString(), null));
            return att;
        }

        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(ProcessMetric document, IDocumentStorage storage)
        {
            // The references are produced lazily. The process reference always comes first, then
            // for each dimension its filter before its translation table, with missing ones
            // skipped.
            yield return new DocumentReferenceInfo(document.Process){DocumentPart = "Based on document"};

            foreach (var dimension in document.Dimensions)
            {
                if (dimension.Filter != null)
                {
                    yield return new DimensionFilterReferenceInfo(dimension.Filter, dimension);
                }

                if (dimension.TranslationTable != null)
                {
                    yield return new DimensionTTReferenceInfo(dimension.TranslationTable, dimension);
                }
            }
        }

        protected override void InternalBeforeSave(ProcessMetric document, IDocumentStorage storage, User user)
        {
            base.InternalBeforeSave(document, storage, user);

            // Any earlier mapping is discarded, so the mapping always mirrors the current
            // dimensions: each dimension id maps to the same id in the process source.
            document.DBMapping = new DBMapping();
            DBMappingSource<Process.Process> source = new DBMappingSource<Process.Process> { SourceDocument = document.Process};
            foreach (DimensionItem d in document.Dimensions)
            {
                source.Links.Add(new MappingSourceLink(d.Id, d.Id));
                
            }

            document.DBMapping.RootSources.Add(source);
        }

        protected override void InternalInsertOuterDocument(List<IIdentifiable> documents, ProcessMetric currentDocument, IDocumentStorage storage)
        {
            base.InternalInsertOuterDocument(documents, currentDocument, storage);
            //in some cases Process is not in document collection, but is called directly from document data base.
            //even if there is nothing to be replaced (there is no ID) we still need the document for our further work.
            if (currentDocument.DBMapping.RootSources.Count > 0 &&
                currentDocument.DBMapping.RootSources[0].SourceDocument.Document == null)
            {
                // Only the first root source is checked, which is the one InternalBeforeSave adds.
                currentDocument.DBMapping.RootSources[0].SourceDocument.Document = currentDocument.Process.Document;
            }

            // Lazy, so the solution configuration is loaded or created only when a deploy source
            // holder is found.
            Lazy<DataSource> dataSourceLazy = new Lazy<DataSource>(() => storage.LoadOrCreateDocument<SolutionConfiguration>().DataSource.Document);

            // SingleOrDefault throws if more than one root source implements the holder interface;
            // with none, nothing is assigned.
            IDeploySourceHolder holder = currentDocument.DBMapping.RootSources.OfType<IDeploySourceHolder>().SingleOrDefault();
            if (holder != null)
            {
                holder.DeploySource = dataSourceLazy.Value;
            }
        }

        public override CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, LocaleCollection supportedLocales, IDocumentStorage collection, CheckDocumentAdditionParameters cdap)
        {
            ProcessMetric currentDocument = newDocument as ProcessMetric;
            ProcessMetric oldMetric = oldDocument as ProcessMetric;

            if (currentDocument == null)
            {
                throw new ArgumentException("NewDocument must be a MetricPool type");
            }

            ProcessMetricTableUpdater updater = new ProcessMetricTableUpdater();

            IDataAccessService dataAccessService = GlobalServiceProvider.GetService<IDataAccessService>();
            // As in the process builder, the caller's index collection is used if present,
            // otherwise the connection's index names.
            updater.CreateUpdater(currentDocument, oldMetric, dataAccessService, connection, cdap.IndexCollection ?? ConnectionManager.GetAllIndexName(connection), cdap);

            return new CheckResponse(updater);
        }

        protected override void InternalChangeCopy(ProcessMetric document, IDocumentStorage storage, User user)
        {
            base.InternalChangeCopy(document, storage, user);

            //Update names of the attributes to be unique
            var generator = new DBNameGenerator(storage);
            // Only the metric's own table name is regenerated from its document name.
            string processDBName = generator.GetUniqueDBName(document.Name, EDBNameScopeType.TableName);
            document.DBName = processDBName;
        }
    }
}
