<%@ Application Language="C#" %>
<%-- The service's settings come from this folder's Web.config, as in the sites' Global
     (036 Admin/Global.asax.cs): registered before the first service call reads them. --%>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        log4net.Config.XmlConfigurator.Configure();
        IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IxbeDor.Insight.Common.ISettingsManager>(
            new IxbeDor.Insight.Common.FileConfigurationSettingsManager());
    }
</script>
