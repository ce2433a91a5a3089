/*
 * Builds the data models that the HTML pages receive, using the current session, the optional
 * request parameters and the insight service provider. Each public Generate method creates an
 * empty model and fills the user, debug flag and (usually) license through GetBaseModel. It then
 * adds data for its page. The studio model loads the global objects once and passes the same list
 * to both the viewer fill and the studio fill. GetMobileProject is static and needs no instance
 * state; it assembles a project model from a stored project for the session's user.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataDefs.Olap;
using IxbeDor.Insight.DataDefs.Olap.OlapTimeFormats;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.InsightService;
using TransformFunction = IxbeDor.Insight.Discovery.Common.MapperControl.Transforms.TransformFunction;
using log4net;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.Regression;


namespace WcfDataService.Code.Mobile
{
    internal class ModelGenerator
    {
        private readonly Session _session;
        /// <summary>
        /// May be null. GetThemeId and FillComponentStates check for null before reading the view
        /// type or bookmark id, and fall back to the user's default theme and no bookmark state.
        /// </summary>
        private readonly HtmlParameter _htmlParameter;
        private readonly InsightServiceProvider _insightServiceProvider;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ModelGenerator));

        public ModelGenerator(Session session, HtmlParameter htmlParameter, InsightServiceProvider insightServiceProvider)
        {
            _session = session;
            _htmlParameter = htmlParameter;
            _insightServiceProvider = insightServiceProvider;
        }

        public BaseModel GenerateBaseModel()
        {
            return GetBaseModel(new BaseModel());
        }

        public AdminModel GenerateAdminModel()
        {
            var baseModel = new AdminModel();
            GetBaseModel(baseModel);
            // FirstOrDefault leaves Data null when the service returns no authentication object.
            baseModel.Data = _insightServiceProvider.GetAllObjects<InsightAuthenticationData>(_session.Id).FirstOrDefault();
            baseModel.AllLocales = new List<LocaleItem>();

            foreach (CultureInfo cultureInfo in LocaleCollection.GetSupportedLocales())
            {
                // Locale ids are lower-cased culture names, so "en-US" is sent as "en-us". Display
                // names stay in English whatever the current culture is.
                baseModel.AllLocales.Add(new LocaleItem { Id = cultureInfo.Name.ToLower(), Name = cultureInfo.EnglishName });
            }
            return baseModel;
        }

        public ThemeManagerModel GenerateThemeManagerModel()
        {
            var thememanagerModel = new ThemeManagerModel();
            GetBaseModel(thememanagerModel);
            // Data is null when no settings object is returned.
            thememanagerModel.Data = _insightServiceProvider.GetAllObjects<InsightSettings>(_session.Id).FirstOrDefault();
            return thememanagerModel;
        }

        public StudioModel GenerateStudioModel()
        {
            var studioModel = new StudioModel();
            GetBaseModel(studioModel);
            // Fetched once so the viewer and studio parts share one service round trip and read
            // the same object set.
            var insightObjects = GetGlobalObjects();
            GetViewerModel(studioModel, insightObjects);
            GetStudioModel(studioModel, insightObjects);
            return studioModel;
        }

        private List<InsightObject> GetGlobalObjects()
        {
            // A single request covers all eleven object types; callers pick types out of the mixed
            // list with OfType. GetViewerModel needs at least one DashboardSettings in the result.
            return _insightServiceProvider.GetAllObjects(_session.Id, new[] { typeof(TooltipFormat), typeof(MarkerDocument), typeof(Role), typeof(BookmarkDocument), typeof(Filter), typeof(CalendarObject), typeof(DashboardSettings), typeof(GlobalDriverGroup), typeof(Format), typeof(DashboardTheme), typeof(DateTimeFormat) });
        }

        public ViewerModel GenerateViewerModel()
        {
            var viewerModel = new ViewerModel();
            // Permissions are skipped here, so the viewer model's License stays unset.
            GetBaseModel(viewerModel, false);
            return GetViewerModel(viewerModel, GetGlobalObjects());
        }

        private BaseModel GetBaseModel(BaseModel baseModel, bool addPermissions = true)
        {
            // A missing Debug setting gives false; the value is compared case-insensitively, so
            // "TRUE" or "True" also turn debug on.
            baseModel.IsDebug = ConfigurationManager.AppSettings["Debug"] != null &&
                                ConfigurationManager.AppSettings["Debug"].ToLower() == "true";

            baseModel.User = _session.User.RemoveConnections();
            if (addPermissions)
            {
                baseModel.License = ServiceProvider.Instance.LoginService.LicenseProvider.License;
            }

            return baseModel;
        }

        private ViewerModel GetViewerModel(ViewerModel viewerModel, List<InsightObject> insightObjects)
        {
            viewerModel.InsightMeta = new InsightMetaModel();
            // First throws InvalidOperationException if no DashboardSettings object was returned.
            viewerModel.DashboardSettings = insightObjects.OfType<DashboardSettings>().First();
            // This unfiltered list is replaced further down once the user's marker filter settings
            // are applied.
            viewerModel.InsightMeta.Markers = insightObjects.OfType<MarkerDocument>().ToList();
            viewerModel.Bookmarks = insightObjects.OfType<BookmarkDocument>().ToList();
            FillComponentStates(viewerModel);
            viewerModel.InsightMeta.MarkerSettings = _session.User.MarkerFilteringSettings;
            viewerModel.InsightMeta.Markers = FilterMarkers(viewerModel.InsightMeta.MarkerSettings, viewerModel.InsightMeta.Markers).ToList();
            // Keeps only the roles whose Id is listed in the user's MemberOf, so the page sees
            // just the user's own roles.
            viewerModel.InsightMeta.Roles = insightObjects.Where(item => item is Role && _session.User.MemberOf.Contains(item.Id)).ToList();
            viewerModel.InsightMeta.Filters = insightObjects.OfType<Filter>().ToList();
            viewerModel.InsightMeta.NumberFormats = insightObjects.OfType<Format>().ToList();
            viewerModel.InsightMeta.TooltipFormats =
                insightObjects.OfType<TooltipFormat>().Select(
                    format =>
                    new TooltipModel(format.Name)
                    {
                        IsLabelFormat = format.IsLabelFormat,
                        TooltipFormats =
                            format.FormatItems.Select(
                                item =>
                                new MobileItem(item.Key.ToString(),
                                               item.Value.Replace("\r\n", "\r").Replace("\r", "\n"))).ToList()
                    }).
                    ToList();

            // Styles come from the selected theme, topped up with defaults. Font family paths are
            // then mapped back before the list is stored.
            var styles = GetAllStyles(insightObjects.OfType<DashboardTheme>().ToList());
            ChangeCustomFontFamily(styles);
            viewerModel.InsightMeta.Styles = styles.ToList();
            viewerModel.InsightMeta.DateTimeFormat = _session.User.GetDefaultDateTimeFormat(insightObjects.OfType<DateTimeFormat>().ToList());
            viewerModel.GlobalDriverGroups = insightObjects.OfType<GlobalDriverGroup>().ToList();
            return viewerModel;
        }

        private static List<MarkerDocument> FilterMarkers(MarkerFilteringSettings settings, IEnumerable<MarkerDocument> markers)
        {
            // With no settings, every marker is returned as a new list.
            if (settings == null)
            {
                return new List<MarkerDocument>(markers);
            }

            var res = new List<MarkerDocument>();

            foreach (MarkerDocument marker in markers) //Filter markers
            {
                // A marker passes only if all three tests hold. Its importance must be at least
                // the threshold. Its type bits must be a subset of the allowed mask, and its
                // visibility bits likewise. With MarkersType 0b0110, a marker of type 0b0010
                // passes (0b0110 & 0b0010 == 0b0010), while one of type 0b1000 fails. A marker
                // whose type is 0 always passes that test.
                if (settings.Importance <= marker.Importance &&
                   (settings.MarkersType & marker.Type) == marker.Type &&
                   (settings.Visibility & marker.Visibility) == marker.Visibility)
                {
                    res.Add(marker);
                }
            }

            return res;
        }

        private void FillComponentStates(ViewerModel viewerModel)
        {
            DashboardSnapshot snapshot = null;

            // A snapshot is looked up only when parameters exist and BookmarkId is not empty; the
            // id must then parse as a Guid.
            if ((_htmlParameter != null) && (_htmlParameter.BookmarkId != string.Empty))
            {
                Guid bookmarkId = new Guid(_htmlParameter.BookmarkId);
                // Print requests read the snapshot from the service cache. Other requests load the
                // DashboardSnapshot object from the insight service by the same id.
                if (_htmlParameter.IsPrint)
                {
                    // If isPrint==true, print page requests snapshot from the cache
                    snapshot = (DashboardSnapshot)ServiceProvider.Instance.GetCachedValue(bookmarkId);
                }
                else
                {
                    snapshot = (DashboardSnapshot)_insightServiceProvider.GetObject(_session.Id, typeof(DashboardSnapshot).Name, bookmarkId);
                }
            }

            if (snapshot != null)
            {
                // An error while reading the snapshot's root view or group filters is logged. The
                // model is returned without them, so the page still renders.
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
        }

        public static ProjectModel GetMobileProject(Session session, ProjectStorageHolder project)
        {
            // Name is null when the project id is not in the user's project list.
            var projectModel = new ProjectModel
            {
                Id = project.Project.ProjectId.ToString(),
                Name = session.User.Projects.Where(item => item.Id == project.Project.ProjectId).Select(item => item.Name).FirstOrDefault()
            };

            // The metrics list holds the KPIs first, then the metric groups cast to
            // KPISettingDefinition. AddRange needs GetKpIs to return a mutable list.
            var metrics = DocumentDataProvider.GetKpIs(project, session.User);
            metrics.AddRange(DocumentDataProvider.GetMetricGroups(project, session.User).Cast<KPISettingDefinition>().ToList());
            projectModel.Metrics = metrics;
            projectModel.Processes = DocumentDataProvider.GetProcesses(project, session.User).ToList();
            projectModel.Records = DocumentDataProvider.GetRecords(project, session.User).ToList();
            projectModel.TranslationTables = DocumentDataProvider.GetTranslationTables(project, session.User).ToList();
            projectModel.Alerts = DocumentDataProvider.GetAlertsDocuments(project, session.User).ToList();
            projectModel.Regressions = DocumentDataProvider.GetRegressions(project, session.User).ToList();
            projectModel.CustomFilterGroups = DocumentDataProvider.GetFilterPeerGroups(project, session.User).ToList();
            // Takes the first title color set; First throws if the work document yields none.
            projectModel.ColorsList = DocumentsHelper.TitleColors(project.Work).First();
            projectModel.DriverGroups = new List<IDriverGroup>(DocumentsHelper.DriverGroups(project.Work));
            projectModel.Parameters = DocumentDataProvider.GetParameters(project, session.User).ToList();
            projectModel.SupportedLocales = project.LocalizationTables.SupportedLanguages;
            return projectModel;
        }

        private void ChangeCustomFontFamily(IEnumerable<BaseStyle> styles)
        {
            foreach (BaseStyle style in styles)
            {
                if (style is TextStyle)
                {
                    var textStyle = (TextStyle)style;
                    // Each pair in FontFamilyPaths is applied in turn, starting from the current
                    // font family, and every occurrence of the pair's Value is replaced by its
                    // Key. If a pair has Key "K" and Value "V", "V, sans" becomes "K, sans". Pair
                    // order matters when one Value contains another.
                    textStyle.Font.FontFamily = FontFamilyHelper.FontFamilyPaths.Aggregate(textStyle.Font.FontFamily, (current, pair) => current.Replace(pair.Value, pair.Key));
                }
            }
        }
        private IEnumerable<BaseStyle> GetAllStyles(List<DashboardTheme> themes)
        {
            var defaultStyles = DashboardTheme.DefaultStyles;

            // ToDictionary throws ArgumentException if two themes share an Id. The user's theme is
            // picked by the id that GetThemeId chooses for the request's view type.
            var styles = _session.User.GetTheme(themes.ToDictionary(theme => theme.Id), GetThemeId()).Styles;

            // Default styles are added only when no theme style has the same name. If a theme
            // defines "Title" and the defaults are "Title" and "Body", the result is the theme's
            // Title plus the default Body.
            IEnumerable<BaseStyle> rest = defaultStyles.Where(defaultStyle => styles.All(style => style.Name != defaultStyle.Name));

            styles.AddRange(rest);

            return styles;
        }

        private void GetStudioModel(StudioModel studioModel, List<InsightObject> insightObjects)
        {
            var etKinds = Enum.GetValues(typeof(ETypeKind)).Cast<ETypeKind>().ToArray();
            // Every ETypeKind value is passed to each transform function wrapper, so each wrapper
            // is built against the full set of kinds.
            studioModel.TransformationFunctions = TransformFunction.Functions.Select(f => new DBMappingTransformationFunction(f, etKinds)).ToList();
            var sqlFunctionLoader = new ExternalQueryTemplateLoader("AllFunctions");
            // Only the function definitions (the dictionary values) of the "AllFunctions" template
            // are sent; their keys are dropped.
            studioModel.SqlFunctions = sqlFunctionLoader.ExternalQueryTemplate.FunctionDefinitions.Select(pair => pair.Value).ToList();
            studioModel.Calendars = insightObjects.Where(item => item is CalendarObject).Cast<CalendarObject>().ToList();
            studioModel.AllLocales = new List<LocaleItem>();

            foreach (CultureInfo cultureInfo in LocaleCollection.GetSupportedLocales())
            {
                studioModel.AllLocales.Add(new LocaleItem { Id = cultureInfo.Name.ToLower(), Name = cultureInfo.EnglishName });
            }

            // The list is created before reading. A missing time format file is ignored and leaves
            // an empty group list, while other read errors still propagate.
            studioModel.OlapTimeFormatGroups = new List<OlapTimeFormatGroup>();
            try
            {
                var olapTimeFormatDefinition = new OlapTimeFormatReader().Read();
                studioModel.OlapTimeFormatGroups.AddRange(olapTimeFormatDefinition.Groups);
            }
            catch (System.IO.FileNotFoundException)
            {
            }
        }

        private Guid GetThemeId()
        {
            if (_htmlParameter != null)
            {
                // ViewType is compared case-sensitively with the enum names "Tablet" and "Phone".
                // Any other value, or no parameters at all, selects the user's default dashboard
                // theme.
                if (_htmlParameter.ViewType == EViewType.Tablet.ToString())
                {
                    return _session.User.DashboardTabletThemeId;
                }
                if (_htmlParameter.ViewType == EViewType.Phone.ToString())
                {
                    return _session.User.DashboardPhoneThemeId;
                }
            }

            return _session.User.DashboardThemeId;
        }
    }
}
