/*
 * Keeps test cases, the test groups that list them, and two database tables consistent. Saving
 * records a reference to the test case's view and stores its descriptive fields as attributes,
 * including the comment. Reading back restores the comment from those attributes. Deletion works
 * in two phases. BeforeDelete queues the id and loads the test groups. AfterDelete strips the
 * queued ids from every group, saves the groups that changed, and deletes matching rows from the
 * test case and test run tables. The queue, the set of finished ids and the per-storage contexts
 * live on the builder instance, so they carry over between calls on the same builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public sealed class TestCaseBuilder : DocumentBuilderBase<TestCase>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(TestCase document, IDocumentStorage storage, StorageContext context)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // A test case depends on at most one document, its view. Without a ViewId it reports
            // no references.
            if (document.ViewId.HasValue)
            {
                var viewReference = new DocumentReference<ViewComponent>(document.ViewId.Value);
                return new[] { new DocumentReferenceInfo(viewReference) };
            }

            return Array.Empty<DocumentReferenceInfo>();
        }

        protected override List<DocumentAttribute> InternalGetAttributes(TestCase typedDocument)
        {
            if (typedDocument == null)
            {
                throw new ArgumentNullException(nameof(typedDocument));
            }

            // Values that are null or empty are skipped. Unset nullable ids become empty strings,
            // so they add no attribute. An empty Comment is therefore never stored.
            var attributes = new List<DocumentAttribute>(5);
            AddAttribute("ViewId", typedDocument.ViewId?.ToString() ?? string.Empty);
            AddAttribute("ComponentId", typedDocument.ComponentId?.ToString() ?? string.Empty);
            AddAttribute("ComponentType", typedDocument.ComponentType?.ToString() ?? string.Empty);
            AddAttribute("TestCaseSource", typedDocument.Source.ToString());
            AddAttribute("TestCaseKind", typedDocument.Kind.ToString());
            AddAttribute("TestCaseApplicatioinType", typedDocument.ApplicatioinType.ToString());
            AddAttribute("TestCaseRequestSource", typedDocument.RequestSource.ToString());
            AddAttribute("RequestTitle", typedDocument.RequestTitle);
            AddAttribute("Comment", typedDocument.Comment);
            return attributes;

            void AddAttribute(string key, string value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    attributes.Add(new DocumentAttribute(key, value, null));
                }
            }
        }

        public override void AfterDeserialize(IIdentifiable document, IDocumentStorage documentStorage, StorageContext context)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (documentStorage == null)
            {
                throw new ArgumentNullException(nameof(documentStorage));
            }

            // The comment is taken from the descriptor's attributes, which InternalGetAttributes
            // filled, and not from the deserialized body. When no descriptor or no Comment
            // attribute exists, the comment is set to an empty string rather than left as it was.
            var testCase = CheckDocumentType(document);
            var comment = string.Empty;
            if (documentStorage.TryGetDescriptor(document.Id, out var descriptor, document.Name))
            {
                var commentAttribute = descriptor.FindAttribute("Comment");
                if (commentAttribute != null)
                {
                    comment = commentAttribute.Value;
                }
            }

            testCase.Comment = comment;
        }

        public override void BeforeDelete(IDocumentStorage storage, Guid id, User user)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            // The id is only queued here. The actual cleanup happens in AfterDelete.
            DocumentsToDelete.Add(id);
            if (!StorageContexts.ContainsKey(storage))
            {
                // ToList forces the lazy query to run, so every test group is loaded now. For
                // context-capable storage this also creates that storage's context. This happens
                // only the first time a storage is seen.
                LoadTestGroups(storage).ToList();
            }
        }

        public override void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            // An id that was already cleaned up is ignored, so a repeated AfterDelete for it does
            // no further work.
            if (DeletedDocuments.Contains(id))
            {
                return;
            }

            DocumentsToDelete.Add(id);
            var testGroups = LoadTestGroups(storage);

            foreach (var testGroup in testGroups)
            {
                // Each group loses every queued test case, not just the current id. For example,
                // if ids A and B are both queued, a group listing A, B and C keeps only C. The
                // group is saved only when something was removed.
                var removedCount = testGroup.TestCases.RemoveAll(item => DocumentsToDelete.Contains(item.Id));
                if (removedCount > 0)
                {
                    SaveTestGroup(storage, user, testGroup);
                }
            }

            var deployConnection = RepositoryDocumentHelper.GetDataConnection(storage);
            // Rows go from the test case table first, then the expected-result rows go from the
            // test run table. Both use the full set of queued ids.
            RemoveFromTestCasesTable(deployConnection, DocumentsToDelete);
            RemoveExpectedResultFromTestRunsTable(deployConnection, DocumentsToDelete);

            // Finished ids move into DeletedDocuments and the queue is emptied, ready for the next
            // deletion.
            DeletedDocuments.UnionWith(DocumentsToDelete);
            DocumentsToDelete.Clear();
        }

        /// <summary>
        /// Ids waiting for cleanup; filled by BeforeDelete and AfterDelete and emptied at the end
        /// of AfterDelete.
        /// </summary>
        private HashSet<Guid> DocumentsToDelete { get; } = new HashSet<Guid>();

        /// <summary>
        /// Ids already cleaned up. This set only grows for the lifetime of the builder.
        /// </summary>
        private HashSet<Guid> DeletedDocuments { get; } = new HashSet<Guid>();

        /// <summary>
        /// One storage context per storage instance, shared by the loads and saves of test groups
        /// on that storage.
        /// </summary>
        private Dictionary<IDocumentStorage, StorageContext> StorageContexts { get; } =
            new Dictionary<IDocumentStorage, StorageContext>();

        private StorageContext GetStorageContext(IDocumentStorage storage)
        {
            // The context is created on first use and reused afterwards.
            return StorageContexts.GetOrAdd(storage, () => new StorageContext(storage));
        }

        private IEnumerable<TestGroup> LoadTestGroups(IDocumentStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            // The result is lazy. Each test group is loaded only when the sequence is enumerated,
            // and again on every new enumeration.
            return storage.GetAllDocuments<TestGroup>()
                .Select(descriptor => new { descriptor, testGroup = LoadTestGroup(storage, descriptor.Id) })
                .Select(a => a.testGroup);
        }

        private TestGroup LoadTestGroup(IDocumentStorage storage, Guid id)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            // Context-capable storage is tried through its context first. If that load fails, or
            // the storage has no context support, a plain LoadDocument is used instead.
            if (storage is IStorageWithContext cachedStorage)
            {
                var context = GetStorageContext(storage);
                var reference = new DocumentReference<TestGroup>(id);
                if (cachedStorage.TryLoadDocument(reference, out TestGroup result, context))
                {
                    return result;
                }
            }

            return storage.LoadDocument<TestGroup>(id);
        }

        private void SaveTestGroup(IDocumentStorage storage, User user, TestGroup group)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            // The save goes through the same shared context that was used to load the group, when
            // the storage supports one.
            if (storage is IStorageWithContext cachedStorage)
            {
                var context = GetStorageContext(storage);
                cachedStorage.SaveDocument(group, user, context);
            }
            else
            {
                storage.SaveDocument(group, user);
            }
        }

        private static void RemoveFromTestCasesTable(ConnectionInformation deployConnection, IEnumerable<Guid> ids)
        {
            var table = new SqlTable("InsightTestCases", null);
            var idCol = new SqlColumn(table, "TestCaseId", System.Data.DbType.Object, true);

            // This builds a DELETE on InsightTestCases whose only condition is that TestCaseId is
            // in the given ids.
            var deleteQuery = new SqlDelete(table, SqlOperator.GetIn(idCol, ids));
            SqlQueryExecutor.ExecuteNonQuery(deployConnection, deleteQuery);
        }

        private static void RemoveExpectedResultFromTestRunsTable(ConnectionInformation deployConnection, IEnumerable<Guid> ids)
        {
            var table = new SqlTable("InsightTestRuns", null);
            var sessionIdCol = new SqlColumn(table, "TestRunSessionId", System.Data.DbType.Object, true);
            var idCol = new SqlColumn(table, "TestCaseId", System.Data.DbType.Object, true);

            // The condition is built as a flat list of operands: session column, equals, constant,
            // and. The IN test on the test case id follows. Only rows of the predefined
            // expected-result session are deleted; test run rows of other sessions are kept.
            var whereStatement = new List<ISqlOperand>
            {
                sessionIdCol,
                SqlOperator.Equal,
                new SqlConstant(GlobalConstants.PredefinedExpectedTestRunSessionId),
                SqlOperator.And.AsSqlOperand(),
            };
            whereStatement.Add(SqlOperator.GetIn(idCol, ids));

            var deleteQuery = new SqlDelete(table, whereStatement.ToArray());
            SqlQueryExecutor.ExecuteNonQuery(deployConnection, deleteQuery);
        }
    }
}
