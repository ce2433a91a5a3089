<%@ Application Language="C#" %>
<%-- The service's settings come from this folder's Web.config, as in the sites' Global
     (036 Admin/Global.asax.cs): registered before the first service call reads them. --%>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        log4net.Config.XmlConfigurator.Configure();
        IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IxbeDor.Insight.Common.ISettingsManager>(
            new IxbeDor.Insight.Common.FileConfigurationSettingsManager());
        // Files (data sources, file processor, exports) under Insight.DataService.FileRootDirectory.
        IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IxbeDor.Insight.DataDefs.FileStorage.IFileStorageProvider>(
            new IxbeDor.Insight.DataDefs.FileStorage.LocalFileStorageProvider());
        // The server logs (LogProvider) are log4net's files.
        IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IxbeDor.Insight.DataService.Code.ILogStorage>(
            new IxbeDor.Insight.DataService.Code.FileLogStorage());
        // Load balancing and high availability follow the SETTINGS row HighAvailabilityEnabled
        // (SessionHelper, the service providers' Init); the scheduler's settings come from it too.
        IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IxbeDor.Insight.DataService.ISchedulerConfigurationProvider>(
            new IxbeDor.Insight.DataService.SchedulerConfigurationProvider());
    }
</script>
