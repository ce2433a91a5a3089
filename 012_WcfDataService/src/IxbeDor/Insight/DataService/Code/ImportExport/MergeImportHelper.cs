/*
 * Decides, per document category, whether an imported document overwrites the existing one, is
 * dropped so the existing one stays, or is combined with it. A registry maps category names to
 * IImportMerge strategies, and any unregistered category falls back to a shared Override strategy
 * that leaves the document to be imported unchanged. The two PreserveDocuments overloads walk a
 * list of documents to import, one in serialized export form and one as live objects, ask the
 * strategy for a merge type, and drop preserved or failed documents or replace merged ones in the
 * list they were given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.ImportExport;
using log4net;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    internal class MergeImportHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MergeImportHelper));

        private Dictionary<string, IImportMerge> _mergeImport = new Dictionary<string, IImportMerge>();

        /// <summary>
        /// currentUser and isMultiTenantMode reach only the e-mail notification settings and
        /// external program strategies.
        /// </summary>
        public MergeImportHelper(User currentUser = null, bool isMultiTenantMode = false)
        {
            RegisterAll(currentUser,isMultiTenantMode);
        }

        /// <summary>
        /// A later registration for the same category replaces the earlier one.
        /// </summary>
        private void Register(string category, IImportMerge mergeImport)
        {
            _mergeImport[category] = mergeImport;
        }

        private void RegisterAll(User currentUser,bool isMultiTenantMode)
        {
            Register("Constant", new PreserveMergeImport());
            Register("Parameter", new PreserveMergeImport());
            Register("ExecutionPlan", new ExecutionPlanImportMerge());
            Register("WebService", new WebServiceDocumentImportMerge());
            Register(nameof(DashboardTheme), new DashboardThemeImportMerge());
            Register("EMailNotificationsSettings", new EMailNotificationsSettingsImportMerge(currentUser));
            Register("ExternalProgram", new ExternalProgramImportMerge(currentUser, isMultiTenantMode));
            Register(nameof(UserMappingsObject), new UserMappingsObjectImportMerge());
        }

        /// <summary>
        /// Lookup is exact and case-sensitive; unknown categories get the OverrideMergeImport
        /// singleton, which callers detect by reference.
        /// </summary>
        public IImportMerge GetMergeImportByDocumentCategory(string category)
        {
            IImportMerge mergeImport;
            if (_mergeImport.TryGetValue(category, out mergeImport))
            {
                return mergeImport;
            }
            return OverrideMergeImport.Override;
        }


        /// <summary>
        /// Only non-Override categories whose original loads from project by id, name and category
        /// are deserialized. A deserialization or re-serialization failure drops that document from
        /// the import instead of aborting it. The helper is built without a user, so user-dependent
        /// strategies get null and multi-tenant mode off.
        /// </summary>
        public static List<ExportDocument> PreserveDocuments(IDocumentStorage project, List<ExportDocument> documentsToSave)
        {
            var removeDocs = new HashSet<Guid>();
            var helper = new MergeImportHelper();
            foreach (var exportDocument in documentsToSave)
            {
                var mergeImport = helper.GetMergeImportByDocumentCategory(exportDocument.Descriptor.Category);
                IIdentifiable originalDoc;
                // Comparing against the singleton skips both the load and deserialization for
                // categories without a strategy.
                if (mergeImport != OverrideMergeImport.Override &&
                    project.TryLoadDocument(exportDocument.Descriptor.Id, exportDocument.Descriptor.Name, out originalDoc,
                        exportDocument.Descriptor.Category))
                {
                    DocumentBase importedDoc = null;
                    var serializer = new DocumentHandler();
                    try
                    {
                        importedDoc = (DocumentBase) serializer.DeserializeDocument(new DocumentContainer(exportDocument.Descriptor, exportDocument.Data));
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Deserilize error", e);
                        removeDocs.Add(exportDocument.Descriptor.Id);
                       
                    }

                    if (importedDoc != null)
                    {
                        var mergeAction = mergeImport.GetMergeType(importedDoc);
                        if (mergeAction == EImportMergeType.Preserve)
                        {
                            // The export copy is dropped and the stored document stays untouched.
                            removeDocs.Add(exportDocument.Descriptor.Id);
                        }

                        if (mergeAction == EImportMergeType.Merge && importedDoc != null)
                        {
                           var res= mergeImport.Merge(importedDoc, originalDoc);
                            try
                            {
                                DocumentContainer container = new DocumentContainer(exportDocument.Descriptor);
                                // The merged object is saved through the serializer for its
                                // runtime type under the original descriptor, so the entry keeps
                                // its id, name and category but carries merged data.
                                serializer.GetSerializer(res.GetType()).Save(container, res);
                                exportDocument.Data = container.Data;
                            }
                            catch (Exception e)
                            {
                                Logger.Error("Serilize error", e);
                                removeDocs.Add(exportDocument.Descriptor.Id);
                            }
                        }

                    }
                }
            }
            // Removal is by Id, so every entry sharing a removed Id goes; the caller's list is
            // changed in place and returned.
            documentsToSave.RemoveAll(d => removeDocs.Contains(d.Descriptor.Id));
            return documentsToSave;
        }

        /// <summary>
        /// The category is the runtime type name, so a UserMappingsObject uses the strategy
        /// registered under nameof(UserMappingsObject).
        /// </summary>
        public static List<InsightObject> PreserveDocuments(IDocumentStorage repository, List<InsightObject> documentsToSave, User currentUser, bool isMultiTenantMode)
        {
            var removeDocs = new HashSet<Guid>();
            var helper = new MergeImportHelper(currentUser, isMultiTenantMode);
            for (var i = 0; i < documentsToSave.Count; i++)
            {
                var importedDoc = documentsToSave[i];
                var mergeImport = helper.GetMergeImportByDocumentCategory(importedDoc.GetType().Name);
                if (mergeImport != OverrideMergeImport.Override)
                {
                    IIdentifiable originalDoc;
                    var originalExists = repository.TryLoadDocument(importedDoc.Id, out originalDoc);

                    // Unlike the serialized overload, the merge type is asked even if no original
                    // exists: Preserve then keeps the imported document, and Merge is called with
                    // whatever TryLoadDocument returned.
                    var mergeAction = mergeImport.GetMergeType(importedDoc);
                    if (mergeAction == EImportMergeType.Preserve && originalExists)
                    {
                        removeDocs.Add(importedDoc.Id);
                    }

                    if (mergeAction == EImportMergeType.Merge)
                    {
                        // The merged result replaces the element at the same index, so it must be
                        // an InsightObject.
                        documentsToSave[i] = (InsightObject)mergeImport.Merge(importedDoc, originalDoc);
                    }
                }
            }
            documentsToSave.RemoveAll(d => removeDocs.Contains(d.Id));
            return documentsToSave;
        }

        /// <summary>
        /// Singleton with a private constructor so identity checks against Override work; Merge is
        /// never reached because GetMergeType never returns Merge.
        /// </summary>
        private class OverrideMergeImport : IImportMerge
        {
            private OverrideMergeImport()
            {
            }

            EImportMergeType IImportMerge.GetMergeType(IIdentifiable importedDoc)
            {
                return EImportMergeType.Override;
            }

            IIdentifiable IImportMerge.Merge(IIdentifiable importedDoc, IIdentifiable originalDoc)
            {
                throw new NotSupportedException("Override only");
            }

            public static readonly OverrideMergeImport Override = new OverrideMergeImport();
        }


        /// <summary>
        /// Used for Constant and Parameter; the document must implement IPreserveOnImport or the
        /// cast throws. Example: an imported Constant with PreserveOnImport true and a stored copy
        /// is dropped, keeping the stored value, while an unflagged one overwrites it.
        /// </summary>
        private class PreserveMergeImport : IImportMerge
        {
            EImportMergeType IImportMerge.GetMergeType(IIdentifiable importedDoc)
            {
                if (((IPreserveOnImport)importedDoc).PreserveOnImport)
                {
                    return EImportMergeType.Preserve;

                }
                return EImportMergeType.Override;
            }

            IIdentifiable IImportMerge.Merge(IIdentifiable importedDoc, IIdentifiable originalDoc)
            {
                throw new NotSupportedException("Preserve only");
            }
        }
    }
}
