/*
 * Service operations for project models, caches, sessions, data loads, scheduler tasks and global
 * objects, all working through the shared _serviceProvider. Nearly every public method first calls
 * CheckStatus with the application types allowed to use it, and only then hands off to
 * SchedulerProvider, DocumentProvider, LoginService or ModelGenerator. The cached-read methods
 * build their result first and then add a long-lived public Cache-Control header to the outgoing
 * response. The bulk data-load methods group identifiers by project and make one scheduler call
 * per project, each with a token scoped to that project.
 */
namespace WcfDataService
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.ServiceModel;
  using System.ServiceModel.Activation;
  using System.ServiceModel.Web;
  using System.Web;
  using IxbeDor.Insight.Common;
  using IxbeDor.Insight.Common.RepositoryInterfaces;
  using IxbeDor.Insight.DataDefs;
  using IxbeDor.Insight.DataDefs.Adapter;
  using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
  using IxbeDor.Insight.DataDefs.AuthenticationCore;
  using IxbeDor.Insight.DataDefs.DataService;
  using IxbeDor.Insight.DataDefs.Document;
  using IxbeDor.Insight.DataDefs.DocumentModels;
  using IxbeDor.Insight.DataDefs.EngineStorageSchema;
  using IxbeDor.Insight.DataDefs.HtmlDataService;
  using IxbeDor.Insight.DataDefs.Project;
  using IxbeDor.Insight.DataService.Code;
  using IxbeDor.Insight.DataService.Code.Mobile;
  using IxbeDor.Insight.DBCore;
  using IxbeDor.Insight.InsightDataBaseManager;
  using log4net;
  using WcfDataService.Code;
  using Project = IxbeDor.Insight.DataDefs.Project;

  public partial class HtmlDataService : IHtmlDataService
  {
    /// <summary>
    /// Only OlapExcel callers pass. The export text is written straight to the HTTP response
    /// through HttpResponceHelprer instead of being returned, and the token carries only the
    /// session id.
    /// </summary>
    public void ExportTest(Guid sessionId, Guid testId)
    {
      this._serviceProvider.CheckStatus(new ComponentToken(sessionId), new EApplicationType[1]{ EApplicationType.OlapExcel});
      HttpResponceHelprer.WriteText(TestProvider.Instance.ExportTestResults(testId), true);
    }

    /// <summary>
    /// The status check runs first, so a rejected token throws before ClearCache on the provider is
    /// reached.
    /// </summary>
    public void ClearCache(ComponentToken token)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.OlapExcel});
      this._serviceProvider.ClearCache(token);
    }

    /// <summary>
    /// Resolves the session and the project holder from the token and builds the mobile project
    /// model. LoadCachedProjectModel uses the same generator but also adds cache headers.
    /// </summary>
    public ProjectModel LoadProjectModel(ComponentToken token)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[2]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Builder
      });
      Session session = this._serviceProvider.GetSession(token.SessionId);
      ProjectStorageHolder projectHolder = this._serviceProvider.GetProjectHolder(token);
      return ModelGenerator.GetMobileProject(session, projectHolder);
    }

    /// <summary>
    /// Returns two tick counts as decimal strings, both taken from the per-document modification
    /// times of the token's project.
    /// </summary>
    public ProjectChangeTimes LoadProjectChangeTimes(ComponentToken token)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[3]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Builder,
        EApplicationType.Admin
      });
      // After the application-type check, the session itself is validated before any project data
      // is read.
      this._serviceProvider.CheckSession(token);
      SerializableDictionary<string, DateTime> modificationTimeForDocuments = this._serviceProvider.GetProjectHolder(token).Work.GetLastModificationTimeForDocuments();
      ProjectChangeTimes projectChangeTimes = new ProjectChangeTimes();
      // Project change time is the newest document time excluding the "View" entry, as a tick
      // count; an empty map falls back to the current time. Example: entries Report at 100 ticks
      // and View at 200 give 100. If "View" is the only entry, it also falls back to the current
      // time.
      long lastProjectChangeTime = ((IEnumerable<KeyValuePair<string, DateTime>>) modificationTimeForDocuments).Any<KeyValuePair<string, DateTime>>((Func<KeyValuePair<string, DateTime>, bool>) (pair => pair.Key != "View")) ? ((IEnumerable<KeyValuePair<string, DateTime>>) modificationTimeForDocuments).Where<KeyValuePair<string, DateTime>>((Func<KeyValuePair<string, DateTime>, bool>) (pair => pair.Key != "View")).Max<KeyValuePair<string, DateTime>>((Func<KeyValuePair<string, DateTime>, long>) (pair => pair.Value.Ticks)) : DateTime.Now.Ticks;
      // Unlike the project time, the component time includes the "View" entry. With Report at 100
      // ticks and View at 200, this gives 200 while the project time is 100. An empty map gives
      // the current time, so two calls in a row return different values.
      long lastComponentChangeTime = modificationTimeForDocuments.Count > 0 ? ((IEnumerable<KeyValuePair<string, DateTime>>) modificationTimeForDocuments).Max<KeyValuePair<string, DateTime>>((Func<KeyValuePair<string, DateTime>, long>) (pair => pair.Value.Ticks)) : DateTime.Now.Ticks;
      projectChangeTimes.LastProjectChangeTime = lastProjectChangeTime.ToString();
      projectChangeTimes.LastComponentChangeTime = lastComponentChangeTime.ToString();
      return projectChangeTimes;
    }

    public void CheckSession(ComponentToken token)
    {
      // Admin sessions skip the status check with an empty type list. All other types go
      // through CheckStatus before the session check.
      if (this._serviceProvider.GetSession(token.SessionId).ApplicationType != EApplicationType.Admin)
        this._serviceProvider.CheckStatus(token, new EApplicationType[0]);
      this._serviceProvider.CheckSession(token);
    }

    /// <summary>
    /// GetDatabaseSizeInternal is passed as a callback, so the login service can ask for database
    /// sizes while building the dashboard. The tenant is resolved through GetTenantId from the
    /// session and the optional tenantId.
    /// </summary>
    public AdminDashboardData GetAdminDashboardData(Guid sessionId, string tenantId = null)
    {
      ComponentToken token = new ComponentToken(sessionId);
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Admin});
      return this._serviceProvider.LoginService.GetAdminDashboardData(token, this._serviceProvider.GetSession(token.SessionId), new Func<ComponentToken, ConnectionInformation, long>(this.GetDatabaseSizeInternal), this.GetTenantId(sessionId, tenantId));
    }

    /// <summary>
    /// Returns without doing anything when there is no WCF web operation context, so calls made
    /// outside a web request still work.
    /// </summary>
    private void AddCacheHeaders()
    {
      if (WebOperationContext.Current == null)
        return;
      // max-age is in seconds, and "public" allows shared caches as well as the client to keep the
      // response.
      WebOperationContext.Current.OutgoingResponse.Headers.Add("Cache-Control", "public, max-age=9999793");
    }

    /// <summary>
    /// Only Olap or Builder sessions pass. The viewer model is built from the HtmlParameter fields,
    /// and cache headers are added only after it succeeds, so a failed call never sends them.
    /// </summary>
    public ViewerModel GetCachedModel(Guid sessionId, string userId, string ticks, string locale, string version, string viewType, string isPrint, string bookmarkId, string reportId, string themeId, string tenantId)
    {
      Session session = this._serviceProvider.GetSession(sessionId);
      this._serviceProvider.CheckStatus(new ComponentToken(session.Id), new EApplicationType[2]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Builder
      });
      // IsPrint is true only for the exact lowercase string "true". "True" or "1" give false.
      ViewerModel viewerModel = this._serviceProvider.GetViewerModel(session.Id, new HtmlParameter()
      {
        BookmarkId = bookmarkId,
        IsPrint = isPrint == "true",
        ViewType = viewType,
        ReportId = reportId,
        ThemeId = themeId
      });
      this.AddCacheHeaders();
      return viewerModel;
    }

    /// <summary>
    /// projectId is parsed with new Guid, so a malformed string throws FormatException before
    /// CheckStatus runs, and a null one throws ArgumentNullException.
    /// </summary>
    public ProjectModel LoadCachedProjectModel(Guid sessionId, string userId, string ticks, string globalModelTicks, string locale, string version, string projectId)
    {
      Session session = this._serviceProvider.GetSession(sessionId);
      this._serviceProvider.CheckStatus(new ComponentToken(session.Id, new Guid(projectId)), new EApplicationType[2]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Builder
      });
      // A second token with the same session and project is built to fetch the holder that was
      // just checked.
      ProjectStorageHolder projectHolder = this._serviceProvider.GetProjectHolder(new ComponentToken(session.Id, new Guid(projectId)));
      ProjectModel mobileProject = ModelGenerator.GetMobileProject(session, projectHolder);
      this.AddCacheHeaders();
      return mobileProject;
    }

    /// <summary>
    /// The token uses Guid.Empty as project, so the check is not tied to any project. The method
    /// returns what RemoveConnections yields for the session's user.
    /// </summary>
    public User GetUser(Guid sessionId)
    {
      Session session = this._serviceProvider.GetSession(sessionId);
      this._serviceProvider.CheckStatus(new ComponentToken(session.Id, Guid.Empty), new EApplicationType[3]
      {
        EApplicationType.Admin,
        EApplicationType.Builder,
        EApplicationType.OlapExcel
      });
      return session.User.RemoveConnections();
    }

    /// <summary>
    /// The storage is chosen by the session user and the raw tenantId, which may be null. The
    /// result is the storage's LastChangedTime as a tick string, sent with cache headers.
    /// </summary>
    public string LoadModelChangeTime(Guid sessionId, string tenantId = null)
    {
      this._serviceProvider.CheckStatus(new ComponentToken(sessionId), new EApplicationType[4]
      {
        EApplicationType.Admin,
        EApplicationType.OlapExcel,
        EApplicationType.Builder,
        EApplicationType.Scheduler
      });
      Session session = this._serviceProvider.GetSession(sessionId);
      IDocumentStorage storage = this._serviceProvider.LoginService.GetStorage(session.User, tenantId);
      this.AddCacheHeaders();
      return storage.LastChangedTime.Ticks.ToString();
    }

    /// <summary>
    /// The repository for the token is wrapped in a StorageContext, and the check runs against that
    /// context.
    /// </summary>
    public CheckResponse CheckDocumentBeforeSave(ComponentToken token, IIdentifiable doc)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.OlapExcel});
      IDocumentStorage repository = this._serviceProvider.DocumentProvider.GetRepository(token);
      return this._serviceProvider.DocumentProvider.CheckDocumentBeforeSave(token, doc, new StorageContext(repository));
    }

    /// <summary>
    /// The debug entries bracket the call. The finally block writes the end entry even when
    /// CheckStatus or the save throws.
    /// </summary>
    public SaveDocumentResponce UpdateTableAndSave(ComponentToken token, List<TableUpdater> updates, IIdentifiable doc)
    {
      HtmlDataService.Logger.Debug((object) "Begin UpdateTableAndSave");
      try
      {
        this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.OlapExcel});
        HtmlDataService.Logger.Debug((object) "End check status");
        return this._serviceProvider.DocumentProvider.UpdateTablesAndSave(token, updates, doc, true);
      }
      finally
      {
        HtmlDataService.Logger.Debug((object) "End UpdateTableAndSave");
      }
    }

    /// <summary>
    /// Olap, Builder and Loader sessions may start a load. The scheduler decides from the token and
    /// the parameter what runs.
    /// </summary>
    public DataLoadInfo StartDataLoad(ComponentToken token, DataLoadParameter parameter)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[3]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Builder,
        EApplicationType.Loader
      });
      return this._serviceProvider.SchedulerProvider.StartDataLoad(token, parameter);
    }

    /// <summary>
    /// The single load id is wrapped in a one-element array and stopped under the caller's token,
    /// that is, in the token's own project.
    /// </summary>
    public void StopDataLoad(ComponentToken token, Guid parameter)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[3]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Builder,
        EApplicationType.Loader
      });
      this._serviceProvider.SchedulerProvider.StopDataLoad(token, new Guid[1]{ parameter });
    }

    /// <summary>
    /// Only Loader sessions pass, unlike the single-id StopDataLoad. Identifiers are grouped by
    /// ProjectId. Example: (P1,A), (P2,B), (P1,C) become P1:[A,C] and P2:[B], giving two
    /// StopDataLoad calls with tokens (session,P1) and (session,P2). An empty array makes no calls,
    /// and a repeated id stays repeated in its project's list.
    /// </summary>
    public void StopDataLoads(ComponentToken token, DataLoadIdentifier[] parameters)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Loader});
      Dictionary<Guid, List<Guid>> dict = new Dictionary<Guid, List<Guid>>();
      ((IEnumerable<DataLoadIdentifier>) parameters).ForEach<DataLoadIdentifier>((Action<DataLoadIdentifier>) (parameter =>
      {
        if (!dict.ContainsKey(parameter.ProjectId))
          dict.Add(parameter.ProjectId, new List<Guid>());
        dict[parameter.ProjectId].Add(parameter.DataLoadId);
      }));
      ((IEnumerable<KeyValuePair<Guid, List<Guid>>>) dict).ForEach<KeyValuePair<Guid, List<Guid>>>((Action<KeyValuePair<Guid, List<Guid>>>) (pair => this._serviceProvider.SchedulerProvider.StopDataLoad(new ComponentToken(token.SessionId, pair.Key), pair.Value.ToArray())));
    }

    /// <summary>
    /// Uses the same grouping by project as StopDataLoads, but calls UnCancelDataLoad once per
    /// project with a token scoped to that project.
    /// </summary>
    public void UnCancelDataLoads(ComponentToken token, DataLoadIdentifier[] parameters)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Loader});
      Dictionary<Guid, List<Guid>> dict = new Dictionary<Guid, List<Guid>>();
      ((IEnumerable<DataLoadIdentifier>) parameters).ForEach<DataLoadIdentifier>((Action<DataLoadIdentifier>) (parameter =>
      {
        if (!dict.ContainsKey(parameter.ProjectId))
          dict.Add(parameter.ProjectId, new List<Guid>());
        dict[parameter.ProjectId].Add(parameter.DataLoadId);
      }));
      ((IEnumerable<KeyValuePair<Guid, List<Guid>>>) dict).ForEach<KeyValuePair<Guid, List<Guid>>>((Action<KeyValuePair<Guid, List<Guid>>>) (pair => this._serviceProvider.SchedulerProvider.UnCancelDataLoad(new ComponentToken(token.SessionId, pair.Key), pair.Value.ToArray())));
    }

    public DataLoadInfoContainer CheckDataLoad(ComponentToken token)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[3]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Loader,
        EApplicationType.Builder
      });
      return this._serviceProvider.SchedulerProvider.CheckDataLoad(token);
    }

    /// <summary>
    /// isExclude is passed on unchanged to the provider, which decides how the planId is used.
    /// </summary>
    public void ClearDataLoadLog(ComponentToken token, Guid planId, bool isExclude = false)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[3]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Builder,
        EApplicationType.Loader
      });
      this._serviceProvider.ClearDataLoadLog(token, planId, isExclude);
    }

    /// <summary>
    /// Runs in two passes. The first checks write permission on each document's category. The
    /// second changes the dimension id in each document and merges the results. Because of this
    /// order, a denied document throws before any document is changed. An empty documentIds array
    /// returns Success with empty results.
    /// </summary>
    public ChangeDimensionIdResult ChangeDimensionIds(ComponentToken token, Guid[] documentIds, string oldId, string newId)
    {
      DocumentProvider documentProvider = this._serviceProvider.DocumentProvider;
      foreach (Guid id in documentIds)
      {
        // Each document's container is fetched here only to read its Category for the permission
        // check.
        string category = documentProvider.GetContainerById(token, id).Category;
        this._serviceProvider.CheckStatus(token, (string) null, category, EOpeartionType.Write, new EApplicationType[1]{ EApplicationType.OlapExcel});
      }
      ChangeDimensionIdResult result = new ChangeDimensionIdResult();
      result.ModifiedDocumentId = new List<Guid>();
      // Starts as empty arrays so that Union has a base.
      result.ChangedDocuments = new DocumentReferenceBase[0];
      result.OldDocuments = new DocumentBase[0];
      foreach (Guid id in documentIds)
      {
        // The full document is loaded, with an empty string and an empty array as arguments, and
        // turned into a reference for ChangeDimensionId.
        DocumentReferenceBase documentReference = CreateDocumentReference.FromDocument((IIdentifiable) documentProvider.LoadDocument(token, id, "", new string[0]));
        ChangeDimensionIdResult dimensionIdResult = documentProvider.ChangeDimensionId(token, documentReference, oldId, newId);
        // At the first failure, that document's result is returned as is. The results merged from
        // earlier documents are not returned.
        if (!dimensionIdResult.Success)
          return dimensionIdResult;
        // Union drops duplicates by the element type's equality, so a document changed through
        // several inputs appears only once.
        result.ChangedDocuments = ((IEnumerable<DocumentReferenceBase>) result.ChangedDocuments).Union<DocumentReferenceBase>((IEnumerable<DocumentReferenceBase>) dimensionIdResult.ChangedDocuments).ToArray<DocumentReferenceBase>();
        result.OldDocuments = ((IEnumerable<DocumentBase>) result.OldDocuments).Union<DocumentBase>((IEnumerable<DocumentBase>) dimensionIdResult.OldDocuments).ToArray<DocumentBase>();
        // Unlike the two arrays, ModifiedDocumentId is appended with AddRange, so duplicate ids
        // are kept.
        result.ModifiedDocumentId.AddRange((IEnumerable<Guid>) dimensionIdResult.ModifiedDocumentId);
      }
      result.Success = true;
      return result;
    }

    /// <summary>
    /// The plans are copied into a new List&lt;IIdentifiable&gt; because the scheduler takes the
    /// general identifiable type.
    /// </summary>
    public SchedulePlanResponce ScheduleExecutionPlan(ComponentToken token, List<ExecutionPlan> plans)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[3]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Admin,
        EApplicationType.Loader
      });
      return this._serviceProvider.SchedulerProvider.ScheduleExecutionPlan(token, new List<IIdentifiable>((IEnumerable<IIdentifiable>) plans));
    }

    /// <summary>
    /// When the database version check fails, an empty list is returned without reading any tasks.
    /// </summary>
    public List<TaskItem> GetScheduledTasks(ComponentToken token, DateTime from, DateTime to)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Loader});
      if (!this._serviceProvider.DocumentProvider.CheckDatabaseVersion(token))
        return new List<TaskItem>();
      // Scheduled tasks are read for the current user, and manual tasks in the same date range are
      // then appended.
      List<TaskItem> collection = this._serviceProvider.SchedulerProvider.ReadScheduledTasks(token, this._serviceProvider.GetCurrentUser(token), new DateTime?(from), new DateTime?(to));
      collection.AddRange((IEnumerable<TaskItem>) this._serviceProvider.SchedulerProvider.ReadManualTasks(token, new DateTime?(from), new DateTime?(to)));
      // The merged list is sorted by ExecutedTime, earliest first. OrderBy is stable, so tasks
      // with equal times keep their read order.
      return collection.OrderBy<TaskItem, DateTime>((Func<TaskItem, DateTime>) (t => t.ExecutedTime)).ToList<TaskItem>();
    }

    public List<DataLoadInfo> GetDataLoadInfo(ComponentToken token, TaskItem task)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Loader});
      // The query uses the task's own SessionId as a one-element array, not the caller's session.
      return this._serviceProvider.SchedulerProvider.GetDataLoadInfo(token, new Guid[1]
      {
        task.SessionId
      }, task);
    }

    public List<ExecutionInfo> GetDataLoadDetails(ComponentToken token, TaskItem item)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Loader});
      return this._serviceProvider.SchedulerProvider.GetDataLoadDetails(token, item);
    }

    public void StartService(ComponentToken token)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Loader});
      // Loader-only. Sends Start to the scheduler service. StopService and RestartService differ
      // only in the action they send.
      this._serviceProvider.SchedulerProvider.Restart(token, SchedulerServiceAction.Start);
    }

    public void StopService(ComponentToken token)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Loader});
      this._serviceProvider.SchedulerProvider.Restart(token, SchedulerServiceAction.Stop);
    }

    public void RestartService(ComponentToken token)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Loader});
      // The restart is requested with SchedulerServiceAction.Reset.
      this._serviceProvider.SchedulerProvider.Restart(token, SchedulerServiceAction.Reset);
    }

    public List<LogItem> GetLogFromScheduler(ComponentToken token)
    {
      this._serviceProvider.CheckStatus(token, new EApplicationType[1]{ EApplicationType.Loader});
      return this._serviceProvider.SchedulerProvider.GetSchedulerLog(token);
    }

    /// <summary>
    /// Read permission is checked with objectType as the category and the raw tenantId. The fetch
    /// then uses the tenant resolved by GetTenantId.
    /// </summary>
    public InsightObject GetGlobalObject(Guid sessionId, string objectType, Guid id, string tenantId = null)
    {
      this._serviceProvider.CheckStatus(new ComponentToken(sessionId), tenantId, objectType, EOpeartionType.Read, new EApplicationType[3]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Admin,
        EApplicationType.Builder
      });
      return this._serviceProvider.LoginService.GetObject(sessionId, objectType, id, this.GetTenantId(sessionId, tenantId));
    }

    public List<InsightObject> GetAllGlobalObjects(Guid sessionId, List<string> objectTypes, string tenantId = null)
    {
      this._serviceProvider.CheckStatus(new ComponentToken(sessionId), tenantId, (IEnumerable<string>) objectTypes, EOpeartionType.Read, new EApplicationType[3]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Admin,
        EApplicationType.Builder
      });
      // The raw tenantId is passed to GetAllObjects along with a true flag, without GetTenantId
      // resolving it.
      return this._serviceProvider.LoginService.GetAllObjects(sessionId, (IEnumerable<string>) objectTypes, tenantId, true);
    }

    public void SaveGlobalObject(Guid sessionId, InsightObject obj, string tenantId = null)
    {
      // The category comes from the object itself and is used for the write-permission check.
      string category = DocumentHandler.GetCategory((IIdentifiable) obj);
      this._serviceProvider.CheckStatus(new ComponentToken(sessionId), tenantId, category, EOpeartionType.Write, new EApplicationType[4]
      {
        EApplicationType.OlapExcel,
        EApplicationType.Admin,
        EApplicationType.Builder,
        EApplicationType.Scheduler
      });
      // In multi-tenant mode, "ExternalProgram" objects are saved through TenantAdminProvider with
      // a null tenant string. All other saves wrap the object in a one-item list for
      // SaveGlobalObjects with the resolved tenant.
      if (this._serviceProvider.LoginService.IsMultiTenantMode && category == "ExternalProgram")
      {
        ComponentToken token = new ComponentToken(sessionId);
        this._serviceProvider.LoginService.TenantAdminProvider.SaveDocument(token, obj, this._serviceProvider.GetCurrentUser(token), (string) null);
      }
      else
        this.SaveGlobalObjects(sessionId, new List<InsightObject>()
      {
        obj
      }, this.GetTenantId(sessionId, tenantId));
    }
  }
}
