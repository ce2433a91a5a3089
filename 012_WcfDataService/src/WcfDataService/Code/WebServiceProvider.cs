namespace WcfDataService.Code
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using System.Linq;
	using System.ServiceModel;
	using System.ServiceModel.Activation;
	using System.Threading;
	using System.Threading.Tasks;

	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.Common.RepositoryInterfaces;
	using IxbeDor.Insight.DataBaseManager;
	using IxbeDor.Insight.DataDefs;
	using IxbeDor.Insight.DataDefs.DataService;
	using IxbeDor.Insight.DataDefs.ImportExport;
	using IxbeDor.Insight.DataDefs.Project;
	using IxbeDor.Insight.DataProcessing;
	using IxbeDor.Insight.DataProcessing.TestProject;
	using IxbeDor.Insight.DataService.Code;
	using IxbeDor.Insight.DataService.Code.ImportExport;
	using IxbeDor.Insight.DataService.Code.InsightService;
	using IxbeDor.Insight.DataService.Code.TestProject;
	using IxbeDor.Insight.InsightDataBaseManager;
	using WcfDataService.Code.ImportExport;
	using WcfDataService.Code.Projects;

	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
	public partial class WebServiceProvider : IServiceProvider, IDisposable, IProgramType
	{
		private static WebServiceProvider _instance;
		protected bool _isInit = false;
		private SchedulerProvider _schedulerProvider;
		private ProjectProvider _projectProvider;
		private IxbeDor.Insight.DataService.Code.PublishProvider _publishProvider;
		private DataLoadProvider _dataLoadProvider;
		private DocumentProvider _documentProvider;

		#region Test Session

		/// <summary>
		/// Announces to the server that client started test session
		/// All project datasources will switch to using different dataset
		/// that will be loaded with checksum_original data
		/// </summary>
		/// <param name="token"></param>
		/// <param name="parameters"></param>
		public void StartTestProjectCaseSession(ComponentToken token, TestCaseSessionParameters parameters = null)
		{
			// The results are discarded; starting a session always yields an empty array from
			// SetTestProjectSessionState.
			CallTestProject<TestCaseSessionResult[]>(token, (session, project, storage) => SetTestProjectSessionState(session, project, storage, true, parameters));
		}


		/// <summary>
		/// Announces to the server that client has finished test session
		/// </summary>
		public TestCaseSessionResult[] StopTestProjectCaseSession(ComponentToken token)
		{
			return CallTestProject(token, (session, project, storage) => SetTestProjectSessionState(session, project, storage, false, null));
		}

		private TestCaseSessionResult[] SetTestProjectSessionState(Session session, Project project, IDocumentStorage storage, bool isStarted, TestCaseSessionParameters parameters = null)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			var user = session.User;
			// The state changes only when the flag already has a value and differs from the
			// request, so a repeated start or stop, or a user whose flag is null, returns an empty
			// array and does nothing.
			if (user.IsTestProjectSessionStarted.HasValue && user.IsTestProjectSessionStarted != isStarted)
			{
				// The flag is set before the service call, so if starting or finishing throws, the
				// user is left marked with the new state.
				user.IsTestProjectSessionStarted = isStarted;

				if (isStarted)
				{
					TestProjectService.StartTestSession(session, project, parameters);
				}
				else
				{
					// The finish call gets a loader that resolves other projects through this
					// session, and passes true; only the stop path returns results, a start always
					// returns an empty array.
					return TestProjectService.FinishTestSession(session, project, storage, projectId => GetProject(projectId, session.Id), true).ToArray();
				}
			}

			return Array.Empty<TestCaseSessionResult>();
		}

		#endregion Test Session


		/// <summary>
		/// Returns tree with the tests description for the current test session project.
		/// </summary>
		/// <param name="token"></param>
		/// <returns>Tree with the description of tests.</returns>
		public DocumentDescriptor[] GetTestCasesTreeView(ComponentToken token)
		{
			return CallTestProject(token, (_, project, storage) => TestProjectService.GetTestCasesTreeView(project));
		}


		/// <summary>
		/// Updates test case results in the database
		/// At this moment server knows all checksums expected by the client
		/// so it can take the checksums found in the database and store them for th test cases
		/// </summary>
		public virtual void UpdateTestProjectCases(ComponentToken token) // virtual for test purpose
		{
			// Unlike a stop, this finishes the test session without the project loader or flag and
			// leaves the user's session flag untouched.
			CallTestProject(token, (session, project, storage) => TestProjectService.FinishTestSession(session, project, storage));
		}



		#region Test Project Runs

		/// <summary>
		/// Starts a new test run session
		/// </summary>
		public TestRunSessionState StartTestProjectRunSession(ComponentToken token, TestRunParameters parameters = null)
		{
			return CallTestProject(token, (session, project, _) => TestProjectService.TestRuns.StartSession(session.Id, project, parameters));
		}


		/// <summary>
		/// Gets the current test run session state
		/// </summary>
		public TestRunSessionState GetTestProjectRunSessionState(ComponentToken token, int? testRunsStartIndex = null)
		{
			return CallTestProject(token, (session, project, _) => TestProjectService.TestRuns.GetSessionStatus(session.Id, project.Id, testRunsStartIndex));
		}


		/// <summary>
		/// Stops client test run session
		/// </summary>
		public TestRunSessionState StopTestProjectRunSession(ComponentToken token)
		{
			return CallTestProject(token, (session, project, _) => TestProjectService.TestRuns.StopSession(session.Id, project.Id));
		}


		/// <summary>
		/// Saves the current test run session
		/// </summary>
		public TestRunSessionState SaveTestProjectRunSession(ComponentToken token, Guid testRunSessionId, string name)
		{
			return CallTestProject(token, (session, project, _) => TestProjectService.TestRuns.SaveSession(session.Id, project.Id, testRunSessionId, name));
		}


		/// <summary>
		/// Returns the results for the specified query parameters
		/// </summary>
		public TestProjectViewResult<TestRunSession> GetTestProjectRunSessions(ComponentToken token, TestProjectViewConfiguration configuration = null)
		{
			return CallTestProject(token, (session, project, _) =>
			{
				var parameters = GetTestProjectQueryParameters(session, project, configuration);
				var (testRunSessions, totalCount) = TestProjectService.TestRuns.GetTestRunSessions(project, parameters);
				return TestProjectViewResult.Create(testRunSessions, totalCount);
			});
		}


		/// <summary>
		/// Deletes test run sessions
		/// </summary>
		public void DeleteTestProjectRunSession(ComponentToken token, IEnumerable<Guid> testRunSessionIds)
		{
			CallTestProject(token, (session, project, _) => TestProjectService.TestRuns.DeleteTestRunSession(project, testRunSessionIds));
		}


		/// <summary>
		/// Gets test runs by the test run session identifier.
		/// </summary>
		/// <param name="token">The component token.</param>
		/// <param name="testRunSessionId">Id of the test run session.</param>
		/// <param name="includeTestCases">Whether test cases are included.</param>
		/// <param name="configuration">The view configuration.</param>
		public TestProjectViewResult<TestRunView> GetTestRuns(ComponentToken token, Guid testRunSessionId, bool includeTestCases = false, TestProjectViewConfiguration configuration = null)
		{
			return CallTestProject(token, (session, project, _) =>
			{
				var parameters = GetTestProjectQueryParameters(session, project, configuration);
				var (testRuns, totalCount) = TestProjectService.TestRuns.GetTestRuns(project, testRunSessionId, includeTestCases, parameters);
				return TestProjectViewResult.Create(testRuns, totalCount);
			});
		}


		/// <summary>
		/// Changes the test case comment.
		/// </summary>
		/// <param name="token">The component token.</param>
		/// <param name="testCaseId">Id of the test case.</param>
		/// <param name="comment">The test case comment.</param>
		public void ChangeTestCaseComment(ComponentToken token, Guid testCaseId, string comment)
		{
			CallTestProject(token, (session, project, storage) => TestProjectService.ChangeTestCaseComment(session, project, storage, testCaseId, comment));
		}

		/// <summary>
		/// Gets test case details.
		/// </summary>
		/// <param name="token">The component token.</param>
		/// <param name="testCaseId">Id of the test case.</param>
		/// <returns>View model for the test case details.</returns>
		public TestRunView GetTestCaseDetails(ComponentToken token, Guid testCaseId)
		{
			return CallTestProject(token, (_, project, __) => TestProjectService.TestRuns.GetTestCaseDetails(project, testCaseId));
		}

		/// <summary>
		/// Gets test session compare data: expected vs actual.
		/// </summary>
		/// <param name="token">The component token.</param>
		/// <param name="testRunId">Id of the test run.</param>
		/// <param name="isCurrentTestRunSession">
		/// The test run expected data should be copied from the current test run session.
		/// </param>
		/// <returns>View model for test session compare.</returns>
		public TestRunsCompareView GetTestRunsCompare(ComponentToken token, Guid testRunId, bool isCurrentTestRunSession = false)
		{
			return CallTestProject(token, (session, project, __) => TestProjectService.TestRuns.GetTestRunsCompare(session.Id, project, testRunId, isCurrentTestRunSession));
		}

		/// <summary>
		/// Copies actual test session results to expected.
		/// </summary>
		/// <param name="token">The component token.</param>
		/// <param name="testRunIds">Ids of the test runs.</param>
		/// <param name="isCurrentTestRunSession">
		/// The test run actual data should be copied from the current test run session.
		/// </param>
		public void CopyTestRunToExpected(ComponentToken token, IEnumerable<Guid> testRunIds, bool isCurrentTestRunSession = false)
		{
			CallTestProject(token, (session, project, __) => TestProjectService.TestRuns.CopyTestRunToExpected(session.Id, project, testRunIds, isCurrentTestRunSession));
		}

		/// <summary>
		/// Sends test run session via email
		/// </summary>
		/// <param name="token">The component token.</param>
		/// <param name="testRunSessionId">Test run session id.</param>
		/// <param name="parameters">Parameters for sending test session email.</param>
		public void EMailTestRunSession(ComponentToken token, Guid testRunSessionId, TestSessionEMailParameters parameters)
		{
			CallTestProject(token, (session, project, __) => TestProjectService.TestRuns.EMailTestRunSession(session.Id, project, testRunSessionId, parameters));
		}

		#endregion Test Project Runs



		#region Private methods

		/// <summary>
		/// Checks run in order: token, session lookup, session user, then the "TestCase" right;
		/// each failure throws before any project is loaded.
		/// </summary>
		private (Session session, Project project, IDocumentStorage documentStorage) CheckTestProjectPermissions(ComponentToken token)
		{
			if (token == null)
				throw new ArgumentNullException(nameof(token));

			Session session = GetSession(token.SessionId);
			if (session == null)
				throw new InvalidOperationException($"Session {token.SessionId} not found.");

			var user = session.User;
			if (user == null)
				throw new InvalidOperationException($"Session {token.SessionId} does not have a user.");

			CheckAndThrow(user, "TestCase", "Client does not have rights to start or stop test sessions.");

			// An empty project id yields a null project and null storage rather than an error, so
			// callees that require a project throw ArgumentNullException instead.
			Project project = token.ProjectId != Guid.Empty ? GetProject(token.ProjectId, token.SessionId) : null;
			var holder = token.ProjectId != Guid.Empty ? GetProjectHolder(token) : null;

			// Storage is the holder's Work member, or null when no project id was given.
			return (session, project, holder?.Work);
		}


		/// <summary>
		/// Adapts a function to the action overload by capturing its result in a closure; if the
		/// action throws, the default value is never returned because the exception propagates.
		/// </summary>
		private TResult CallTestProject<TResult>(ComponentToken token, Func<Session, Project, IDocumentStorage, TResult> function)
		{
			if (function == null)
				throw new ArgumentNullException(nameof(function));

			// Stays at the default value until the action runs to completion.
			TResult result = default;
			Action<Session, Project, IDocumentStorage> action = (session, project, storage) =>
			{
				result = function(session, project, storage);
			};
			CallTestProject(token, action);
			return result;
		}

		private void CallTestProject(ComponentToken token, Action<Session, Project, IDocumentStorage> action)
		{
			if (token == null)
				throw new ArgumentNullException(nameof(token));

			if (action == null)
				throw new ArgumentNullException(nameof(action));

			// The permission check sits outside the try block, so its failures are not written to
			// the test project log; only failures inside the action are logged.
			var (session, project, storage) = CheckTestProjectPermissions(token);
			try
			{
				action(session, project, storage);
			}
			catch (Exception ex)
			{
				TestProjectService.Log.PrintException(ex);
				// Rethrows with the original stack trace after logging, so callers still see the
				// failure.
				throw;
			}
		}

		private TestProjectQueryParameters GetTestProjectQueryParameters(Session session, Project project, TestProjectViewConfiguration configuration)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			// A null configuration gives null query parameters, which the test run queries receive
			// as they are.
			if (configuration == null)
				return null;

			// Reader parameters are built against the session's documents in the project's own
			// storage.
			var sessionDocuments = new InsightService.SessionDocuments(session, project.Storage);
			var builder = new ReaderParametersBuilder(this, sessionDocuments, project);
			return builder.GetTestProjectQueryParameters(configuration);
		}

		#endregion Private methods



		#region Public methods

		public SnapshotClient SnapshotClient { get; private set; }

		internal IxbeDor.Insight.DataService.Code.LogProvider LogProvider { get; private set; }

		internal IReadersCache ReadersCache { get; private set; }

		/// <summary>
		/// All four result caches share the same CacheTimeout.
		/// </summary>
		private ICache<ProcessingResult> _operationResultCache = new Cache<ProcessingResult>(CacheTimeout);
		private ICache<ProjectImportResult> _projectImportCache = new Cache<ProjectImportResult>(CacheTimeout);
		private ICache<AdminImportResult> _adminImportCache = new Cache<AdminImportResult>(CacheTimeout);
		private ICache<MultiTenantImportResultState> _multiTenantImportCache = new Cache<MultiTenantImportResultState>(CacheTimeout);
		internal EditDataProvider EditDataProvider { get; private set; }
		internal DataProcessingService DataProcessingService { get; private set; }

		internal CalculatedCalendarProvider CalculatedCalendarProvider { get; private set; }
		internal InsightServiceProvider LoginService { get; set; }

		internal IOperationgModeProvider LoadBalancerProvider { get; private set; }
		/// <summary>
		/// Reads through LoginService, so it throws if LoginService has not been set.
		/// </summary>
		internal bool LoadBalancingEnabled
		{
			get { return LoginService.LoadBalancingEnabled; }
		}
		internal CommonDataProvider CommonDataProvider { get; private set; }
		internal ImportExportProvider ImportExportProvider { get; private set; }
		internal MaskedDimensionsProvider MaskedDimensionsProvider { get; private set; }

		internal OperationContext OperationContext { get; private set; }

		private DateTime _lastUpdateProgesssTime = DateTime.MinValue;
		/// <summary>
		/// Defaults to one minute.
		/// </summary>
		public int CheckLoadTimeInMinute { get; set; } = 1;

		private IServiceContainer ServiceContainer { get; } = new ServiceContainer();

		#endregion Public methods

		#region Init Provider

		internal WebServiceProvider()
		{
			Init();
		}

		/// <summary>
		/// Starts unsignaled; in this part it is only created.
		/// </summary>
		private ManualResetEvent _init = new ManualResetEvent(false);

		protected virtual void Init()
		{
			// Captured on the constructing thread because OperationContext.Current is tied to the
			// calling thread and is not available inside the background task below.
			OperationContext = OperationContext.Current;

			// Initialization runs on a background task, so the constructor returns before InitCore
			// finishes and callers can reach members that are not yet set.
			Task.Factory.StartNew(() =>
			{
				try
				{
					InitCore();
				}
				catch (Exception ex)
				{
					Log(@"WebServiceProvider failed to init", ex, ELogMessageType.Error);
					// The rethrow lands in the unobserved task, so the failure reaches the caller
					// only through the log entry above.
					throw;
				}
			});
		}

		#endregion
	}
}
