/*
 * Most operations first call CheckStatus on the shared WebServiceProvider with a ComponentToken
 * and the client application types allowed for that call, then hand the request to one of the
 * provider's sub-services. Chart, map and grid requests also call CheckLogOptions and then read
 * from CommonDataProvider. Snapshot, download and documentation calls return nothing and write
 * their payload straight into the HTTP response through HttpResponceHelprer. Password changes go
 * to the login service first and then to the scheduler and the file processor. View loading adds
 * the view's folder path and a localized copy of the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataService.Code.InsightService;
using IxbeDor.Insight.InsightDataBaseManager;
using log4net;
using WcfDataService.Code;
using WcfDataService.Code.DebugHelpers;
using Session = IxbeDor.Insight.InsightDataBaseManager.Session;

namespace WcfDataService
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, IncludeExceptionDetailInFaults = true)]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	public partial class HtmlDataService : IHtmlDataService
	{
		/// <summary>
		/// Set from WebServiceProvider.Instance, so every per-call instance of this service works
		/// against the same provider object and its sub-services.
		/// </summary>
		private readonly WebServiceProvider _serviceProvider;

		public HtmlDataService()
		{
			_serviceProvider = WebServiceProvider.Instance;
		}

		[OperationLogger]
		public ComponentData GetData(ComponentToken token, DataRequestConfiguration configuration)
		{
			// GetData also accepts WPF clients, while the other chart and map calls accept only
			// Silverlight and Html.
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html,
				EApplicationType.WPF);

			// Runs after the status check and before any data is read, with the same configuration
			// object that is then passed to the data provider.
			CheckLogOptions(token, configuration);

			return _serviceProvider.CommonDataProvider.GetComponentData(token, configuration);
		}

		[OperationLogger]
		public MapData GetMapData(ComponentToken token, MapParameter parameter)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);

			CheckLogOptions(token, parameter);

			return _serviceProvider.CommonDataProvider.GetMapData(token, parameter);
		}

		[OperationLogger]
		public SwimlaneChartData GetSwimlaneData(ComponentToken token, ProcessConfiguration configuration)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);

			CheckLogOptions(token, configuration);

			return _serviceProvider.CommonDataProvider.GetSwimlaneData(token, configuration);
		}

		[OperationLogger]
		public TrellisSwimlaneChartData GetTrellisSwimlaneData(ComponentToken token, ProcessConfiguration configuration)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);

			CheckLogOptions(token, configuration);

			return _serviceProvider.CommonDataProvider.GetTrellisSwimlaneData(token, configuration);
		}

		[OperationLogger]
		public ProcessChartData GetProcessChartData(ComponentToken token, ProcessConfiguration configuration)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);

			CheckLogOptions(token, configuration);

			return _serviceProvider.CommonDataProvider.GetProcessChartData(token, configuration);
		}

		[OperationLogger]
		public TrellisProcessChartData GetTrellisProcessChartData(ComponentToken token, ProcessConfiguration configuration)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);

			CheckLogOptions(token, configuration);

			return _serviceProvider.CommonDataProvider.GetTrellisProcessChartData(token, configuration);
		}

		[OperationLogger]
		public ComponentData GetProcessGridData(ComponentToken token, ProcessConfiguration configuration)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);

			CheckLogOptions(token, configuration);
			// Uses the same order as the chart calls: status check, then CheckLogOptions, then the
			// provider call.
			return _serviceProvider.CommonDataProvider.GetProcessGridData(token, configuration);
		}

		[OperationLogger]
		public ComponentData GetRecordDimensionData(ComponentToken token, RecordDimensionConfiguration configuration)
		{
			// Only Silverlight is allowed here, and there is no CheckLogOptions step, although the
			// same GetComponentData call as GetData serves the request.
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight);
			return _serviceProvider.CommonDataProvider.GetComponentData(token, configuration);
		}

		[OperationLogger]
		public string GetRModelScript(ComponentToken token, Guid modelId, DateTimeRange dateTimeRange)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight);

			// The project is resolved from the token's project and session ids before the script
			// is built.
			Project project = _serviceProvider.GetProject(token.ProjectId, token.SessionId);

			try
			{
				return _serviceProvider.DataProcessingService.GetRModelScript(project, modelId, dateTimeRange);
			}
			catch (InvalidOperationException e)
			{
				// Only InvalidOperationException is caught. It is logged and its message is
				// returned in place of the script, so the caller receives error text through the
				// same string result; any other exception type propagates.
				_serviceProvider.DataProcessingService.Log.PrintException(e);
				return e.Message;
			}
		}

		[OperationLogger]
		public void GenerateRModel(ComponentToken token, Guid modelId, DateTimeRange dateTimeRange)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight);

			// Project, session and document repository are all resolved from the same token, and
			// the session's user is passed on to GenerateRModel.
			Project project = _serviceProvider.GetProject(token.ProjectId, token.SessionId);
			Session session = _serviceProvider.GetSession(token.SessionId);
			IDocumentStorage repository = _serviceProvider.DocumentProvider.GetRepository(token);

			_serviceProvider.DataProcessingService.GenerateRModel(project, repository, modelId, dateTimeRange, session.User);
		}

		[OperationLogger]
		public ViewerModel GetViewerModel(Guid sessionId, HtmlParameter parameter)
		{
			// Only a session id is available here, so a token is built from it alone and checked
			// for Html or Silverlight clients.
			_serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Html, EApplicationType.Silverlight);

			return _serviceProvider.GetViewerModel(sessionId, parameter);
		}

		[OperationLogger]
		public void LoadDerivedFieldExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory,
			Guid documentId, string sourceAlias, string fieldId)
		{
			_serviceProvider.CheckStatus(new ComponentToken(sessionId, projectId), EApplicationType.Silverlight);

			// The snapshot returned by SnapshotClient is written to the response as an image
			// rather than returned, which is why this operation is void.
			HttpResponceHelprer.WriteImage(_serviceProvider.SnapshotClient.LoadDerivedFieldExpressionSnapshot(sessionId, projectId,
				documentCategory, documentId, sourceAlias, fieldId));
		}

		[OperationLogger]
		public void LoadMetricExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId)
		{
			_serviceProvider.CheckStatus(new ComponentToken(sessionId, projectId), EApplicationType.Silverlight);

			HttpResponceHelprer.WriteImage(_serviceProvider.SnapshotClient.LoadMetricExpressionSnapshot(sessionId, projectId,
				documentCategory, documentId));
		}

		[OperationLogger]
		public void LoadProcessSchemeSnapshot(Guid sessionId, Guid projectId, Guid documentId)
		{
			_serviceProvider.CheckStatus(new ComponentToken(sessionId, projectId), EApplicationType.Silverlight);

			HttpResponceHelprer.WriteImage(_serviceProvider.SnapshotClient.LoadProcessSchemeSnapshot(sessionId, projectId,
				documentId));
		}

		[OperationLogger]
		public void LoadDocumentationViewSnapshot(Guid sessionId, Guid viewId, Guid projectId, int width, int height)
		{
			_serviceProvider.CheckStatus(new ComponentToken(sessionId, projectId), EApplicationType.Silverlight);

			HttpResponceHelprer.WriteImage(_serviceProvider.SnapshotClient.LoadDocumentationViewSnapshot(sessionId, viewId, projectId,
				width, height));
		}

		[OperationLogger]
		public string Login(LoginParameter loginParameter)
		{
			// Login parameters are tagged as coming from MobileApp, and each key/value pair from
			// the request becomes a single-element value list under its key.
			var par = new ParametersDictionary(EApplicationType.MobileApp);

			foreach (MobilePair item in loginParameter.Parameters)
				par.Dictionary.Add(item.Key, new List<string>
				{
					item.Value
				});

			User user;
			// The User returned through the out parameter is not used; only the string form of the
			// Login result goes back to the client.
			return _serviceProvider.Login(par, out user)
				.ToString();
		}

		public void ChangePassword(Guid sessionId, string oldPassword, string newPassword)
		{
			// There is no CheckStatus call here; the session is looked up directly from the id.
			var session = _serviceProvider.GetSession(sessionId);

			Tuple<InsightUser, string> insightUserPwdSaltTuple;
			try
			{
				// The login service's change must succeed before anything else runs; its result
				// supplies the user and the extra string that are forwarded to the other stores.
				insightUserPwdSaltTuple = _serviceProvider.LoginService.ChangePassword(session.User.ID, session.TenantId,
					session.User.Login, oldPassword, newPassword, session.Id);
			}
			catch (Exception ex)
			{
				// A ChangePasswordFail event is logged under an AdministratorUser with an empty
				// session id, and the exception is rethrown, so the scheduler and file processor
				// are never asked to change anything.
				_serviceProvider.LoginService.AddInsightLog(Guid.Empty, session.TenantId, new InsightLogRecord(new AdministratorUser(),
						InsightLogRecord.EventType.ChangePasswordFail, new ParametersDictionary(session.ApplicationType), false), true);
				Logger.Error($"Could not change password for the user '{session?.User?.Login}", ex);
				throw;
			}

			// Each tuple holds the user, the new plain password, the second value from the login
			// service result, and the user's login name.
			var userPwdSaltList = new List<Tuple<InsightUser, string, string, string>>
			{
				Tuple.Create(insightUserPwdSaltTuple.Item1, newPassword, insightUserPwdSaltTuple.Item2, session.User.Login)
			};

			try
			{
				// Failures in the scheduler are only logged. The password has already changed in
				// the login service at this point, so the two can disagree without the caller
				// being told.
				_serviceProvider.SchedulerProvider.ChangePassword(sessionId, userPwdSaltList);
			}
			catch (Exception ex)
			{
				Logger.Error($"Could not change password in the scheduler for the user '{session?.User?.Login}", ex);
			}

			try
			{
				// Failures in the file processor are also only logged, for the same reason, and
				// the method still returns normally.
				_serviceProvider.ChangeFileProcessorPassword(sessionId, userPwdSaltList);
			}
			catch (Exception ex)
			{
				Logger.Error($"Could not change File Processor password for user '{session?.User?.Login}", ex);
			}
		}

		#region User specific Report handling

		public List<ReportSubscription> GetUserReportSubscriptions(ComponentToken token)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);

			return _serviceProvider.GetUserReportSubscriptions(token);
		}

		public void SaveUserReportSubscription(ComponentToken token, Guid reportId, List<string> emails)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);

			_serviceProvider.SaveUserReportSubscription(token, reportId, emails);
		}

		#endregion

		#region Bookmark handling

		public string SaveBookmark(ComponentToken token, BookmarkDocument document, DashboardSnapshot snapshot, bool temporary)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);

			return _serviceProvider.SaveBookmark(token, document, snapshot, temporary);
		}

		#endregion

		public Guid PrintReport(ComponentToken token, Guid reportId, Report report, ViewComponent viewComponent,
			Guid bookmarkId, List<string> urlParameters)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);
			// The third argument is passed as null and reportId goes last, so the provider's
			// parameter order differs from this method's.
			return _serviceProvider.PrintReport(token, report, null, viewComponent, bookmarkId, urlParameters, reportId);
		}

		public Guid ExportToExcel(ComponentToken token, BaseComponent component,
			List<GroupFilter> globalFilters, Guid[] parentIds)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);
			return _serviceProvider.ExportToExcel(token, component, globalFilters, parentIds);
		}

		public Guid ExtractToFormattedExcel(ComponentToken token, Guid reportId, Report report, ViewComponent viewComponent,
		  GridPrintSettings gridPrintSettings, bool sendByEmail, List<string> emails)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);
			return _serviceProvider.ExtractToFormattedExcel(token, viewComponent,
				gridPrintSettings, reportId, report, sendByEmail, emails);
		}

		public void DownloadFile(Guid sessionId, Guid fileId)
		{
			// Downloads allow the widest set of client types, including Mobile and OData. The temp
			// file's bytes are written directly to the response.
			_serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Mobile, EApplicationType.Silverlight,
				EApplicationType.WPF, EApplicationType.Html, EApplicationType.OData);

			HttpResponceHelprer.WriteData(_serviceProvider.GetTempFileData(sessionId, fileId));
		}

		public void GetDocumentation(Guid sessionId, Guid projectId, bool html)
		{
			_serviceProvider.CheckStatus(new ComponentToken(sessionId, projectId), EApplicationType.Silverlight);

			// The documentation is generated through ServiceProvider.Instance rather than the
			// _serviceProvider field. The html flag is given to both the generator and the
			// response writer.
			HttpResponceHelprer.WriteText(Code.HtmlReport.DocumentsReportGenerator.GetDocumentation(ServiceProvider.Instance, new ComponentToken(sessionId, projectId), html), html);
		}

		public ViewData LoadCachedView(Guid sessionId, string userId, string ticks, string globalModelTicks, string locale, string version, string projectId, string componentId, string componentName,
			bool loadView)
		{
			// The session is fetched before the status check so that the token can be built from
			// session.Id. projectId is parsed with new Guid, so a malformed string throws before
			// any check is made.
			var session = _serviceProvider.GetSession(sessionId);

			_serviceProvider.CheckStatus(new ComponentToken(session.Id, new Guid(projectId)), EApplicationType.Silverlight, EApplicationType.Html);

			// addToLog is false here, so loading a view from this endpoint does not add a log
			// entry. Clients report the outcome separately through LogLoadedView.
			var result = LoadView(session, new Guid(projectId), componentId, componentName, addToLog:false);

			// Cache headers are added only after the view loads; if LoadView throws, no headers
			// are added.
			AddCacheHeaders();

			return result;
		}

		public void LogLoadedView(ComponentToken token, string componentId, string componentName,
			bool isSuccess)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html, EApplicationType.WPF);

			var session = _serviceProvider.GetSession(token.SessionId);

			// Records only the ViewDisplayed event with the client-reported success flag.
			_serviceProvider.LoginService.AddInsightLog(token.SessionId, session.TenantId, 
				new InsightLogRecord(session.User, InsightLogRecord.EventType.ViewDisplayed, token.ProjectId.ToString(), componentName, new ParametersDictionary(session.ApplicationType), isSuccess), false);
		}

		/// <summary>
		/// Shared by both public LoadView entry points. It resolves the view, builds its folder
		/// path and returns a localized copy of the component.
		/// </summary>
		private ViewData LoadView(Session session, Guid projectId, string componentId,
			string componentName, bool addToLog = true)
		{
			ComponentToken token = new ComponentToken(session.Id, projectId);
			ViewComponent view;

			try
			{
				view = _serviceProvider.LoadView(token, new Guid(componentId), componentName, addToLog: addToLog); // there can be a view that is a table of contents
			}
			catch (Exception ex)
			{
				// Every failure in the provider's LoadView, including a malformed componentId
				// Guid, reaches the caller as ViewNotFoundException with the original message and
				// inner exception.
				throw new ViewNotFoundException(ex.Message, ex);
			}

			string folderName = string.Empty;
			// The folder path is looked up only for a non-null view, and only the first result is
			// read because exactly one item is requested. A path such as "Sales\Monthly" comes
			// from the folders Sales and Monthly; with a null view the name stays empty.
			if (view != null)
				folderName = string.Join("\\", _serviceProvider.GetDocumentFolders(token, new List<DocumentItem>
				{
					new DocumentItem
					{
						Category = "View",
						Id = view.Id
					}
				})[0].Folders);

			// The project holder supplies the localization tables that are used with the session
			// user to translate the component.
			ProjectStorageHolder projectHolder = _serviceProvider.GetProjectHolder(token);

			return new ViewData
			{
				Component = ComponentLocalizationHelper.TranslateComponent(view, projectHolder.LocalizationTables, session.User),
				FullComponentName = folderName
			};
		}

		[OperationLogger]
		public ViewData LoadView(ComponentToken token, string componentId, string componentName,
			bool loadView)
		{
			_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);
			Session session = _serviceProvider.GetSession(token.SessionId);

			// The addToLog default of true applies here, unlike the cached variant.
			return LoadView(session, token.ProjectId, componentId, componentName);
		}

		public List<DynamicMenuResult> GetDynamicItems(Guid sessionId, Guid[] projectIds)
		{
			List<DynamicMenuResult> result = new List<DynamicMenuResult>();
			// Each project is checked and processed on its own, and an empty projectIds array
			// yields an empty list.
			foreach (Guid projectId in projectIds)
			{
				ComponentToken token = new ComponentToken(sessionId, projectId);
				_serviceProvider.CheckStatus(token, EApplicationType.Silverlight, EApplicationType.Html);
				Session session = _serviceProvider.GetSession(token.SessionId);
				// This token equals the one checked above; it is used to obtain the project's
				// working storage.
				ProjectStorageHolder projectHolder = _serviceProvider.GetProjectHolder(new ComponentToken(sessionId, projectId));

				Dictionary<Guid, IGrouping<Guid, ViewComponent>> viewFolderByParentId = null;
				// All folders of the working storage are grouped by parent id, so that menu
				// conversion can walk from a parent down to its child folders.
				Dictionary<Guid, IGrouping<Guid, DocumentDescriptor>> folderByParentId = WcfDataService.Code.DocumentsHelper.Folders(projectHolder.Work)
					.GroupBy(descriptor => descriptor.ParentId)
					.ToDictionary(grouping => grouping.Key);
				try
				{
					// Only views for which the user's right check passes are kept, grouped by
					// their parent folder id.
					viewFolderByParentId = projectHolder.Work
						.GetAllDocuments<ViewComponent>().Where(view => session.User.GetRight(projectId, view.Id, view.OwnerId).CheckRight(false))
						.GroupBy(component => component.ParentId)
						.ToDictionary(grouping => grouping.Key);
				}
				catch (Exception ex)
				{
					// If building the view map throws, the error is logged and
					// viewFolderByParentId stays null, so that project is left out of the result
					// instead of the whole call failing.
					Logger.Error(ex);
				}

				if (viewFolderByParentId != null)
				{
					// Menu conversion starts at Guid.Empty, which is passed as the root parent id.
					result.Add(new DynamicMenuResult
					{
						ProjectId = projectId.ToString(),
						Items = ConvertMenuItems(viewFolderByParentId, folderByParentId, session, projectHolder, Guid.Empty).ToArray()
					});
				}
			}

			return result;
		}
	}
}
