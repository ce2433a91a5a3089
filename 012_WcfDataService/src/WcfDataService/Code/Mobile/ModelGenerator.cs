/*
 * Builds the models a web client is given: base, admin, theme manager, viewer and studio models,
 * and a project model for a project. Each instance generator starts from GetBaseModel, which sets
 * the debug flag and user and can add the license. The viewer and studio paths load one batch of
 * global documents through GetGlobalObjects and hand that list to GetViewerModel and
 * GetStudioModel, which pick documents out of it by type. The instance methods all read the
 * session and service provider given to the constructor, and some read the optional HTML parameter
 * for the bookmark, report and view type; GetMobileProject is static and uses only its arguments.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.Olap;
using IxbeDor.Insight.DataDefs.Regression;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage.Repository;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using log4net;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DBCore;
using Exception = System.Exception;

namespace WcfDataService.Code.Mobile
{
    internal class ModelGenerator
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (ModelGenerator));


        private readonly Session _session;
        private readonly HtmlParameter _htmlParameter;
        private readonly ServiceProvider _serviceProvider;

        /// <summary>
        /// htmlParameter may be null; FillComponentStates and GetThemeId both check it before
        /// reading it.
        /// </summary>
        public ModelGenerator(Session session, HtmlParameter htmlParameter, ServiceProvider serviceProvider)
        {
            _session = session;
            _htmlParameter = htmlParameter;
            _serviceProvider = serviceProvider;
        }

        public BaseModel GenerateBaseModel()
        {
            // Passing true makes the base model carry the tenant's license.
            return GetBaseModel(new BaseModel(), true);
        }

        public AdminModel GenerateAdminModel()
        {
            var adminModel = new AdminModel();
            GetBaseModel(adminModel);
            // FirstOrDefault leaves Data null when no such object exists, but First on the next
            // line throws InvalidOperationException when no DashboardSettings document is
            // returned.
            adminModel.Data = _serviceProvider.LoginService.GetAllObjects<InsightAuthenticationData>(_session.Id, true).FirstOrDefault();
            adminModel.DashboardSettings = _serviceProvider.LoginService.GetAllObjects<DashboardSettings>(_session.Id, true).First();
            return adminModel;
        }

        public ThemeManagerModel GenerateThemeManagerModel()
        {
            var themeManagerModel = new ThemeManagerModel();
            GetBaseModel(themeManagerModel);
            themeManagerModel.Data = _serviceProvider.LoginService.GetAllObjects<InsightSettings>(_session.Id, true).FirstOrDefault();
            return themeManagerModel;
        }

        public StudioModel GenerateStudioModel()
        {
            var studioModel = new StudioModel();
            GetBaseModel(studioModel);


            // One fetch serves both the viewer and studio parts, so the global documents are
            // loaded only once per studio model.
            List<InsightObject> objects = GetGlobalObjects();

            GetViewerModel(studioModel, objects);
            GetStudioModel(studioModel, objects);

            return studioModel;
        }

        private List<InsightObject> GetGlobalObjects()
        {
            // Type names of every global document kind that the viewer or studio parts later
            // filter out of the returned list; a kind missing here leaves its model list empty, or
            // makes the First calls on DashboardSettings throw.
            var docTypes = new[]
            {
                typeof (TooltipFormat).Name,
                typeof (MarkerDocument).Name,
                typeof (Role).Name,
                typeof (BookmarkDocument).Name,
                typeof (Filter).Name,
                "Calendar",
                typeof (DashboardSettings).Name,
                typeof (GlobalDriverGroup).Name,
                typeof (Format).Name,
                typeof (DashboardTheme).Name,
                typeof (DateTimeFormat).Name,
                typeof (CustomFont).Name,
                typeof (UserSettings).Name,
                typeof (ExternalProgram).Name
            };
            var objects = _serviceProvider.LoginService.GetAllObjects(_session.Id, docTypes, _session.TenantId, true);

            return objects;
        }

        public ViewerModel GenerateViewerModel()
        {
            var viewerModel = new ViewerModel();
            // Passing false means the viewer model gets no license, unlike the base, admin, theme
            // and studio models.
            GetBaseModel(viewerModel, false);
            return GetViewerModel(viewerModel, GetGlobalObjects());
        }

        private BaseModel GetBaseModel(BaseModel baseModel, bool addPermissions = true)
        {
            // True only when the Debug app setting exists and equals "true" ignoring case, so
            // "True" counts but "1" does not.
            baseModel.IsDebug = ConfigurationManager.AppSettings["Debug"] != null && ConfigurationManager.AppSettings["Debug"].ToLower() == "true";
            baseModel.User = _session.User.RemoveConnections();

            if (addPermissions)
            {
                // The license is read through the static ServiceProvider.Instance, not the
                // provider passed to the constructor.
                baseModel.License = ServiceProvider.Instance.LoginService.LicenseProvider.GetLicense(_session.TenantId);
            }
            return baseModel;
        }

        private ViewerModel GetViewerModel(ViewerModel viewerModel, List<InsightObject> insightObjects)
        {
            viewerModel.InsightMeta = new InsightMetaModel();
            // First throws when the loaded documents contain no DashboardSettings.
            viewerModel.DashboardSettings = insightObjects.OfType<DashboardSettings>().First();
            viewerModel.InsightMeta.Markers = insightObjects.OfType<MarkerDocument>().ToList();
            viewerModel.Bookmarks = insightObjects.OfType<BookmarkDocument>().ToList();

            FillComponentStates(viewerModel);

            // Because && binds tighter than ||, a settings object is kept when the current user
            // owns it, when its visibility is Admins, or when it is visible to Users and one of
            // the user's roles is in VisibleForRoles. viewerModel.User comes from GetBaseModel, so
            // that call must come first.
            viewerModel.UserSettings = insightObjects.Where(o => o is UserSettings && (o.OwnerId == _session.User.ID ||
                                                                    o.Visibility == EInsightObjectVisibility.Admins ||
                                                                    o.Visibility == EInsightObjectVisibility.Users && 
                                                                    viewerModel.User.MemberOf.Any(o.VisibleForRoles.Contains))).ToList();

            viewerModel.InsightMeta.MarkerSettings = _session.User.MarkerFilteringSettings;
            // Replaces the full marker list loaded above with only those passing the user's filter
            // settings.
            viewerModel.InsightMeta.Markers = FilterMarkers(viewerModel.InsightMeta.MarkerSettings, viewerModel.InsightMeta.Markers).ToList();

            // Only roles the user belongs to are sent. Each one is deep-cloned before its
            // FixedRules and Queries are emptied, so the loaded Role objects keep their rules.
            viewerModel.InsightMeta.Roles = insightObjects.Where(item => item is Role && _session.User.MemberOf.Contains(item.Id)).Cast<Role>().
                Select(role =>
                {
                    var tempRole = (Role)CloneUtils.DeepClone(role);
                    tempRole.FixedRules = new List<Condition>();
                    tempRole.Queries = new List<TypedQuery>();
                    return tempRole;
                }).ToList();
            // Filters are cloned for the same reason, so clearing Queries affects only the copies
            // sent to the client.
            viewerModel.InsightMeta.Filters = insightObjects.OfType<Filter>().Select(filter =>
            {
                var tempFilter = (Filter)CloneUtils.DeepClone(filter);
                tempFilter.Queries = new List<AdminQuery>();
                return tempFilter;
            }).ToList();
            viewerModel.InsightMeta.NumberFormats = insightObjects.OfType<Format>().ToList();
            // Line breaks in tooltip text are normalized to "\n": "a\r\nb\rc" first becomes
            // "a\rb\rc", then "a\nb\nc".
            viewerModel.InsightMeta.TooltipFormats = insightObjects.OfType<TooltipFormat>().Select(format => new TooltipModel(format.Name)
            {
                IsLabelFormat = format.IsLabelFormat,
                TooltipFormats = format.FormatItems.Select(item => new MobileItem(item.Key.ToString(), item.Value.Replace("\r\n", "\r").Replace("\r", "\n"))).ToList()
            }).ToList();


            // The id of the returned theme is read below, so GetCurrentTheme is relied on to
            // return a theme.
            var theme = GetCurrentTheme(insightObjects.OfType<DashboardTheme>());
            var allStyles = GetAllStyles(theme).ToList();
            viewerModel.InsightMeta.Styles = allStyles;
            viewerModel.InsightMeta.CurrentThemeId = theme.Id;
            viewerModel.InsightMeta.DateTimeFormat = _session.User.GetDefaultDateTimeFormat(insightObjects.OfType<DateTimeFormat>().ToList());

            viewerModel.GlobalDriverGroups = insightObjects.OfType<GlobalDriverGroup>().ToList();
            viewerModel.CustomFonts = insightObjects.OfType<CustomFont>().ToList();

            Dictionary<string, ISQLFunctionDefinition> functions = QueryTemplateLoader.Instance.SQLFunctions;
            // SQL functions flagged Hide are left out of the list sent to the viewer.
            viewerModel.SqlFunctions = functions.Select(pair => pair.Value).Where(f => !f.Hide).ToList();
            return viewerModel;
        }

        /// <summary>
        /// With null settings every marker is kept, in a new list. Otherwise a marker passes when
        /// its importance is at least settings.Importance and all of its Type and Visibility bits
        /// are set in the settings masks. For example, with a mask of 0b0110, a type of 0b0010
        /// passes, but 0b0011 fails because 0b0011 &amp; 0b0110 gives 0b0010.
        /// </summary>
        private static List<MarkerDocument> FilterMarkers(MarkerFilteringSettings settings, IEnumerable<MarkerDocument> markers)
        {
            if (settings == null)
            {
                return new List<MarkerDocument>(markers);
            }
            
            var filteredMarkers = new List<MarkerDocument>();

            foreach (var marker in markers)
            {
                if (settings.Importance <= marker.Importance &&
                    (settings.MarkersType & marker.Type) == marker.Type &&
                    (settings.Visibility & marker.Visibility) == marker.Visibility)
                {
                    filteredMarkers.Add(marker);
                }
            }
            return filteredMarkers;
        }

        /// <summary>
        /// A bookmark snapshot takes precedence; the report's group filters are used only when no
        /// snapshot was loaded.
        /// </summary>
        private void FillComponentStates(ViewerModel viewerModel)
        {
            DashboardSnapshot snapshot = null;

            if (_htmlParameter != null && !string.IsNullOrEmpty(_htmlParameter.BookmarkId))
            {
                // new Guid throws FormatException on a malformed BookmarkId, and this happens
                // outside the try blocks below, so the exception reaches the caller.
                var bookmarkId = new Guid(_htmlParameter.BookmarkId);

                if (_htmlParameter.IsPrint)
                { 
                    // For print requests, the snapshot is loaded as a stored object when a load
                    // balancer provider exists, and is otherwise read from the service provider's
                    // value cache under the bookmark id.
                    snapshot = _serviceProvider.LoadBalancerProvider != null
                        ? _serviceProvider.LoginService.GetObject<DashboardSnapshot>(_session.Id, bookmarkId)
                        : (DashboardSnapshot)ServiceProvider.Instance.GetCachedValue(bookmarkId);
                }
                else
                {
                    snapshot = (DashboardSnapshot)_serviceProvider.LoginService.GetObject(_session.Id, typeof(DashboardSnapshot).Name, bookmarkId);
                }
            }

            // A failed lookup that yields null falls through to the report branch, as if no
            // bookmark had been given.
            if (snapshot != null)
            {
                // Errors while reading the snapshot are logged, and RootView and GroupFilters are
                // left as they were.
                try
                {
                    viewerModel.RootView = snapshot.RootView;
                    viewerModel.GroupFilters = snapshot.GroupFilters;                    
                }
                catch (Exception ex)
                {
                    Logger.Error("Couldn't deserialize bookmark", ex);
                }
            }
            else
            {
                try
                {
                    if (_htmlParameter != null && !string.IsNullOrEmpty(_htmlParameter.ReportId))
                    {
                        // Unlike the bookmark id, a malformed ReportId throws inside the try, so
                        // it is only logged.
                        var reportId = Guid.Parse(_htmlParameter.ReportId);

                        // When several entries share the report id, only the first one's filters
                        // are used.
                        var reportGroupFilters =
                            _session.ReportGroupFilters.Where(rgf => rgf.Key == reportId).ToList();
                       
                        if (reportGroupFilters.Count > 0)
                        {
                            viewerModel.GroupFilters = reportGroupFilters.First().Value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Couldn't deserialize group filters for report", ex);
                }
            }
        }

        public static ProjectModel GetMobileProject(Session session, ProjectStorageHolder project)
        {
            // When the work storage is flagged to bypass the cache, the project is rebuilt over a
            // DirectDocumentStorage with DoNotUseCache set to false. Its exclusion set is the
            // global exclude list minus "ProcessFilterDefinition".
            if (project.Work.GetDoNotUseCache())
            {
                // The removal applies only to the set built here, which is then passed to the new
                // storage.
                var exclude = GlobalConstants.ExcludeFromCache.ToHashSet();
                exclude.Remove("ProcessFilterDefinition");
                project = new ProjectStorageHolder(new DirectDocumentStorage(project.Work.ConnectionInformation, project.Project, exclude)
                {
                    DoNotUseCache = false
                }, project.Project);
            }
            
            var mobileProject = new ProjectModel
            {
                Id = project.Project.ProjectId.ToString(),
                Name = project.Project.Name,
                MetaVersion = project.GetMetaVersion(),
                DataVersion = project.GetDataVersion()
            };

            // KPIs come first and metric groups are appended after them, cast to
            // KPISettingDefinition so both fit one list.
            var metrics = DocumentDataProvider.GetKpIs(project, session.User);
            metrics.AddRange(DocumentDataProvider.GetMetricGroups(project, session.User).Cast<KPISettingDefinition>().ToList());
            mobileProject.Metrics = metrics;
            mobileProject.Processes = DocumentDataProvider.GetProcesses(project, session.User).ToList();
            mobileProject.Records = DocumentDataProvider.GetRecords(project, session.User).ToList();
            mobileProject.TranslationTables = DocumentDataProvider.GetTranslationTables(project, session.User).ToList();
            mobileProject.Alerts = DocumentDataProvider.GetAlertsDocuments(project, session.User).ToList();
            mobileProject.Regressions = DocumentDataProvider.GetRegressions(project, session.User).ToList();
            mobileProject.CustomFilterGroups = DocumentDataProvider.GetFilterPeerGroups(project, session.User).ToList();
            mobileProject.SwimlaneGroups = DocumentDataProvider.GetSwimlaneGroups(project, session.User).ToList();
            mobileProject.ProcessFilterDefinitions = DocumentDataProvider.GetProcessFilterDefinitions(project, session.User).ToList();

            // First throws when the work storage yields no title colors.
            mobileProject.ColorsList = DocumentsHelper.TitleColors(project.Work).First();
            mobileProject.DriverGroups = new List<IDriverGroup>(DocumentsHelper.DriverGroups(project.Work));
            mobileProject.Parameters = DocumentDataProvider.GetParameters(project, session.User).ToList();
            mobileProject.SupportedLocales = project.LocalizationTables.LocalizationSettings.SupportedLocales;
            mobileProject.ConfigurationSettings = project.Work.LoadOrCreateDocument<SolutionConfiguration>().Configuration;
            mobileProject.GeoDatabase = project.Work.LoadOrCreateDocument<GeoDatabaseDocument>();
            return mobileProject;
        }

        private DashboardTheme GetCurrentTheme(IEnumerable<DashboardTheme> themes)
        {
            // ToDictionary throws ArgumentException when two themes share an Id. The theme itself
            // is chosen by the user object from these themes and the view-dependent id.
            return _session.User.GetTheme(themes.ToDictionary(theme => theme.Id), GetThemeId());
        }

        /// <summary>
        /// Theme styles override defaults with the same name, and null theme entries are skipped.
        /// For example, with defaults A, B and C and a theme defining B, the result is default A
        /// and C followed by the theme's B. Two theme styles with the same name make ToDictionary
        /// throw.
        /// </summary>
        private IEnumerable<BaseStyle> GetAllStyles(DashboardTheme currentTheme)
        {
            var allTypes = DashboardTheme.GetDefaultStyles();
            var styles = currentTheme.Styles;
            var themeStyles = styles.Where(s => s != null).ToDictionary(s => s.Name);

            var defaultStyles = allTypes.Where(defaultStyle => !themeStyles.ContainsKey(defaultStyle.Name));
            return defaultStyles.Concat(themeStyles.Values);
        }

        private void GetStudioModel(StudioModel studioModel, List<InsightObject> insightObjects)
        {
            // Each transform function is wrapped together with the full array of ETypeKind values.
            var types = Enum.GetValues(typeof(ETypeKind)).Cast<ETypeKind>().ToArray();
             studioModel.TransformationFunctions = TransformFunction.Functions.Select(f => 
                 new DBMappingTransformationFunction(f, types)).ToList();

            studioModel.Calendars = insightObjects.OfType<CalendarObject>().ToList();
            studioModel.ExternalPrograms = insightObjects.OfType<ExternalProgram>().ToList();
            studioModel.OlapTimeFormatGroups = new List<OlapTimeFormats.OlapTimeFormatGroup>();

            // A missing time format file leaves OlapTimeFormatGroups empty; any other exception
            // from the reader propagates to the caller.
            try
            {
                var groups = new OlapTimeFormatReader().Read().Groups;
                studioModel.OlapTimeFormatGroups.AddRange(groups);
            }
            catch (System.IO.FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// ViewType is compared case-sensitively with the enum names. "Tablet" selects the tablet
        /// theme and "Phone" the phone theme; any other value, or a null parameter, selects the
        /// default dashboard theme.
        /// </summary>
        private Guid GetThemeId()
        {
            if (_htmlParameter != null)
            {
                if (_htmlParameter.ViewType == EViewType.Tablet.ToString())
                {
                    return _session.User.DashboardTabletThemeId;
                }
                if (_htmlParameter.ViewType == EViewType.Phone.ToString())
                {
                    return _session.User.DashboardPhoneThemeId;
                }
                return _session.User.DashboardThemeId;
            }
            return _session.User.DashboardThemeId;
        }
    }
}
