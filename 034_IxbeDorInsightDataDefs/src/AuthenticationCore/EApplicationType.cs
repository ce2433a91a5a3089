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
        ADMIN_CONSOLE,
        APIDashboard,
        AdminDesktop,
        AdminMe,
        AdminServer,
        Administration,
        AdministrationSdk,
        AdministratorTool,
        BackgroundService,
        Builder,
        Client,
        Cloud,
        Command,
        ConfigAdminDesktop,
        ConfigurationManager,
        Configurator,
        DBUpdater,
        DESIGNER_APP,
        DInsight,
        Dashboard,
        DashboardServer,
        DataFileWizard,
        DataLoad,
        DataLoadConnections,
        DataProcessingClient,
        DataProvider,
        DataReports,
        DatabaseUpdater,
        DbOperator,
        Debugger,
        Designer,
        DevConsole,
        DistributionService,
        EXCEL_AGENT,
        EXCEL_UDF,
        ExportImport,
        FeedProcessingHost,
        FuelPurchaseSummary,
        GUIClient,
        Html,
        Import,
        Insight,
        InsightAdmin,
        InsightDataMart,
        InsightDataService,
        InsightDesigner,
        InsightStudio,
        InsightThemeEditor,
        InsightWebDashboard,
        InsightWebParsingService,
        InsightWebStudio,
        InternalService,
        KTAServer,
        Loader,
        MVC_SERVICE,
        Maintenance,
        Manager,
        MaterialLicense,
        Mobile,
        MobileApp,
        Node,
        OData,
        OlapExcel,
        Other,
        Parser,
        Portal,
        PreDashboard,
        RInsight,
        ReportEngine,
        Rsd,
        SDC,
        SchedulerService,
        Server,
        Silverlight,
        SqlService,
        TEST_RUNNER,
        TaskManager,
        TestServer,
        ThemeEditor,
        Unknown,
        View,
        ViewAdministration,
        ViewAnalysis,
        ViewerWebApplication,
        WEB_UI,
        WPF,
        WSD,
        Web,
        WebForms,
        WebService,
        WebSite,
        WebViewer
    }
}
