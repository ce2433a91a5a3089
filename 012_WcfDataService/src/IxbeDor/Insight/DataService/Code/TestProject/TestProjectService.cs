/*
 * Records test cases from data-processing requests during a user's test session and, when the
 * session finishes, reconciles them with the cases already stored in the project. SaveTestCase
 * attaches one or two TestCase documents to the Session. FinishTestSession takes them back out for
 * each project, drops content duplicates by comparing serialized bytes, saves the new cases and
 * can merge them into a TestGroup. It then rebuilds the project's deploy-database tables in one
 * retried transaction. Other entry points build a flat descriptor tree of cases, components, views
 * and folders, and change a case's comment in storage and in the deploy table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.IO;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.PdfHelpers;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
	/// <summary>
	/// Service for test case activities: recording test cases and finishing test sessions.
	/// </summary>
	internal sealed class TestProjectService : IDisposable
	{
		/// <summary>
		/// Each instance gets its own writer. Its IsEnabled check guards the costlier log text
		/// built in StartTestSession and GetTestCasesTreeView.
		/// </summary>
		public LogWriter Log { get; } = LogWriter.Create(typeof(TestProjectService));

		/// <summary>
		/// TestRuns is built from the same provider and belongs to this instance, and Dispose
		/// releases it.
		/// </summary>
		public TestProjectService(IServiceProvider services)
		{
			Services = services ?? throw new ArgumentNullException(nameof(services));
			TestRuns = new TestRunService(Services);
		}

		static TestProjectService()
		{
			// The serializer is created once, on first access through TestCaseSerializer, and is
			// shared by all instances. GetTestCases uses it to turn cases into bytes for duplicate
			// detection.
			LazyTestCaseSerializer = Lazy.Create(() => new DocumentHandler().GetSerializer(typeof(TestCase)));
		}

		/// <summary>
		/// Compares serialized test cases by content. The hash is only the array length, so arrays
		/// of equal length share a bucket and Equals decides. Null is treated as an empty array, so
		/// null and a zero-length array are equal and both hash to 0.
		/// </summary>
		private sealed class ByteArrayEqualityComparer : EqualityComparer<byte[]>
		{
			private ByteArrayEqualityComparer() { }

			public override int GetHashCode(byte[] obj)
			{
				return obj?.Length ?? 0;
			}

			public override bool Equals(byte[] x, byte[] y)
			{
				return (x ?? Array.Empty<byte>()).SequenceEqual(y ?? Array.Empty<byte>());
			}

			public static ByteArrayEqualityComparer Instance { get; } = new ByteArrayEqualityComparer();
		}

		/// <summary>
		/// Matches references by Id only, so references to the same test case with different names
		/// collapse into one in Union and HashSet. Two null references compare equal.
		/// </summary>
		private sealed class DocumentReferenceByIdEqualityComparer : EqualityComparer<IDocumentReference>
		{
			private DocumentReferenceByIdEqualityComparer() { }

			public override int GetHashCode(IDocumentReference obj)
			{
				return obj?.Id.GetHashCode() ?? 0;
			}

			public override bool Equals(IDocumentReference x, IDocumentReference y)
			{
				return x?.Id == y?.Id;
			}

			public static DocumentReferenceByIdEqualityComparer Instance { get; } = new DocumentReferenceByIdEqualityComparer();
		}

		/// <summary>
		/// Each access creates a new comparer through Comparers.Create, keyed on item?.Id.
		/// </summary>
		public static EqualityComparer<TestCase> TestCaseByIdEqualityComparer
		{
			get
			{
				return Comparers.Create<TestCase, Guid?>(item => item?.Id);
			}
		}

		private static Lazy<IDataSerializer> LazyTestCaseSerializer { get; }

		private static IDataSerializer TestCaseSerializer => LazyTestCaseSerializer.Value;

		public IServiceProvider Services { get; }

		public TestRunService TestRuns { get; }

		/// <summary>
		/// Returns null without recording anything when the session user has not started a
		/// test-project session. Otherwise it builds a Current-kind case from the request as given.
		/// When CreateCurrentRequest can derive a reduced request for the component, it also builds
		/// a New-kind case, and it stores both in the session under the project Id.
		/// </summary>
		public static TestCase SaveTestCase(Session session, Project project, TestCaseSource source, IDataProcessingRequest request, LoginDataMap customUserProperties = null, string comment = null)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (request == null)
				throw new ArgumentNullException(nameof(request));

			User user = session.User;
			if (user?.IsTestProjectSessionStarted != true)
				return null;

			BaseComponent component;
			// The component is resolved only when the request names both a view and a component
			// and the view loads. Any other case leaves it null, and the name falls back below.
			if (request.ViewId.HasValue && request.ComponentId.HasValue)
			{
				if (project.Storage.TryLoadDocument(request.ViewId.Value, out ViewComponent viewComponent))
				{
					component = viewComponent.Children.FirstOrDefault(item => item.Id == request.ComponentId.Value);
				}
				else
				{
					component = null;
				}
			}
			else
			{
				component = null;
			}

			// A null path becomes an empty string so that path.Or can apply its "Test Case"
			// fallback.
			string path = component?.GetComponentPath(project.Storage);
			if (path == null)
			{
				path = string.Empty;
			}
			var name = path.Or("Test Case");
			// Explicit customUserProperties win over the user's stored properties. If both are
			// null, the null-conditional chain below yields a null userFilters.
			var map = customUserProperties ?? user.UserProperties;

			// The FinancialYearStart and ClientTimeShift entries are left out of the recorded
			// filters. Every other key becomes a filter reference with its values.
			Dictionary<DocumentReference<Filter>, List<string>> userFilters = map?.Map.OrEmpty()
				.Where(item => item.Key.Name != "FinancialYearStart" && item.Key.Name != "ClientTimeShift")
				.Select(item => Pair.Create(item.Key.AsReference(), item.Value)).ToDictionary();

			// This mutates the caller's request. The Current case stores this same object, so it
			// asks for the calculation log, and CreateCurrentRequest clones the request only after
			// this change.
			request.ReturnCalculationLog = true;

			var testCase = CreateTestCase(session, name, source, TestCaseKind.Current, request, component, userFilters, comment);
			var testCaseRequest = CreateCurrentRequest(request, component);
			var newTestCase = testCaseRequest is not null ? CreateTestCase(session, name, source, TestCaseKind.New, testCaseRequest, component, userFilters, comment) : null;
			// The New case is null when no reduced request applies. The session keeps the pair
			// until FinishTestSession releases it.
			session.AddTestProjectCase(project.Id, testCase, newTestCase);

			return testCase;
		}

		/// <summary>
		/// Each call mints a fresh Id and stamps LastModificationDate with the local current time.
		/// GetTestCases later keeps the earliest-dated case among content duplicates, so a
		/// re-recorded identical case loses to the stored one.
		/// </summary>
		private static TestCase CreateTestCase(Session session, string name, TestCaseSource source, TestCaseKind kind, IDataProcessingRequest request, BaseComponent component = null, IReadOnlyDictionary<DocumentReference<Filter>, List<string>> userFilters = null, string comment = null)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			if (request == null)
				throw new ArgumentNullException(nameof(request));

			// ComponentType from the request takes priority. The component appearance's type is
			// used only when the request has none.
			var result = new TestCase
			{
				Id = Guid.NewGuid(),
				Name = name,
				LastModificationDate = DateTime.Now,

				Source = source,
				Kind = kind,
				ApplicatioinType = session.ApplicationType,
				RequestSource = request.RequestSource,
				RequestTitle = request.RequestTitle,
				Request = request,
				ViewId = request.ViewId,
				ComponentId = request.ComponentId,
				ComponentType = request.ComponentType ?? component?.ComponentAppearance?.ComponentType,
				Comment = comment,
			};
			result.UserFilters.Add(userFilters);
			return result;
		}

		/// <summary>
		/// Derives a reduced request for the New case only when the request type matches the
		/// component type: data configurations on a Component, process configurations on a
		/// ProcessComponent, and map parameters on a MapComponent. Every other pairing returns
		/// null, so SaveTestCase records no New case. Each branch edits a DeepClone, not the
		/// request it was given.
		/// </summary>
		private static IDataProcessingRequest CreateCurrentRequest(IDataProcessingRequest defaultRequest, BaseComponent baseComponent)
		{
			switch (defaultRequest)
			{
				case DataRequestConfiguration { } configuration when baseComponent is Component:
					{
						var result = configuration.DeepClone();
						result.ComponentDefinition = null;
						result.ShowOthers = false;
						result.CalculateTotals = false;
						return result;
					}
				case ProcessConfiguration { } configuration when baseComponent is ProcessComponent:
					{
						var result = configuration.DeepClone();
						result.ComponentDefinition = null;
						return result;
					}
				case MapParameter { } mapParameter when baseComponent is MapComponent:
					{
						var result = mapParameter.DeepClone();
						if (result.ShapeRequestConfiguration is not null)
						{
							// The map's shape configuration is reduced by this same method with
							// the same component. The map request is kept only when that inner
							// call returns a result, and a map without a shape configuration
							// yields null.
							result.ShapeRequestConfiguration = (DataRequestConfiguration)CreateCurrentRequest(result.ShapeRequestConfiguration, baseComponent);
							return result.ShapeRequestConfiguration is not null ? result : null;
						}
						return null;
					}
				default:
					return null;
			}
		}

		/// <summary>
		/// Logs only when logging is enabled, then opens recording on the session. A null project
		/// passes a null project Id on.
		/// </summary>
		public void StartTestSession(Session session, Project project = null, TestCaseSessionParameters parameters = null)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			if (Log.IsEnabled())
			{
				var sessionText = $"Start TestCases in session {session.Id:B} for user \"{session.User?.VisualName}\"";

				var projectText = project != null ? $" for project {project.SourceId}" : string.Empty;
				var parametersText = parameters is not null ? $" with {parameters}" : string.Empty;
				Log.Print($"{sessionText}{projectText}{parametersText}.");
			}

			session.StartTestProjectCaseSession(project?.Id, parameters);
		}

		/// <summary>
		/// Releases everything recorded since StartTestSession from the session, so a second call
		/// finds nothing and returns an empty array. Each project key is resolved through projects.
		/// Projects with no recorded cases produce no result entry, and all projects write through
		/// the single storage passed in.
		/// </summary>
		public IReadOnlyCollection<TestCaseSessionResult> FinishTestSession(Session session, Project project, IDocumentStorage storage, Func<Guid, Project> projects, bool calculateCurrentCases = true)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (projects == null)
				throw new ArgumentNullException(nameof(projects));

			var testProjectsHistory = session.ReleaseProjectTestSession();
			if (!testProjectsHistory.Any())
			{
				Log.Print($"There are no projects with new TestCases in session {session.Id:B} for user \"{session.User?.VisualName}\".");
				return Array.Empty<TestCaseSessionResult>();
			}

			List<TestCaseSessionResult> results = new(testProjectsHistory.Count);
			foreach (var pair in testProjectsHistory)
			{
				var (parameters, testCases) = pair.Value;
				var eachProject = projects(pair.Key);
				Log.Print($"Finish test session {session.Id:B} for user \"{session.User?.VisualName}\" in project \"{eachProject.Name}\". Recorded {testCases.Count} cases.");

				if (testCases.Any())
				{
					// This runs before FinishTestSessionCore, so it sees the cases as recorded,
					// before duplicates of stored cases are dropped.
					if (calculateCurrentCases)
					{
						TestRuns.CalculateCurrentTestCases(session.Id, eachProject, testCases);
					}

					TestCaseSessionResult result = FinishTestSessionCore(session, eachProject, storage, parameters, testCases);
					results.Add(result);
				}
			}

			return results;
		}

		/// <summary>
		/// Passes no new cases and no parameters, so the core step only removes stored duplicates
		/// and rebuilds the deploy tables. NewTestCases in the result is 0.
		/// </summary>
		public TestCaseSessionResult FinishTestSession(Session session, Project project, IDocumentStorage storage)
		{
			return FinishTestSessionCore(session, project, storage, null, null);
		}

		/// <summary>
		/// The order matters. Duplicates are deleted and new cases saved before the group merge,
		/// and the deploy tables are rebuilt last from allCases. The group merge runs only when
		/// parameters name a test group.
		/// </summary>
		private TestCaseSessionResult FinishTestSessionCore(Session session, Project project, IDocumentStorage storage, TestCaseSessionParameters parameters = null, IReadOnlyCollection<TestCase> testCases = null)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			var user = session.User;
			var projectVersion = $"in session {session.Id:B} for user \"{user.VisualName}\" in project \"{project.Name}\"";

			// Without a specified test group, GetTestCases computes no replacements, so groupCases
			// is empty and ProcessCurrentTestCases is skipped.
			var hasParameters = parameters?.IsTestGroupSpecified ?? false;

			var (allCases, deleteCases, addCases, groupCases, componentsCache) = GetTestCases(project, testCases, hasParameters);
			const string message = "Found {0} case(-es), {1} to delete, {2} to add, {3} to execute {4}.";
			Log.Print(string.Format(message, allCases.Count, deleteCases.Count, addCases.Count, groupCases?.Count, projectVersion));

			if (deleteCases.Any())
			{
				Log.Print($"Deleting {deleteCases.Count} case(-s) {projectVersion}.");
				foreach (var testCase in deleteCases)
				{
					// Each duplicate is deleted on its own through the caller's storage,
					// attributed to the session user.
					storage.Delete(testCase.Id, user);
				}
			}

			if (addCases.Any())
			{
				Log.Print($"Adding {addCases.Count} case(-s) {projectVersion}.");
				storage.SaveDocuments(addCases, user);
			}

			if (groupCases.Any() && parameters is not null)
			{
				ProcessCurrentTestCases(project, storage, parameters, groupCases, user);
			}

			Log.Print($"Fill {allCases.Count} case(-s) {projectVersion}.");

			// addCases is passed separately so that expected test runs for newly added cases are
			// built from their recorded responses.
			UpdateDeployTables(project, allCases, addCases, componentsCache);

			var result = new TestCaseSessionResult
			{
				ProjectId = project.Id,
				ProjectName = project.Name,
				NewTestCases = testCases?.Count ?? 0,
				AddedTestCases = addCases.Count,
				DeletedTestCases = deleteCases.Count,
				TotalTestCases = allCases.Count,
			};
			return result;
		}

		/// <summary>
		/// Adds the given cases to a test group. That is a new group named NewTestGroupName when
		/// none is given, or else the existing group loaded from project storage. The result is
		/// saved through the caller's storage.
		/// </summary>
		private void ProcessCurrentTestCases(Project project, IDocumentStorage storage, TestCaseSessionParameters parameters, IEnumerable<TestCase> testCases, User user)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (testCases == null)
				throw new ArgumentNullException(nameof(testCases));

			var group = parameters.TestGroup == null
				? new TestGroup()
				{
					Id = Guid.NewGuid(),
					Name = parameters.NewTestGroupName,
				}
				: project.Storage.LoadDocument<TestGroup>(parameters.TestGroup.Id, parameters.TestGroup.Name);

			// Union by Id keeps the group's existing references in order and appends only
			// references whose Id is new. Example: the group holds A and B and the cases are B and
			// C. The merge is A, B, C, the Id set differs from the old one, and the group is
			// saved. With only B, the sets match and saving is skipped.
			var references = testCases.Select(item => item.AsReference());
			var oldCases = group.TestCases.AsEnumerable();
			var newCases = oldCases.Union<DocumentReference<TestCase>>(references, DocumentReferenceByIdEqualityComparer.Instance);
			var groupAfterMerge = newCases.ToList();

			var exceptedCases = new HashSet<DocumentReference<TestCase>>(groupAfterMerge, DocumentReferenceByIdEqualityComparer.Instance);
			// SetEquals uses the HashSet's Id comparer, so a reference that differs only in name
			// does not count as a change.
			if (!exceptedCases.SetEquals(group.TestCases))
			{
				group.TestCases = groupAfterMerge;
				storage.SaveDocument(group, user);
			}
			else
			{
				Log.Print($"Skip saving group {group} because no test cases changed.");
			}
		}

		/// <summary>
		/// Returns, in order: the kept cases (stored survivors merged with winning new ones), the
		/// stored duplicates to delete, the new cases to add, the cases to put in a group, and a
		/// cache of views used by old and new cases. Two cases count as duplicates when their
		/// serialized bytes are equal.
		/// </summary>
		private static (IReadOnlyList<TestCase> allCases, IReadOnlyList<TestCase> deleteCases, IReadOnlyList<TestCase> addCases, IReadOnlyList<TestCase> calculateCases, ViewComponentsCache cache) GetTestCases(Project project, IReadOnlyCollection<TestCase> newTestCases = null, bool needCurrent = false)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			var equalityComparer = ByteArrayEqualityComparer.Instance.Cached();

			var empty = Array.Empty<TestCase>();
			// Serialization goes through Lambda.Memoize keyed by case Id, because a case can be
			// grouped up to three times below. Null serializer output becomes an empty array.
			var getTestCaseSource = Lambda.Memoize<TestCase, byte[]>(document =>
			{
				var container = new DocumentContainer
				{
					Descriptor = new DocumentDescriptor
					{
						Id = document.Id,
						Name = document.Name,
						Category = nameof(TestCase),
					}
				};
				TestCaseSerializer.Save(container, document);
				return container.Data ?? Array.Empty<byte>();
			}, TestCaseByIdEqualityComparer);

			var oldTestCases = project.Storage.GetAllDocuments<TestCase>();
			// The cache covers views of stored and new cases together, since the kept set that
			// UpdateDeployTables names can contain either.
			var cache = ViewComponentsCache(project, oldTestCases.Concat(newTestCases.OrEmpty()));

			// One stored case survives per content group, chosen by WithMin over
			// LastModificationDate. deleteCases holds these survivors and is what the method
			// returns as allCases.
			var deleteCases = oldTestCases.GroupBy(getTestCaseSource, equalityComparer)
				.Select(group => group.WithMin(item => item.LastModificationDate)).ToList();

			// Every stored case not kept above is a duplicate, and this list is what gets deleted.
			// Example: stored O1 and O2 have equal bytes with O1 dated earlier, plus a unique O3.
			// The survivors are O1 and O3, and O2 is deleted.
			var deleteWithDuplicated = oldTestCases.Except(deleteCases, TestCaseByIdEqualityComparer).ToList();

			// With no new cases nothing is added or calculated, but stored duplicates are still
			// removed.
			if (newTestCases == null || !newTestCases.Any())
			{
				return (deleteCases, deleteWithDuplicated, empty, empty, cache);
			}

			// New cases are first deduplicated among themselves the same way.
			var addCases = newTestCases.GroupBy(getTestCaseSource, equalityComparer)
				.Select(group => group.WithMin(item => item.LastModificationDate)).ToList();

			// Survivors and new cases are grouped again by bytes, so a new case equal to a stored
			// one falls into the same group. Only new cases that win their group are added.
			// Continuing the example, a new N1 equal to O1 but stamped later loses to O1 and is
			// not added. With needCurrent, N1 maps to O1 in replacements.
			var (unique, replacements) = GetUniqueAndCurrentTestCases(deleteCases.Concat(addCases).GroupBy(getTestCaseSource, equalityComparer).ToList(), needCurrent);
			var exceptedCases = unique.Intersect(addCases, TestCaseByIdEqualityComparer).ToList();

			if (!needCurrent)
			{
				return (unique, deleteWithDuplicated, exceptedCases, empty, cache);
			}

			// Each new case is swapped for the winner of its group, so the group receives the
			// stored case instead of the dropped duplicate. For N1 this yields O1.
			var calculateCases = addCases.Select(item => GetValueOrDefault(replacements, item.Id, defaultValue: item)).ToList();
			return (unique, deleteWithDuplicated, exceptedCases, calculateCases, cache);
		}

		/// <summary>
		/// Only cases with both a view Id and a component Id contribute, and Distinct makes each
		/// view load once.
		/// </summary>
		public static ViewComponentsCache ViewComponentsCache(Project project, IEnumerable<TestCase> testCases)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (testCases == null)
				throw new ArgumentNullException(nameof(testCases));

			var views = testCases.Where(testCase => testCase.ViewId is not null && testCase.ComponentId is not null)
				.Select(testCase => testCase.ViewId.Value).Distinct();
			return GetViewComponentsCache(project, views);
		}

		/// <summary>
		/// Views that fail to load are skipped. Each loaded view is added with every child
		/// component, so later lookups by view and component Id can find them.
		/// </summary>
		public static ViewComponentsCache GetViewComponentsCache(Project project, IEnumerable<Guid> views)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (views == null)
				throw new ArgumentNullException(nameof(views));

			var result = new ViewComponentsCache();
			foreach (var viewId in views)
			{
				if (project.Storage.TryLoadDocument(viewId, out ViewComponent item))
				{
					result.Add(item);
					foreach (var component in item.Children)
					{
						result.Add(item, component);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// For each group, keeps the item with the earliest LastModificationDate, and the strict
		/// comparison lets the first of equally dated items win. With needCurrent the group is
		/// materialized so it can be walked twice, and every other item's Id maps to the kept case.
		/// Dictionary.Add throws if one Id appears in two groups.
		/// </summary>
		private static (IReadOnlyList<TestCase> unique, IReadOnlyDictionary<Guid, TestCase> replacements) GetUniqueAndCurrentTestCases(IEnumerable<IGrouping<byte[], TestCase>> groups, bool needCurrent = false)
		{
			if (groups == null)
				throw new ArgumentNullException(nameof(groups));

			List<TestCase> unique = new();
			Dictionary<Guid, TestCase> replacements = needCurrent ? new() : null;
			foreach (var group in groups)
			{
				TestCase latest = null;
				var items = needCurrent
					? group.GetReadOnlyCollection()
					: group.AsEnumerable();

				foreach (var item in items)
				{
					if (latest == null || latest.LastModificationDate > item.LastModificationDate)
					{
						latest = item;
					}
				}

				unique.Add(latest);

				if (needCurrent)
				{
					foreach (var item in items)
					{
						if (item.Id != latest.Id)
						{
							replacements.Add(item.Id, latest);
						}
					}
				}
			}

			return (unique, replacements);
		}

		/// <summary>
		/// Builds every statement before opening the connection, so loading ProjectSettings and
		/// reading the view cache happen outside the transaction. The statements then run in one
		/// retried transaction.
		/// </summary>
		private void UpdateDeployTables(Project project, IReadOnlyList<TestCase> allCases, IReadOnlyList<TestCase> addCases, ViewComponentsCache components)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			var (truncateTestCases, insertTestCases) = GetTestCasesDeployTableQueries(allCases, components);
			var insertExpectedTestRunSession = GetInsertExpectedTestRunSessionQuery(project);

			var deleteNonExistentTestRuns = DeleteNonExistentExpectedTestRuns(project, allCases, addCases);

			var insertTestRuns = addCases != null && addCases.Any() ? GetInsertTestRunQuery(addCases) : null;
			var insertExpectedTestRuns = GetInsertExpectedTestRunsQuery(project);

			using var connection = QueryExecution.CreateConnectionContext(project, Log);
			QueryExecution.Retry(connection, transaction =>
			{
				// The test-case table is emptied and refilled from allCases.
				transaction.ExecuteNonQuery(truncateTestCases);
				transaction.ExecuteNonQuery(insertTestCases);

				// Removes expected runs for every case outside the previously stored kept set,
				// including removed cases and newly added ones. The added cases are reinserted
				// below from their responses.
				if (deleteNonExistentTestRuns is not null)
				{
					transaction.ExecuteNonQuery(deleteNonExistentTestRuns);
				}

				// Creates the predefined expected session row when it is missing. It comes before
				// the run inserts that point at it.
				transaction.ExecuteNonQuery(insertExpectedTestRunSession);

				if (insertTestRuns is not null)
				{
					transaction.ExecuteNonQuery(insertTestRuns);
				}

				// Runs last so that its NOT EXISTS check sees the real expected runs for added
				// cases. It fills placeholder rows only for cases that still lack one.
				if (insertExpectedTestRuns is not null)
				{
					transaction.ExecuteNonQuery(insertExpectedTestRuns);
				}

				transaction.Commit();
			}, true);
		}

		/// <summary>
		/// The 13 values in each row must follow the order of the 13 columns. View and component
		/// names come from the cache. The component title is the request title, or the component
		/// appearance's title when that is empty. Text is cut to its column size, and nulls become
		/// DBNull.
		/// </summary>
		private (SqlTruncateTable, SqlFastInsert) GetTestCasesDeployTableQueries(IEnumerable<TestCase> testCases, ViewComponentsCache components)
		{
			if (testCases == null)
				throw new ArgumentNullException(nameof(testCases));

			if (components == null)
				throw new ArgumentNullException(nameof(components));

			TestCasesTable table = new();
			SqlTruncateTable truncateTestCases = new SqlTruncateTable(table.Table);
			var columns = TypedExpression.Expressions(
				table.TestCaseId,
				table.Name,
				table.Source,
				table.Kind,
				table.ApplicationType,
				table.RequestSource,
				table.ViewId,
				table.ViewName,
				table.ComponentId,
				table.ComponentName,
				table.ComponentTitle,
				table.ComponentType,
				table.Comment
			);
			SqlFastInsert insertTestCases = new SqlFastInsert(table.Table, columns);
			insertTestCases.Rows.Add(testCases.Select(item => (mapping: components.Find(item.ViewId, item.ComponentId), item))
				.Select(a => (a,
					viewName: a.mapping.Item1?.Name
				)).Select(a => (a.a,
					a.viewName,
					componentName: a.a.mapping.Item2?.Name
				)).Select(a => (a.a,
					a.viewName,
					a.componentName,
					title: string.IsNullOrEmpty(a.a.item.RequestTitle)
						? a.a.mapping.Item2?.ComponentAppearance.GetTitleText()
						: a.a.item.RequestTitle
				)).Select(a => (new object[]
				{
					a.a.item.Id,
					table.Name.TruncateText(a.a.item.Name).OrDbNull(),
					a.a.item.Source.ToString(),
					a.a.item.Kind.ToString(),
					a.a.item.ApplicatioinType.ToString(),
					a.a.item.RequestSource.ToString(),
					a.a.item.ViewId,
					table.ViewName.TruncateText(a.viewName).OrDbNull(),
					a.a.item.ComponentId,
					table.ComponentName.TruncateText(a.componentName).OrDbNull(),
					table.ComponentTitle.TruncateText(a.title).OrDbNull(),
					a.a.item.ComponentType?.ToString().OrDbNull(),
					a.a.item.Comment.OrDbNull(),
				}))
			);
			return (truncateTestCases, insertTestCases);
		}

		/// <summary>
		/// Builds an INSERT ... SELECT of one constant row for the predefined expected session,
		/// guarded by NOT EXISTS so that running it again adds nothing. Created is the local
		/// current time, and versions come from configuration and project settings, with empty
		/// becoming NULL. Duration is zero, IsParallel is false and every count is NULL, and the 17
		/// values line up with the 17 columns.
		/// </summary>
		private SqlInsert GetInsertExpectedTestRunSessionQuery(Project project)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			SqlConstant sqlExpectedTestRunSessionId = new(GlobalConstants.PredefinedExpectedTestRunSessionId);

			TestRunSessionsTable table = new();
			var settings = project.Storage.LoadOrCreateDocument<ProjectSettings>();
			var columns = TypedExpression.Expressions(
				table.TestRunSessionId,
				table.Name,
				table.Created,
				table.InsightVersion,
				table.AnalyticsVersion,
				table.Duration,
				table.Log,
				table.IsParallel,
				table.IsReadersCacheEnabled,
				table.TotalCases,
				table.PassedCases,
				table.FailedCases,
				table.SkippedCases,
				table.IdenticalCases,
				table.DifferentCases,
				table.MissingCases,
				table.ErrorOccurred
			);
			var values = new ISqlExpression[]
			{
				sqlExpectedTestRunSessionId,
				SqlExtensions.Null.ShadowCopy(),
				DateTime.Now.ToSqlConstant(),
				BAMConfiguration.GetCurrentVersion().ToSqlConstant(nullWhenEmpty: true),
				(settings?.AnalyticProjectVersion ?? string.Empty).ToSqlConstant(nullWhenEmpty: true),
				SqlExtensions.Zero.ShadowCopy(),
				SqlExtensions.Null.ShadowCopy(),
				new SqlConstant(false),
				SqlExtensions.Null.ShadowCopy(),
				SqlExtensions.Null.ShadowCopy(),
				SqlExtensions.Null.ShadowCopy(),
				SqlExtensions.Null.ShadowCopy(),
				SqlExtensions.Null.ShadowCopy(),
				SqlExtensions.Null.ShadowCopy(),
				SqlExtensions.Null.ShadowCopy(),
				SqlExtensions.Null.ShadowCopy(),
				SqlExtensions.Null.ShadowCopy(),
			};

			SqlSelectBuilder selectBuilder = new()
			{
				Top = 1,
				Source = table.Table,
				Items = { table.TestRunSessionId },
				Where =
				{
					new ISqlOperand[] { table.TestRunSessionId.Expression, SqlExtensions.OpEqual, sqlExpectedTestRunSessionId },
				},
			};
			SqlSelect selectSessionIdEqualsZero = selectBuilder.ToSqlSelect();
			SqlExists[] sessionIdNotExists = { new(selectSessionIdEqualsZero, negative: true) };
			// On Oracle the constant row is wrapped in a derived table, and the outer select
			// carries the NOT EXISTS filter and a one-row limit. Other databases filter the
			// constant select directly.
			ISqlQuery sqlSelect = project.SourceId.DeployDatabaseType == EDatabaseType.Oracle
				? new SqlSelect(new SqlSelect(null, values, null, null, null, null, null), new[] { SqlConstant.Star }, null, null, sessionIdNotExists, null, null) { TopRecordsCount = 1 }
				: new SqlSelect(null, values, null, null, sessionIdNotExists, null, null);
			return new SqlInsert(table.Table, sqlSelect, columns);
		}

		/// <summary>
		/// Returns null, deleting nothing, when every kept case is newly added. Otherwise it
		/// deletes expected runs whose case Id is not among the kept, previously stored cases.
		/// Example: with A, B and C kept and C new, the ids are A and B, so expected runs for C and
		/// for any removed case are deleted.
		/// </summary>
		private SqlDelete DeleteNonExistentExpectedTestRuns(Project project, IEnumerable<TestCase> allCases, IEnumerable<TestCase> addCases)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (allCases == null)
				throw new ArgumentNullException(nameof(allCases));

			if (addCases == null)
				throw new ArgumentNullException(nameof(addCases));

			var testCaseIds = allCases.Select(item => item.Id).Except(addCases.Select(item => item.Id)).ToList();

			if (!testCaseIds.Any())
				return null;

			TestRunsTable testRuns = new TestRunsTable();
			var notInFilter = FilterValue.NotIn(testCaseIds.Cast<object>()).ToSqlOperands(testRuns.TestCaseId, project.SourceId.DeployDatabaseType);
			var equalFirstPart = new ISqlOperand[] { testRuns.TestRunSessionId.Expression, SqlExtensions.OpEqual, GlobalConstants.PredefinedExpectedTestRunSessionId.ToSqlConstant() };
			var condition = Sequence.JoinMany(new[] { equalFirstPart, notInFilter }, SqlExtensions.OpAnd).ToArray();

			return new SqlDelete(testRuns.Table, condition);
		}

		/// <summary>
		/// Turns each added case into an expected run that carries the case's recorded response and
		/// calculation statistics. A case without statistics gets a fresh CalculationStatistics for
		/// the duration, log and request fields.
		/// </summary>
		private SqlFastInsert GetInsertTestRunQuery(IEnumerable<TestCase> testCases)
		{
			if (testCases == null)
				throw new ArgumentNullException(nameof(testCases));

			return TestRunService.GetTestRunsInsert(testCases.Select(testCase => (testCase, response: (IDataProcessingResponse)testCase.Response)).Select(testCase => (testCase, statistics: testCase.response?.CalculationStatistics ?? new CalculationStatistics())).Select(testCase => new TestRun
			{
				TestRunId = Guid.NewGuid(), // Random highly-unique Guid.
				TestRunSessionId = GlobalConstants.PredefinedExpectedTestRunSessionId,
				TestCaseId = testCase.testCase.testCase.Id,
				Response = testCase.testCase.response,
				ResponseText = testCase.testCase.response?.ToLogString(),
				QueryDuration = testCase.statistics.QueryExecutionTime,
				DataProcessingDuration = testCase.statistics.DataProcessingTime,
				TotalDuration = testCase.statistics.TotalCalculationTime,
				Log = testCase.statistics.Log,
				RequestText = testCase.statistics.Request,
				Comparison = null,
			}));
		}

		/// <summary>
		/// Inserts a placeholder expected run for every row in the test-case table that has none
		/// yet. Each placeholder gets a database-generated GUID, the case Id, zero durations, and
		/// NULL text and response. The test-runs table is aliased "Existing" in the correlated
		/// subquery so it is told apart from the insert target.
		/// </summary>
		private SqlInsert GetInsertExpectedTestRunsQuery(Project project)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			SqlConstant sqlExpectedTestRunSessionId = new(GlobalConstants.PredefinedExpectedTestRunSessionId);

			TestRunsTable newTestRuns = new TestRunsTable();
			TestCasesTable testCases = new TestCasesTable();
			TestRunsTable existingTestRuns = new TestRunsTable("Existing");

			var insertColumns = TypedExpression.Expressions(
				newTestRuns.TestRunId,
				newTestRuns.TestRunSessionId,
				newTestRuns.TestCaseId,
				newTestRuns.RequestText,
				newTestRuns.Response,
				newTestRuns.ResponseText,
				newTestRuns.Log,
				newTestRuns.QueryDuration,
				newTestRuns.DataProcessingDuration,
				newTestRuns.TotalDuration,
				newTestRuns.Comparison
			);
			SqlSelectBuilder selectFromTestCasesBuilder = new()
			{
				Source = testCases.Table,
				Items =
				{
					TypedExpression.Typed(SqlExtensions.CreateGuid(), MetadataType.Guid),
					TypedExpression.Typed(sqlExpectedTestRunSessionId, MetadataType.Guid).ShadowCopy(),
					testCases.TestCaseId,
					TypedExpression.Typed(SqlExtensions.Null, MetadataType.NullableString).ShadowCopy(),
					TypedExpression.Typed(SqlExtensions.Null, MetadataType.NullableBinary).ShadowCopy(),
					TypedExpression.Typed(SqlExtensions.Null, MetadataType.NullableString).ShadowCopy(),
					TypedExpression.Typed(SqlExtensions.Null, MetadataType.NullableString).ShadowCopy(),
					TypedExpression.Typed(SqlExtensions.Zero, MetadataType.Int).ShadowCopy(),
					TypedExpression.Typed(SqlExtensions.Zero, MetadataType.Int).ShadowCopy(),
					TypedExpression.Typed(SqlExtensions.Zero, MetadataType.Int).ShadowCopy(),
					TypedExpression.Typed(SqlShadowCopy.ShadowCopy(SqlExtensions.Null), MetadataType.NullableString),
				},
				Where =
				{
					new[]
					{
						QueryExtensions.BuildExists(
							existingTestRuns.Table,
							new ISqlOperand[] { existingTestRuns.TestRunSessionId.Expression, SqlExtensions.OpEqual, sqlExpectedTestRunSessionId, SqlExtensions.OpAnd, existingTestRuns.TestCaseId.Expression, SqlExtensions.OpEqual, testCases.TestCaseId.Expression },
							project.SourceId.DeployDatabaseType,
							negative: true),
					},
				},
			};
			SqlSelect selectFromTestCases = selectFromTestCasesBuilder.ToSqlSelect();
			return new SqlInsert(newTestRuns.Table, selectFromTestCases, insertColumns);
		}

		/// <summary>
		/// Returns a flat descriptor list linked by ParentId: test cases, the components they
		/// belong to, those components' views, and the folder chain above each view. View and
		/// component lookups go through Lambda.Memoize. AddView and AddComponent check their
		/// dictionaries first, so many cases under one component add it once.
		/// </summary>
		public IxbeDor.Insight.Common.RepositoryInterfaces.DocumentDescriptor[] GetTestCasesTreeView(Project project)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			Dictionary<Guid, DocumentDescriptor> tree = new();
			Dictionary<(Guid viewId, Guid componentId), DocumentDescriptor> components = new();

			using (Log.Begin($"{nameof(GetTestCasesTreeView)}({nameof(project)}: {project.SourceId}"))
			{
				var descriptors = project.Storage.LoadDescriptors(new[] { "Folder", "TestCase" });
				var folders = Lazy.Create(() => descriptors.Where(item => item.Category == "Folder")
					.ToDictionary(item => item.Id));

				// Walks up from a folder until it reaches a fixed stop Id, a folder already in the
				// tree, or an Id that is not a known folder. The folder dictionary is built on
				// first use.
				void AddFolders(Guid folderId)
				{
					var lastFolderId = new Guid("{C2A45932-6FC8-49F9-81CD-BF642F52D707}");
					var cache = folders.Value;
					while (folderId != lastFolderId && !tree.ContainsKey(folderId) && cache.TryGetValue(folderId, out var folder))
					{
						tree.Add(folderId, folder);
						folderId = folder.ParentId;
					}
				}

				ViewComponent GetView(Guid viewId)
				{
					if (!project.Storage.TryLoadDocument(viewId, out ViewComponent view))
						return null;

					return view;
				}

				var getView = Lambda.Memoize<Guid, ViewComponent>(GetView, null);
				var getViewComponents = Lambda.Memoize<Guid, IReadOnlyDictionary<Guid, BaseComponent>>(viewId =>
				{
					var view = getView(viewId);
					return view?.Children.ToDictionary(item => item.Id) ?? Sequence.EmptyReadOnlyDictionary<Guid, BaseComponent>().AsReadOnlyDictionary();
				}, null);
				var getComponent = Lambda.Memoize<(Guid viewId, Guid componentId), BaseComponent>(key =>
				{
					var viewComponents = getViewComponents(key.viewId);
					if (!viewComponents.TryGetValue(key.componentId, out var component))
						return null;

					return component;
				}, null);

				// This is called only after getComponent found the component, which required the
				// view to load, so view is not null here.
				void AddView(Guid viewId)
				{
					if (!tree.ContainsKey(viewId))
					{
						var view = getView(viewId);
						var item = new DocumentDescriptor
						{
							Id = view.Id,
							Name = view.Name,
							Category = "View",
							ParentId = view.ParentId,
							OwnerId = view.OwnerId,
							LastChangedTime = view.LastModificationDate,
							DocumentDescription = view.DocumentDescription,
						};
						tree.Add(viewId, item);
						AddFolders(view.ParentId);
					}
				}

				// Component entries have an empty category and the view as their parent. The name
				// is the appearance title, with the component name given to Or. Categorized charts
				// also carry their chart view serialized as a JSON attribute.
				void AddComponent(Guid viewId, Guid componentId)
				{
					if (!components.ContainsKey((viewId, componentId)))
					{
						var component = getComponent((viewId, componentId));
						if (component is not null)
						{
							DocumentDescriptor item = new()
							{
								Id = component.Id,
								Name = component.ComponentAppearance?.GetTitleText().Or(component.Name),
								Category = string.Empty,
								ParentId = viewId,
								Attributes =
								{
									new DocumentAttribute("ComponentType", component.ComponentAppearance?.ComponentType.ToString() ?? string.Empty),
								},
							};
							if (component.ComponentAppearance is ExtendedCategorizedChartAppearance appearance)
							{
								var chartView = appearance.ChartView;
								var settings = chartView.JsonSerializerSettings();
								var serializeObject = Newtonsoft.Json.JsonConvert.SerializeObject(chartView, settings);
								var descriptorAttribute = new DocumentAttribute( "ChartView", serializeObject);
								item.Attributes.Add(descriptorAttribute);
							}
							components.Add((viewId, componentId), item);
							AddView(viewId);
						}
					}
				}

				// A case moves under its component only when both attributes parse and the
				// component exists, and then its ComponentType attribute is dropped. The
				// ComponentId attribute is removed from every case. Cases that do not move keep
				// their stored ParentId, and no folders are added for them here.
				void Add(DocumentDescriptor testCase)
				{
					var viewAttribute = testCase.FindAttribute("ViewId", string.Empty);
					if (viewAttribute != null && Guid.TryParse(viewAttribute.Value, out var viewId))
					{
						var componentAttribute = testCase.FindAttribute("ComponentId", string.Empty);
						if (componentAttribute != null && Guid.TryParse(componentAttribute.Value, out var componentId) && getComponent((viewId, componentId)) is not null)
						{
							testCase.ParentId = componentId;
							AddComponent(viewId, componentId);
							testCase.Attributes.RemoveAll(item => item?.Name == "ComponentType");
						}
					}
					testCase.Attributes.RemoveAll(item => item?.Name == "ComponentId");

					tree.Add(testCase.Id, testCase);
				}

				// Cases are copied first so that Add's edits to ParentId and attributes do not
				// reach the loaded descriptors.
				foreach (var testCase in descriptors.Where(item => item.Category == "TestCase")
					.Select(item => DeepClone(item)))
				{
					Add(testCase);
				}

				if (Log.IsEnabled())
				{
					var counting = string.Join(", ", tree.Values.GroupBy(item => item.Category).Select(item => $"{item.Key}: {item.Count()}"));
					Log.Print($"Returning documents: {counting.Or("0")} and {components.Count} components.");
				}
			}

			// Views, folders and cases come first, followed by components.
			return tree.Values.Concat(components.Values).ToArray();
		}

		/// <summary>
		/// Copies the scalar fields and builds new attributes bound to the copy, so removing
		/// attributes from the copy leaves the source's list alone.
		/// </summary>
		private static DocumentDescriptor DeepClone(DocumentDescriptor item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			DocumentDescriptor result = new DocumentDescriptor
			{
				Id = item.Id,
				Name = item.Name,
				Category = item.Category,
				ParentId = item.ParentId,
				OwnerId = item.OwnerId,
				IsNew = item.IsNew,
				LastChangedTime = item.LastChangedTime,
				DocumentDescription = item.DocumentDescription,
			};

			foreach (var attribute in item.Attributes)
			{
				DocumentAttribute copy = new DocumentAttribute(attribute.Name, attribute.Value, attribute.DocumentPart) { Descriptor = result };
				result.Attributes.Add(copy);
			}

			return result;
		}

		/// <summary>
		/// Updates the comment both in the descriptor attribute in storage and in the Comment
		/// column of the deploy test-case table. A null or empty comment removes an existing
		/// attribute. With no attribute present it counts as no change, and nothing is written.
		/// </summary>
		public void ChangeTestCaseComment(Session session, Project project, IDocumentStorage storage, Guid testCaseId, string comment)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			using (Log.Begin($"{nameof(ChangeTestCaseComment)}({nameof(project)}: {project.SourceId}, {nameof(testCaseId)}: {testCaseId}, {nameof(comment)}: \"{comment}\")"))
			{
				var descriptor = project.Storage.GetDescriptor(testCaseId);
				var changed = false;
				var attribute = descriptor.FindAttribute("Comment", null);
				if (attribute == null)
				{
					if (!string.IsNullOrEmpty(comment))
					{
						descriptor.Attributes.Add(new DocumentAttribute("Comment", comment) { Descriptor = descriptor });
						changed = true;
					}
				}
				else if (attribute.Value != comment)
				{
					changed = true;
					if (!string.IsNullOrEmpty(comment))
					{
						attribute.Value = comment;
					}
					else
					{
						descriptor.Attributes.Remove(attribute);
					}
				}

				if (!changed)
				{
					Log.Print($"Comment for Test Case \"{descriptor}\" not changed.");
					return;
				}

				// Storage is saved first, and then the deploy row is updated by Id. A case missing
				// from the table simply updates no rows.
				storage.SaveAttributes(descriptor);

				TestCasesTable testCasesTable = new TestCasesTable();
				SqlUpdate updateCommentSql = new SqlUpdate(
					testCasesTable.Table,
					new[]
					{
						SqlUpdate.Row(testCasesTable.Comment.Expression, new SqlConstant(comment.OrDbNull()))
					},
					null,
					new ISqlOperand[]
					{
						testCasesTable.TestCaseId.Expression,
						SqlExtensions.OpEqual,
						testCaseId.ToSqlConstant()
					});
				using var connection = QueryExecution.CreateConnectionContext(project, Log);
				connection.ExecuteNonQuery(updateCommentSql);
			}
		}

		/// <summary>
		/// A null dictionary also returns defaultValue.
		/// </summary>
		private static TValue GetValueOrDefault<TKey, TValue>(IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
		{
			if (dictionary == null || !dictionary.TryGetValue(key, out var value))
				return defaultValue;
			return value;
		}

		/// <summary>
		/// Only TestRuns is released here. The service provider is not disposed.
		/// </summary>
		public void Dispose()
		{
			TestRuns.Dispose();
		}
	}
}
