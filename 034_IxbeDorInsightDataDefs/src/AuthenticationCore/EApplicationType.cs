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
        Tenant
    }
}
