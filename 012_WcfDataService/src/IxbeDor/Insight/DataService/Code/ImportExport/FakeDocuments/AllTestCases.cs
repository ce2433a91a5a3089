/*
 * Supplies a pseudo document that stands for all test cases in a project, and the provider that
 * turns it into real test case data during export and import. AllTestCases only carries a fixed
 * category and id. AllTestCasesDocumentProvider.Register picks either this provider or an
 * EmptyFakeDocumentProvider that strips "TestCase" entries, depending on the user's right and
 * whether the InsightTestCases table exists. On export the pseudo descriptor is swapped for the
 * project's real TestCase descriptors, and on import the TestCase entries are collapsed back into
 * the one pseudo descriptor. AfterImport refreshes test cases only when the table was found.
 */
using System;
using System.Linq;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.Common.Repository;
using log4net;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.ImportExport;
using WcfDataService.Code;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataService.Code.ImportExport.FakeDocuments
{
    public class AllTestCases : IFakeDocumentBase
    {
        public static readonly String DocumentCategory = "AllTestCases";
        /// <summary>
        /// Fixed id that the pseudo descriptor, the import entry and test session references all
        /// use to point at the whole set of test cases.
        /// </summary>
        public static readonly Guid DocumentId = new Guid("{FA3B9EB4-ADD0-43DB-B89B-C4BDB3B2DD0D}");
        public String Category
        {
            get
            {
                return DocumentCategory;
            }
        }

        public Guid Id
        {
            get
            {
                return DocumentId;
            }
        }
    }

    class AllTestCasesDocumentProvider : IFakeDocumentProvider
    {
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(AllTestCasesDocumentProvider));

        public String DocumentCategory
        {
            get
            {
                return AllTestCases.DocumentCategory;
            }
        }

        /// <summary>
        /// Set only through Register, where it is true whenever this provider is chosen;
        /// AfterImport checks it before updating test cases.
        /// </summary>
        bool _checkDbStructure;

        AllTestCasesDocumentProvider(bool checkDbStructure)
        {
            _checkDbStructure = checkDbStructure;

        }

        /// <summary>
        /// Declares no references of its own; TestSessionDocumentsProvider lists this document's id
        /// among each session's references instead.
        /// </summary>
        public Dictionary<Guid, List<Guid>> GetRefrences(IDocumentStorage project)
        {
            return new Dictionary<Guid, List<Guid>>();
        }

        public DocumentContainer[] LoadContainers(IDocumentStorage project, DocumentDescriptor[] descriptors, DocumentDescriptor[] allDescriptors, HashSet<Guid> additionDocumentIds)
        {
            // When the pseudo document itself was requested, every stored "TestCase" container is
            // returned and the group lookup below is skipped.
            if (descriptors.Any(d => d.Id == AllTestCases.DocumentId))
                return project.GetContainers("TestCase").ToArray();

            // Otherwise no containers are produced here. The ids of test cases in the selected
            // TestGroup descriptors go into the shared additionDocumentIds set, so the caller can
            // load those test cases as ordinary documents. Example: selected groups holding cases
            // {a,b} and {b,c} add {a,b,c}.
            var groups = allDescriptors.Where(d => d.Category == "TestGroup").Select(d => d.Id).ToHashSet();
            var documents = project.GetAllDocuments<TestGroup>()
                 .Where(tg => groups.Contains(tg.Id))
                 .SelectMany(tg => tg.TestCases)
                 .Select(tc => tc.Id)
                 .ToHashSet();
            additionDocumentIds.AddRange(documents);
            return new DocumentContainer[0];
        }

        internal static void Register(IDocumentStorage project, User user, Dictionary<String, IFakeDocumentProvider> registerProviders)
        {
            // The table check runs before the right check, so it queries the database even when
            // the user is null.
            var hasTestCaseTable = CheckDbStructure(project);
            IFakeDocumentProvider provider;
            // Both a granted "TestCase" right and an existing table are needed. Otherwise the
            // empty provider, given "TestCase" as its exclude category, removes all test case
            // entries from export and import lists.
            if (user != null && user.GetRight("TestCase").CheckRight() && hasTestCaseTable)
                provider = new AllTestCasesDocumentProvider(hasTestCaseTable);
            else
                provider = new EmptyFakeDocumentProvider(AllTestCases.DocumentCategory, "TestCase");

            // Dictionary.Add throws if a provider for the same category is already registered.
            registerProviders.Add(provider.DocumentCategory, provider);
        }

        /// <summary>
        /// Any failure while getting the connection or probing the table is logged as a warning and
        /// treated as a missing table.
        /// </summary>
        static Boolean CheckDbStructure(IDocumentStorage project)
        {
            try
            {
                var connection = RepositoryDocumentHelper.GetDataConnection(project, null);
                return ConnectionManager.IsTableExist(connection, "InsightTestCases");
            }
            catch (Exception ex)
            {
                _logger.Warn(ex);
            }
            return false;
        }

        public DocumentDescriptor[] LoadDescriptors(IDocumentStorage project)
        {
            // Always a single descriptor, so an export list shows one entry for all test cases.
            return new[] { new DocumentDescriptor(AllTestCases.DocumentId, AllTestCases.DocumentCategory, AllTestCases.DocumentCategory, false) };
        }

        public void SaveContainers(IDocumentStorage project, DocumentContainer[] documentContainers)
        {
            // Always throws NotSupportedException; FakeDocumentsProvider.SaveContainers forwards
            // any containers of this category here.
            throw new NotSupportedException();
        }

        public void ReplaceExportDescritors(IDocumentStorage project, List<DocumentDescriptor> documents)
        {
            // Expands the pseudo descriptor. When it is in the export list, it is removed and
            // replaced by every TestCase descriptor in the project; lists without it are left
            // unchanged.
            if (documents.Any(d => d.Category == DocumentCategory))
            {
                documents.RemoveAll(d => d.Category == DocumentCategory);
                documents.AddRange(project.LoadDescriptors("TestCase"));
            }
        }

        public void ReplaceImportDescritors(IDocumentStorage project, List<ExportDocument> documents)
        {
            // Reverse of the export step: any number of TestCase entries in an import list are
            // replaced by one AllTestCases entry whose second argument is null, so 40 TestCase
            // entries become 1.
            if (documents.Any(d => d.Descriptor.Category == "TestCase"))
            {
                documents.RemoveAll(d => d.Descriptor.Category == "TestCase");
                documents.Add(new ExportDocument(new DocumentDescriptor(AllTestCases.DocumentId, AllTestCases.DocumentCategory, AllTestCases.DocumentCategory, false), null));
            }
        }

        public void ReplaceDescritors(List<DocumentDescriptor> documents, List<ExportDocument> allDocuments)
        {
            // A null documents list leaves everything unchanged. Otherwise the pseudo descriptor
            // is replaced by the descriptors of all TestCase entries found in allDocuments.
            if (documents != null && documents.Any(d => d.Category == DocumentCategory))
            {
                documents.RemoveAll(d => d.Category == DocumentCategory);
                documents.AddRange(allDocuments.Where(d => d.Descriptor.Category == "TestCase").Select(d => d.Descriptor));
            }
        }

        public void AfterImport(WebServiceProvider serviceProvider, ComponentToken token)
        {
            // Only the real provider carries the flag, so test cases are updated after import only
            // when the table existed at registration.
            if (_checkDbStructure)
                serviceProvider.UpdateTestProjectCases(token);
        }
    }
}
