namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Type of application
    /// </summary>
    public enum EApplicationType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,

        /// <summary>
        /// Install manager
        /// </summary>
        InstallManager,

        /// <summary>
        /// Project installer
        /// </summary>
        ProjectInstaller,

        /// <summary>
        /// Admin application
        /// </summary>
        Admin,

        /// <summary>
        /// Theme manager
        /// </summary>
        ThemeManager,

        /// <summary>
        /// Studio application
        /// </summary>
        Studio,

        /// <summary>
        /// Data load manager
        /// </summary>
        DataLoadManager,

        /// <summary>
        /// Viewer
        /// </summary>
        Viewer,

        /// <summary>
        /// Excel
        /// </summary>
        Excel,
        
        /// <summary>
        /// Scheduler
        /// </summary>
        Scheduler,

        /// <summary>
        /// DataLoader
        /// </summary>
        DataLoader,

        /// <summary>
        /// MetricsMart
        /// </summary>
        MetricsMart,

        /// <summary>
        /// Server/Master Node
        /// </summary>
        MasterNode,

        /// <summary>
        /// Server/Slave Node
        /// </summary>
        ServiceNode,

        /// <summary>
        /// File Processor
        /// </summary>
        FileProcessor,

        /// <summary>
        /// Import Export service
        /// </summary>
        ImportExport,
 
        /// <summary>
        /// Report Distribution Service
        /// </summary>
        ReportDistribution,

        /// <summary>
        /// Alert Distribution Service
        /// </summary>
        AlertDistribution,

        /// <summary>
        /// ICCC
        /// </summary>
        ICCC,

        /// <summary>
        /// Tenant management
        /// </summary>
        Tenant,

        // Client kinds the service's access checks (012/035) name

        /// <summary>
        /// Admin console
        /// </summary>
        ADMIN_CONSOLE,

        /// <summary>
        /// Dashboard API client
        /// </summary>
        APIDashboard,

        /// <summary>
        /// Admin desktop application (another version's name of the Admin application; its checks read Admin)
        /// </summary>
        AdminDesktop,

        /// <summary>
        /// AdminMe client
        /// </summary>
        AdminMe,

        /// <summary>
        /// Admin server application (another version's name of the Admin web application; its checks read Admin)
        /// </summary>
        AdminServer,

        /// <summary>
        /// Administration application (another version's name of Admin; the right checks read Admin)
        /// </summary>
        Administration,

        /// <summary>
        /// Administration SDK
        /// </summary>
        AdministrationSdk,

        /// <summary>
        /// Administrator tool
        /// </summary>
        AdministratorTool,

        /// <summary>
        /// Background service
        /// </summary>
        BackgroundService,

        /// <summary>
        /// Builder
        /// </summary>
        Builder,

        /// <summary>
        /// Client
        /// </summary>
        Client,

        /// <summary>
        /// Cloud service
        /// </summary>
        Cloud,

        /// <summary>
        /// Command session
        /// </summary>
        Command,

        /// <summary>
        /// Configuration admin desktop application
        /// </summary>
        ConfigAdminDesktop,

        /// <summary>
        /// Configuration manager
        /// </summary>
        ConfigurationManager,

        /// <summary>
        /// Configurator
        /// </summary>
        Configurator,

        /// <summary>
        /// Database updater
        /// </summary>
        DBUpdater,

        /// <summary>
        /// Designer application
        /// </summary>
        DESIGNER_APP,

        /// <summary>
        /// DInsight
        /// </summary>
        DInsight,

        /// <summary>
        /// Dashboard
        /// </summary>
        Dashboard,

        /// <summary>
        /// Dashboard server
        /// </summary>
        DashboardServer,

        /// <summary>
        /// Data file wizard
        /// </summary>
        DataFileWizard,

        /// <summary>
        /// Data load
        /// </summary>
        DataLoad,

        /// <summary>
        /// Data load connections
        /// </summary>
        DataLoadConnections,

        /// <summary>
        /// Data processing client
        /// </summary>
        DataProcessingClient,

        /// <summary>
        /// Data provider
        /// </summary>
        DataProvider,

        /// <summary>
        /// Data reports
        /// </summary>
        DataReports,

        /// <summary>
        /// Database updater service
        /// </summary>
        DatabaseUpdater,

        /// <summary>
        /// Database operator
        /// </summary>
        DbOperator,

        /// <summary>
        /// Debugger
        /// </summary>
        Debugger,

        /// <summary>
        /// Designer (another version's name of the Admin application in HtmlDataService.ProjectCreationAndProfiler; its checks read Admin)
        /// </summary>
        Designer,

        /// <summary>
        /// Developer console
        /// </summary>
        DevConsole,

        /// <summary>
        /// Distribution service
        /// </summary>
        DistributionService,

        /// <summary>
        /// Excel agent
        /// </summary>
        EXCEL_AGENT,

        /// <summary>
        /// Excel user-defined functions
        /// </summary>
        EXCEL_UDF,

        /// <summary>
        /// Export/import tool
        /// </summary>
        ExportImport,

        /// <summary>
        /// Feed processing host
        /// </summary>
        FeedProcessingHost,

        /// <summary>
        /// Fuel purchase summary client
        /// </summary>
        FuelPurchaseSummary,

        /// <summary>
        /// GUI client (another version's name of the Admin application in HtmlDataService.ProjectModelAndDataLoads; its checks read Admin)
        /// </summary>
        GUIClient,

        /// <summary>
        /// Html client
        /// </summary>
        Html,

        /// <summary>
        /// Import
        /// </summary>
        Import,

        /// <summary>
        /// Insight
        /// </summary>
        Insight,

        /// <summary>
        /// Insight admin
        /// </summary>
        InsightAdmin,

        /// <summary>
        /// Insight data mart
        /// </summary>
        InsightDataMart,

        /// <summary>
        /// Insight data service
        /// </summary>
        InsightDataService,

        /// <summary>
        /// Insight designer
        /// </summary>
        InsightDesigner,

        /// <summary>
        /// Insight studio
        /// </summary>
        InsightStudio,

        /// <summary>
        /// Insight theme editor
        /// </summary>
        InsightThemeEditor,

        /// <summary>
        /// Insight web dashboard
        /// </summary>
        InsightWebDashboard,

        /// <summary>
        /// Insight web parsing service
        /// </summary>
        InsightWebParsingService,

        /// <summary>
        /// Insight web studio
        /// </summary>
        InsightWebStudio,

        /// <summary>
        /// Internal service
        /// </summary>
        InternalService,

        /// <summary>
        /// KTA server
        /// </summary>
        KTAServer,

        /// <summary>
        /// Loader
        /// </summary>
        Loader,

        /// <summary>
        /// MVC service
        /// </summary>
        MVC_SERVICE,

        /// <summary>
        /// Maintenance
        /// </summary>
        Maintenance,

        /// <summary>
        /// Manager
        /// </summary>
        Manager,

        /// <summary>
        /// Material licence client
        /// </summary>
        MaterialLicense,

        /// <summary>
        /// Mobile
        /// </summary>
        Mobile,

        /// <summary>
        /// Mobile application
        /// </summary>
        MobileApp,

        /// <summary>
        /// Node
        /// </summary>
        Node,

        /// <summary>
        /// OData service
        /// </summary>
        OData,

        /// <summary>
        /// OLAP Excel
        /// </summary>
        OlapExcel,

        /// <summary>
        /// Other
        /// </summary>
        Other,

        /// <summary>
        /// Parser
        /// </summary>
        Parser,

        /// <summary>
        /// Portal
        /// </summary>
        Portal,

        /// <summary>
        /// Pre-dashboard
        /// </summary>
        PreDashboard,

        /// <summary>
        /// RInsight
        /// </summary>
        RInsight,

        /// <summary>
        /// Report engine
        /// </summary>
        ReportEngine,

        /// <summary>
        /// RSD
        /// </summary>
        Rsd,

        /// <summary>
        /// SDC
        /// </summary>
        SDC,

        /// <summary>
        /// Scheduler service
        /// </summary>
        SchedulerService,

        /// <summary>
        /// Server
        /// </summary>
        Server,

        /// <summary>
        /// Silverlight client
        /// </summary>
        Silverlight,

        /// <summary>
        /// SQL service
        /// </summary>
        SqlService,

        /// <summary>
        /// Test runner
        /// </summary>
        TEST_RUNNER,

        /// <summary>
        /// Task manager
        /// </summary>
        TaskManager,

        /// <summary>
        /// Test server
        /// </summary>
        TestServer,

        /// <summary>
        /// Theme editor
        /// </summary>
        ThemeEditor,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// View
        /// </summary>
        View,

        /// <summary>
        /// View administration
        /// </summary>
        ViewAdministration,

        /// <summary>
        /// View analysis
        /// </summary>
        ViewAnalysis,

        /// <summary>
        /// Viewer web application
        /// </summary>
        ViewerWebApplication,

        /// <summary>
        /// Web UI
        /// </summary>
        WEB_UI,

        /// <summary>
        /// WPF client
        /// </summary>
        WPF,

        /// <summary>
        /// WSD
        /// </summary>
        WSD,

        /// <summary>
        /// Web
        /// </summary>
        Web,

        /// <summary>
        /// Web Forms client
        /// </summary>
        WebForms,

        /// <summary>
        /// Web service
        /// </summary>
        WebService,

        /// <summary>
        /// Web site
        /// </summary>
        WebSite,

        /// <summary>
        /// Web viewer
        /// </summary>
        WebViewer
    }
}
