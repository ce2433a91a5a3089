/*
 * Sets up the viewer web application. At start it configures log4net from the XML configuration
 * and registers a settings manager with GlobalServiceProvider. On an unhandled error, it redirects
 * an unknown-session failure to the logout page and transfers every other error to the error page.
 * The remaining application and session events do nothing.
 */
using System;
using IxbeDor.Insight.Common;
using log4net;
using Insight;

namespace InsightViewer
{
    public class Global : System.Web.HttpApplication
    {
        #region Web App Events

        protected void Application_Start(object sender, EventArgs e)
        {
            //Configure logging
            log4net.Config.XmlConfigurator.Configure();
            // Azure-backed settings are used when the role environment is available and file-based
            // settings otherwise; the cast gives both branches of the conditional a common type.
            ISettingsManager settingsManager = Insight.ServiceUrl.RoleEnvironmentIsAvailable
                                                   ? new AzureSettingsManager()
                                                   : (ISettingsManager) (new FileConfigurationSettingsManager());
            GlobalServiceProvider.RegisterService(settingsManager);
        }

        protected void Session_Start(object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            try
            {
                Exception currentError = Server.GetLastError();
                if (currentError!=null)
                {
                    if (!ProcessException(currentError))
                    {
                        // Clearing first discards partial page output, so only Error.aspx renders.
                        System.Web.HttpContext.Current.Response.Clear();
                        Server.Transfer("~/Error.aspx");
                        System.Web.HttpContext.Current.Response.End();
                    }
                }
            }
            catch {}
        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Rethrows the inner exception so the catch clauses can test its type. An
        /// UnknownSessionException sends the browser to Logout.aspx with sessionExpired=1 and
        /// returns true; any other type, or no inner exception, returns false.
        /// </summary>
        private bool ProcessException(Exception exception)
        {
            var excoriginal = exception.InnerException;
            if (excoriginal == null)
            {
                return false;
            }
            //Pattern matching on original exception
            try
            {
                throw excoriginal;
            }
            catch (UnknownSessionException)
            {
                Response.Redirect("~/Logout.aspx?sessionExpired=1");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
