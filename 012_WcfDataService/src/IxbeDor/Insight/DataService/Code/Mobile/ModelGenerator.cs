/*
 * Builds the view-model objects for the html site's admin, theme manager, studio and viewer pages,
 * plus a project model for mobile clients. Each public Generate method creates an empty model and
 * fills the shared user, debug and license fields through GetBaseModel. It then reads documents
 * from a document storage obtained from the login service and copies them onto the model. The
 * studio and viewer models share one list of global objects fetched by category, and
 * GetViewerModel and GetStudioModel each pick the types they need from it by type. The optional
 * html parameter steers bookmark, report and theme selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataDefs.Olap;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;
using IxbeDor.Insight.ImportExport.Toolkit;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Code;
using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;
using log4net;
using WcfDataService.Code;
using WcfDataService.Code.Mobile;

namespace IxbeDor.Insight.DataService.Code.Mobile
{
    /// <summary>
    /// Manages the generation of data which represents the html models 
    /// </summary>
    /// 
    class ModelGenerator
    {
        /// <summary>
        /// Its User drives the per-user filtering, and its Id or User selects the document storage
        /// for every lookup.
        /// </summary>
        private readonly Session _session;

        /// <summary>
        /// May be null; FillComponentStates and GetThemeId both test for null before reading its
        /// bookmark, report, theme and view type values.
        /// </summary>
        private readonly HtmlParameter _htmlParameter;

        /// <summary>
        /// Supplies the LoginService used for storages, licenses and objects, and the
        /// LoadBalancingEnabled flag that decides where a printed bookmark is read from.
        /// </summary>
        private readonly WebServiceProvider _serviceProvider;


        private readonly static ILog Logger = LogManager.GetLogger(typeof(ModelGenerator));

        /// <summary>
        /// Only stores its arguments; htmlParameter may be null.
        /// </summary>
        public ModelGenerator(Session session, HtmlParameter htmlParameter, WebServiceProvider serviceProvider)
        {
            _session = session;
            _htmlParameter = htmlParameter;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// generates base model for all the html services available
        /// </summary>
        /// <returns>a base model</returns>
        public BaseModel GenerateBaseModel()
        {
            // Permissions are requested with no tenant id, so the license is looked up with a null
            // tenant.
            return GetBaseModel(new BaseModel(), true);
        }

        /// <summary>
        /// Generates the admin model for the given tenant
        /// </summary>
        /// <returns>admin model</returns>
        public AdminModel GenerateAdminModel(string tenantId)
        {
            var model = new AdminModel();
            // Fills the user and license for this tenant before the admin-specific data is added.
            GetBaseModel(model, true, tenantId);
            // This storage is selected by user and tenant, while the theme manager and global
            // object paths select theirs by session id.
            var storage = _serviceProvider.LoginService.GetStorage(_session.User, tenantId);
            // Starts as true and changes only in multi-tenant mode for a user who is not tenant
            // admin; in that case the tenant document's own CanCreateProject flag decides.
            model.CanCreateProject = true;
            if (_serviceProvider.LoginService.IsMultiTenantMode)
            {
                if (!_session.User.IsTenantAdmin)
                {
                    model.CanCreateProject = _serviceProvider.LoginService.GetTenantDocument(tenantId).CanCreateProject;
                }
            }
            model.Data = GetAuthenticationData(_session.User, storage);
            model.DashboardSettings = storage.LoadOrCreateDocument<DashboardSettings>();
            return model;
        }

        /// <summary>
        /// Retrieves authentication data from the cache
        /// </summary>
        /// <param name="user">User object</param>
        /// <param name="cache">document storage</param>
        /// <returns>object containing authentication data</returns>
        private InsightAuthenticationData GetAuthenticationData(User user, IDocumentStorage cache)
        {
            // Single documents come from LoadOrCreateDocument and collections from
            // GetAllDocuments; the collections are materialised with ToList so the model holds
            // lists and not lazy queries.
            var autentificationData = new InsightAuthenticationData { DistributionOptions = cache.LoadOrCreateDocument<DistributionOptions>() };
            var authenticationObject = cache.LoadOrCreateDocument<AuthenticationObject>();
            // The viewer authentication is added to the loaded object before it is placed on the
            // model.
            _serviceProvider.LoginService.AddViewersAuthentication(authenticationObject);
            autentificationData.AuthenticationObject = authenticationObject;
            autentificationData.EMailSettings = cache.LoadOrCreateDocument<EMailNotificationsSettings>();
            autentificationData.SharedConnections = cache.GetAllDocuments<Connection>().ToList();
            // Projects, users and roles go through InsightObjectFactory.FilterDocuments for the
            // current user, while the other collections here are copied without per-user
            // filtering.
            autentificationData.Projects = InsightObjectFactory.FilterDocuments<ProjectDefinition>(user, cache);
            autentificationData.InsightUsers = InsightObjectFactory.FilterDocuments<InsightUser>(user, cache);
            autentificationData.UserMappings = cache.LoadOrCreateDocument<UserMappingsObject>();
            autentificationData.Roles = InsightObjectFactory.FilterDocuments<Role>(user, cache);
            autentificationData.Filters = cache.GetAllDocuments<Filter>().ToList();
            autentificationData.AuthenticationConnectionInformation = cache.ConnectionInformation;
            autentificationData.Themes = cache.GetAllDocuments<DashboardTheme>().ToList();
            // The Cast makes the list typed by the IDriverGroup interface, which is the element
            // type the model property expects.
            autentificationData.DriverGroups = cache.GetAllDocuments<GlobalDriverGroup>().Cast<IDriverGroup>().ToList();
            autentificationData.DateTimeFormats = cache.GetAllDocuments<DateTimeFormat>().ToList();
            autentificationData.Formats = cache.GetAllDocuments<Format>().ToList();
            autentificationData.Calendars = cache.GetAllDocuments<CalendarObject>().ToList();
            autentificationData.FinancialYear = cache.LoadOrCreateDocument<FinancialYear>();
            autentificationData.NodeOptimizationPlan = cache.LoadOrCreateDocument<NodeOptimizationPlan>();
            autentificationData.SQLFunctionDocuments = cache.GetAllDocuments<SQLFunctionDocument>().ToList();
            autentificationData.ExternalPrograms = cache.GetAllDocuments<ExternalProgram>().ToList();
            
            // Adds one entry per connection settings key, mapping each provider's ShortName to its
            // VisualRepresentation; ToDictionary throws if two providers under the same key share
            // a ShortName.
            foreach (string key in DataBaseManager.ConnectionManager.Settings.Keys)
            {
                autentificationData.DataBaseOptions.
                    Add(key, DataBaseManager.ConnectionManager.GetAllProviders(key).ToDictionary(provider => provider.ShortName, provider => provider.VisualRepresentation));
            }
            autentificationData.AllTooltipFormats = cache.GetAllDocuments<TooltipFormat>().ToList();
            // The default withoutData argument is true, so every font in the returned families has
            // NeedData set to false.
            autentificationData.FontFamilies = GetFontFamilies(cache);
            autentificationData.ViewLayouts = cache.GetAllDocuments<ViewLayout>().ToList();
            autentificationData.NamedUsers = LogSettingsHelper.GetNamedUsersCount(cache);
            // GetConcurrentUserCount returns the count and reports through maxDate the time that
            // goes with it, which is stored as ConcurrentTime.
            DateTime maxDate;
            autentificationData.ConcurrentUsers = LogSettingsHelper.GetConcurrentUserCount(cache, out maxDate);
            autentificationData.ConcurrentTime = maxDate;
            return autentificationData;
        }


        /// <summary>
        /// Generates a theme manager model for the html site
        /// </summary>
        /// <returns>theme manager model</returns>
        public ThemeManagerModel GenerateThemeManagerModel()
        {
            var model = new ThemeManagerModel();
            // Default arguments: the license is added and the tenant id is null.
            GetBaseModel(model);
            // The storage is chosen by session id alone, without a tenant id.
            model.Data = GetSettings(_session.User, _serviceProvider.LoginService.GetStorage(_session.Id));
            return model;
        }

        private InsightSettings GetSettings(User user, IDocumentStorage cache)
        {
            // Roles are cloned with FixedRules and Queries replaced by empty lists, and font
            // families are read with withoutData false, so their fonts keep NeedData as stored.
            return new InsightSettings
            {
                Themes = cache.GetAllDocuments<DashboardTheme>().ToList(),
                Formats = cache.GetAllDocuments<Format>().ToList(),
                DateTimeFormats = cache.GetAllDocuments<DateTimeFormat>().ToList(),
                AllTooltipFormats = cache.GetAllDocuments<TooltipFormat>().ToList(),
                DriverGroups = cache.GetAllDocuments<GlobalDriverGroup>().Cast<IDriverGroup>().ToList(),
                Roles = InsightObjectFactory.FilterDocuments<Role>(user, cache).Select(role =>
                    {
                        Role res = role.DeepClone();
                        res.FixedRules = new List<Condition>();
                        res.Queries = new List<TypedQuery>();
                        return res;
                    }).ToList(),
                FontFamilies = GetFontFamilies(cache, false),
                ViewLayouts = cache.GetAllDocuments<ViewLayout>().ToList()
            };
        }

        /// <summary>
        /// With withoutData true each family is deep-cloned and every font on the clone gets
        /// NeedData false; with false the families are returned as read from the storage.
        /// </summary>
        private List<FontFamily> GetFontFamilies(IDocumentStorage cache, bool withoutData = true)
        {
            IEnumerable<FontFamily> fontFamilies = cache.GetAllDocuments<FontFamily>().AsEnumerable();
            if (withoutData)
            {
                // The Select is lazy, so cloning and the NeedData changes happen only when ToList
                // runs below.
                fontFamilies = fontFamilies.Select(f => f.DeepClone()).Select(ff =>
                    {
                        ff.Fonts.ForEach(f => f.NeedData = false);
                        return ff;
                    });

            }
            return fontFamilies.ToList();
        }
        
        /// <summary>
        /// generates the studio model used in the html site
        /// </summary>
        /// <returns>studio model</returns>
        public StudioModel GenerateStudioModel(string tenantId)
        {
            // The viewer fields are filled first, then the studio fields, on the same model.
            StudioModel studioModel = new StudioModel();

            // Adds the license with a null tenant id, since tenantId is not passed to GetBaseModel
            // here.
            GetBaseModel(studioModel);
           
            // The global objects are fetched once and shared by both fill steps, so neither step
            // reloads them.
            List<InsightObject> insightObjects = GetGlobalObjects(tenantId);
            GetViewerModel(studioModel, insightObjects, tenantId);                     
            GetStudioModel(studioModel, insightObjects);
            return studioModel;
        }

        /// <summary>
        /// Reads Category from the type's DocumentSerializationAttribute, looking at inherited
        /// attributes too; gives null when the type carries no such attribute.
        /// </summary>
        private string getCategoryFromAttr(Type t)
        {
            return (t.GetCustomAttributes(typeof(DocumentSerializationAttribute), true).FirstOrDefault() as DocumentSerializationAttribute)?.Category;
        }

        private List<InsightObject> GetGlobalObjects(string tenantId)
        {

            // Sixteen document types are mapped to their storage categories; FontFamily is not
            // among them and is added separately below.
            IEnumerable<string> categories = new List<Type>
            {
                typeof(TooltipFormat),
                typeof(MarkerDocument),
                typeof(Role),
                typeof(BookmarkDocument),
                typeof(Filter),
                typeof(CalendarObject),
                typeof(FinancialYear),
                typeof(DashboardSettings),
                typeof(GlobalDriverGroup),
                typeof(Format),
                typeof(DashboardTheme),
                typeof(DateTimeFormat),
                typeof(UserSettings),
                typeof(ExternalProgram),
                typeof(ViewLayout),
                typeof(DistributionOptions)
            }.Select(t => getCategoryFromAttr(t));

            // Types whose category is null or empty are dropped before the request, so they
            // contribute no objects.
            var validCategories = categories.Where(cat => !string.IsNullOrEmpty(cat));

            var globalObjects = _serviceProvider.LoginService.GetAllObjects(_session.Id, validCategories, tenantId, true);

            var storage = _serviceProvider.LoginService.GetStorage(_session.Id, tenantId);
            // Font families are added with the default withoutData true, so their fonts are marked
            // NeedData false.
            globalObjects.AddRange(this.GetFontFamilies(storage));
            return globalObjects;
        }

        /// <summary>
        /// Generates the viewer model used for the html site
        /// </summary>
        public ViewerModel GenerateViewerModel(string tenantId)
        {
            ViewerModel viewerModel = new ViewerModel();
            // Passing false leaves License unset for the viewer model.
            GetBaseModel(viewerModel, false);
            // GetViewerModel needs a DashboardSettings object among the global objects, because it
            // reads one with First.
            return GetViewerModel(viewerModel, GetGlobalObjects(tenantId), tenantId);
        }

        private BaseModel GetBaseModel(BaseModel baseModel, bool addPermissions = true, string tenantId = null)
        {
            // Reads the "Debug" setting, falling back to false when it is not set.
            baseModel.IsDebug = SettingsManager.GetBoolSettings(GlobalServiceProvider.GetService<ISettingsManager>(), "Debug", false);
            var user = _session.User;
            // The model's user has its connections removed, and GetViewerModel later reads
            // MemberOf from this user, so the base model must be filled first.
            baseModel.User = user.RemoveConnections();
            if (addPermissions)
            {
                baseModel.License = _serviceProvider.LoginService.GetLicense(user, tenantId);
            }
            return baseModel;
        }

        private ViewerModel GetViewerModel(ViewerModel viewerModel, List<InsightObject> insightObjects, string tenantId)
        {
            viewerModel.InsightMeta = new InsightMetaModel();
            // First throws InvalidOperationException when the global objects hold no
            // DashboardSettings.
            viewerModel.DashboardSettings = insightObjects.OfType<DashboardSettings>().First();
            viewerModel.InsightMeta.Markers = insightObjects.OfType<MarkerDocument>().ToList();
            // Null when no DistributionOptions object is present.
            viewerModel.DistributionOptions = insightObjects.OfType<DistributionOptions>().ToList().FirstOrDefault();
            viewerModel.Bookmarks = insightObjects.OfType<BookmarkDocument>().ToList();
            // Sets RootView and GroupFilters from a bookmark snapshot, or GroupFilters from the
            // session's report filters, when the html parameter names either.
            FillComponentStates(viewerModel, tenantId);
            // Keeps a UserSettings object when the user owns it, when it is public, or when it is
            // restricted and one of the user's roles appears in its VisibleForRoles list.
            viewerModel.UserSettings = insightObjects.Where(o => o is UserSettings &&
                                                                         (o.OwnerId == _session.User.ID ||
                                                                          o.Visibility == EInsightObjectVisibility.Public ||
                                                                          (o.Visibility == EInsightObjectVisibility.Restricted &&
                                                                           viewerModel.User.MemberOf.Any(o.VisibleForRoles.Contains))))
                                                                 .ToList();
            //filter markers based on authorisation 
            viewerModel.InsightMeta.MarkerSettings = _session.User.MarkerFilteringSettings;
            // Replaces the unfiltered marker list assigned above with the markers that pass the
            // user's filtering settings.
            viewerModel.InsightMeta.Markers = FilterMarkers(viewerModel.InsightMeta.MarkerSettings, viewerModel.InsightMeta.Markers).ToList();
            //filter roles, queries and rules 
            viewerModel.InsightMeta.Roles = insightObjects.OfType<Role>().Where(item => _session.User.MemberOf.Contains(item.Id)).
                Select(role =>
                {
                    Role res = role.DeepClone();
                    res.FixedRules = new List<Condition>();
                    res.Queries = new List<TypedQuery>();
                    return res;
                }).ToList();
            //Filters 
            viewerModel.InsightMeta.Filters = insightObjects.OfType<Filter>().Select(filter =>
            {
                Filter res = filter.DeepClone();
                res.Queries = new List<AdminQuery>();
                return res;
            }).ToList();
            //dashboardLayouts
            viewerModel.InsightMeta.ViewLayouts = insightObjects.OfType<ViewLayout>().ToList();
            viewerModel.InsightMeta.NumberFormats = insightObjects.OfType<Format>().ToList();
            // Each format item becomes a MobileItem with the key as text and line endings unified
            // to "\n": "a\r\nb\rc" turns into "a\rb\rc" after the first Replace and "a\nb\nc"
            // after the second.
            viewerModel.InsightMeta.TooltipFormats = insightObjects.OfType<TooltipFormat>().Select(format =>
                        new TooltipModel(format.Name)
                        {
                            IsLabelFormat = format.IsLabelFormat,
                            TooltipFormats = format.FormatItems.Select(item => new MobileItem(item.Key.ToString(), item.Value.Replace("\r\n", "\r").Replace("\r", "\n"))).ToList()
                        }).ToList();

            var themes = insightObjects.OfType<DashboardTheme>().ToList();
            // ToDictionary throws if two themes share an Id; the theme id comes from GetThemeId,
            // which prefers the html parameter's values.
            var userTheme = _session.User.GetTheme(themes.ToDictionary(theme => theme.Id), GetThemeId());
            viewerModel.InsightMeta.StylesByTheme = new SerializableDictionary<Guid, List<BaseStyle>>();

            // Only allowed themes that exist in the loaded list get styles; each is resolved
            // through the user's GetTheme on a one-entry dictionary, then merged with the default
            // styles.
            foreach (Guid allowedThemesKey in _session.User.AllowedThemes.Keys)
            {
                var theme = themes.FirstOrDefault(t => t.Id == allowedThemesKey);
                if (theme != null)
                {
                    theme = _session.User.GetTheme(new Dictionary<Guid, DashboardTheme> { [theme.Id] = theme }, theme.Id);
                    var styles = GetAllStyles(theme).ToList();
                    viewerModel.InsightMeta.StylesByTheme.Add(theme.Id, styles);
                }
            }

            // When the user has no allowed themes, or no loaded theme is flagged as default, the
            // plain default styles are added under Guid.Empty.
            if (_session.User.AllowedThemes.Count == 0 || !themes.Any(t => t.IsDefault))
                viewerModel.InsightMeta.StylesByTheme.Add(Guid.Empty, DashboardTheme.GetDefaultStyles().ToList());

            viewerModel.InsightMeta.CurrentThemeId = userTheme.Id;
            viewerModel.InsightMeta.DateTimeFormat = _session.User.GetDefaultDateTimeFormat(insightObjects.OfType<DateTimeFormat>().ToList());
            viewerModel.GlobalDriverGroups = insightObjects.OfType<GlobalDriverGroup>().ToList();
            // The name of the group whose Id equals Constants.DefaultGlobalGroupId, or null when
            // no such group is loaded.
            viewerModel.DefaultGlobalDriverGroup = viewerModel.GlobalDriverGroups.FirstOrDefault(group => group.Id == Constants.DefaultGlobalGroupId)?.Name;
            viewerModel.InsightMeta.FontFamilies = insightObjects.OfType<FontFamily>().ToList();

            // The tenant's SQL functions are read from the loader's dictionary values, and those
            // marked Hide are left out.
            var funcs = QueryTemplateLoader.Instance.GetSQLFunctions(tenantId);
            viewerModel.SqlFunctions = funcs.Select(pair => pair.Value).Where(f => !f.Hide).ToList();

            return viewerModel;
        }

        /// <summary>
        /// A null settings object returns a copy of all markers; otherwise a marker passes when its
        /// Importance is at least the settings' Importance and its Type and Visibility bits all lie
        /// within the settings' masks.
        /// </summary>
        private static List<MarkerDocument> FilterMarkers(MarkerFilteringSettings settings, IEnumerable<MarkerDocument> markers)
        {
            if (settings == null)
            {
                return new List<MarkerDocument>(markers);
            }
            var result = new List<MarkerDocument>();
            foreach (var marker in markers)
            {
                // Example: with MarkersType mask 0b0110 a marker of type 0b0010 passes, while type
                // 0b0011 fails because 0b0011 & 0b0110 gives 0b0010, which is not 0b0011.
                if (settings.Importance <= marker.Importance &&
                    (settings.MarkersType & marker.Type) == marker.Type &&
                    (settings.Visibility & marker.Visibility) == marker.Visibility)
                {
                    result.Add(marker);
                }
            }
            return result;
        }


        private void FillComponentStates(ViewerModel viewerModel, string tenantId)
        {
            DashboardSnapshot data = null;
            // A bookmark id takes priority; the report id branch runs only when no snapshot was
            // found.
            if (_htmlParameter != null && !string.IsNullOrEmpty(_htmlParameter.BookmarkId))
            {
                WebServiceProvider wsProvider = WebServiceProvider.Instance;
                // The Guid constructor throws FormatException for a malformed BookmarkId, and this
                // line is outside any try block.
                var bookmarkId = new Guid(_htmlParameter.BookmarkId);

                // For printing without load balancing the snapshot is read from the provider
                // instance's cache by bookmark id; otherwise it is loaded through the login
                // service for the session and tenant.
                data = (_htmlParameter.IsPrint && !_serviceProvider.LoadBalancingEnabled) 
                    ? (DashboardSnapshot)wsProvider.GetCachedValue(bookmarkId)
                    : _serviceProvider.LoginService.GetObject<DashboardSnapshot>(_session.Id, bookmarkId, tenantId);
            }
            if (data != null)
            {
                // Any exception while reading the snapshot's parts is logged, and the model keeps
                // whatever was assigned before it.
                try
                {
                    viewerModel.RootView = data.RootView;
                    viewerModel.GroupFilters = data.GroupFilters;
                }
                catch (Exception ex)
                {
                    Logger.Error("Could not deserialize bookmark", ex);
                }
            }
            else
            {
                try
                {
                    // The report id is parsed inside the try, so a malformed value is logged and
                    // not thrown.
                    if (_htmlParameter != null && !string.IsNullOrEmpty(_htmlParameter.ReportId))
                    {
                        Guid reportId = Guid.Parse(_htmlParameter.ReportId);
                        // Uses the first session entry whose key matches the report id; with no
                        // match GroupFilters stays unchanged.
                        var rgfs = _session.ReportGroupFilters.Where(rgf => rgf.Key == reportId).ToList();
                        if (rgfs.Count > 0)
                        {
                            viewerModel.GroupFilters = rgfs.First().Value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Could not deserialize group filters for report", ex);
                }
            }
        }


        #region Mobile

        /// <summary>
        /// Static, so it relies only on its arguments; the session's user is passed to each
        /// provider call that filters project documents.
        /// </summary>
        public static ProjectModel GetMobileProject(Session session, ProjectStorageHolder project)
        {
            ProjectModel mProject = new ProjectModel
            {
                Id = project.Project.ProjectId.ToString(),
                Name = project.Project.Name,
                MetaVersion = project.GetMetaVersion(),
                DataVersion = project.GetDataVersion(),
                ProjectSettings = ProjectSettingsProvider.GetProjectSettings(project.Work)
            };
            // KPIs and metric groups are merged into one Metrics list, with metric groups cast to
            // the KPI setting type.
            List<DataDefs.Components.ServiceInterface.KPISettingDefinition> tmpKpis =
                DocumentDataProvider.GetKpIs(project, session.User);
            tmpKpis.AddRange(DocumentDataProvider.GetMetricGroups(project, session.User).Cast<DataDefs.Components.ServiceInterface.KPISettingDefinition>().ToList());
            mProject.Metrics = tmpKpis;
            mProject.Processes = DocumentDataProvider.GetProcesses(project, session.User).ToList();
            mProject.Records = DocumentDataProvider.GetRecords(project, session.User).ToList();
            mProject.TranslationTables = DocumentDataProvider.GetTranslationTables(project, session.User).ToList();
            mProject.Alerts = DocumentDataProvider.GetAlertsDocuments(project, session.User).ToList();
            mProject.CustomFilterGroups = DocumentDataProvider.GetFilterPeerGroups(project, session.User).ToList();
            mProject.SwimlaneGroups = DocumentDataProvider.GetSwimlaneGroups(project, session.User).ToList();
            mProject.ProcessFilterDefinitions = DocumentDataProvider.GetProcessFilterDefinitions(project, session.User).ToList();
            // First throws when the work storage yields no title color lists.
            mProject.ColorsList = DocumentsHelper.TitleColors(project.Work).First();
            mProject.DriverGroups = new List<IDriverGroup>(DocumentsHelper.DriverGroups(project.Work));
            mProject.Parameters = DocumentDataProvider.GetParameters(project, session.User).ToList();
            mProject.SupportedLocales = project.LocalizationTables.LocalizationSettings.SupportedLocales;
            // add configuration settings
            mProject.ConfigurationSettings = project.Work.LoadOrCreateDocument<SolutionConfiguration>().Configuration;
            //  retrieve and include the Geodatabase document
            mProject.GeoDatabase = project.Work.LoadOrCreateDocument<GeoDatabaseDocument>();
            return mProject;


        }
        #endregion Mobile

        private void GetStudioModel(StudioModel studioModel, List<InsightObject> insightObjects)
        {
            #region studioModel
            // Every ETypeKind value is passed to each transformation function wrapper.
            ETypeKind[] types = Enum.GetValues(typeof(ETypeKind)).Cast<ETypeKind>().ToArray();
            // The source folder is offered only when the setting allows it and the user is an
            // admin.
            studioModel.UseSourceFolder = SettingsManager.UseSourceFolder() && _session.User.IsAdmin;
            studioModel.TransformationFunctions = TransformFunction.Functions
                .Select(f => new DBMappingTransformationFunction(f, types)).ToList();
            
            studioModel.Calendars = insightObjects.OfType<CalendarObject>().ToList();
            // SingleOrDefault gives null with no FinancialYear and throws if more than one is
            // present.
            studioModel.FinanciaYear = insightObjects.OfType<FinancialYear>().SingleOrDefault();
            studioModel.ExternalPrograms = insightObjects.OfType<ExternalProgram>().ToList();
            // Set before the read below so the list exists even when that read fails.
            studioModel.OlapTimeFormatGroups = new List<OlapTimeFormats.OlapTimeFormatGroup>();
            #endregion studioModel

            try
            {
                // A FileNotFoundException leaves the list empty and the model usable; any other
                // exception propagates to the caller.
                var groupCollection = new OlapTimeFormatReader().Read();
                ReadOnlyCollection<OlapTimeFormats.OlapTimeFormatGroup> olapTimeFormatGroupCollection = groupCollection.Groups;
                studioModel.OlapTimeFormatGroups.AddRange(olapTimeFormatGroupCollection);
            }
            catch (FileNotFoundException)
            {
            }

        }

        /// <summary>
        /// The order is: a ThemeId that parses as a Guid, then the tablet or phone theme chosen by
        /// comparing ViewType with the enum name, then the regular dashboard theme; an unparsable
        /// ThemeId falls through to the view type check.
        /// </summary>
        private Guid GetThemeId()
        {
            if (_htmlParameter != null)
            {
                Guid themeId;
                if (!string.IsNullOrEmpty(_htmlParameter.ThemeId) && Guid.TryParse(_htmlParameter.ThemeId, out themeId))
                    return themeId;
                if (_htmlParameter.ViewType == EViewType.Tablet.ToString())
                    return _session.User.DashboardTabletThemeId;
                if (_htmlParameter.ViewType == EViewType.Phone.ToString())
                    return _session.User.DashboardPhoneThemeId;
                return _session.User.DashboardThemeId;
            }
            return _session.User.DashboardThemeId;
        }
        /// <summary>
        /// Theme styles override defaults by Name. Nulls are dropped, and only the first theme
        /// style of each name is kept. Example: defaults A, B, C and theme styles B1, D, B2 give A,
        /// C, then B1 and D.
        /// </summary>
        private IEnumerable<BaseStyle> GetAllStyles(DashboardTheme currentTheme)
        {
            var defaultStyles = DashboardTheme.GetDefaultStyles();
            var themeStyles = currentTheme.Styles;
            var originalStyles = themeStyles as IEnumerable<BaseStyle>;
            var themeStylesObj = originalStyles.Where(s => s != null)
                .GroupBy(style => style.Name)
                .ToDictionary(s => s.Key, styles => styles.First());


            // add the default ones that are not overriden by the theme;
            return defaultStyles.Where(defaultStyle => !themeStylesObj.ContainsKey(defaultStyle.Name)).Concat(themeStylesObj.Values);
        }
    }
}
