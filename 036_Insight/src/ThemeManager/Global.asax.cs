/*
 * Starts the Theme Manager site with log4net configured and a settings manager registered for the
 * current environment. Its error hook sends unknown-session failures to the logout page and every
 * other unhandled error to the error page.
 */
using System;
using System.Web;
using IxbeDor.Insight.Common;
using log4net.Config;
using Insight;

namespace ThemeManager
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            XmlConfigurator.Configure();
            ISettingsManager serviceProvider = null;
            // The Azure role probe picks the settings source once for the application's lifetime.
            serviceProvider = !ServiceUrl.RoleEnvironmentIsAvailable ? new FileConfigurationSettingsManager() : (ISettingsManager)new AzureSettingsManager();
            GlobalServiceProvider.RegisterService(serviceProvider);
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
                Exception exception = Server.GetLastError();

                if (exception != null)
                {
                    if (!ProcessException(exception))
                    {
                        // Output is cleared so only the error page is sent, and the surrounding
                        // bare catch absorbs anything Transfer or End throws.
                        HttpContext.Current.Response.Clear();
                        Server.Transfer("~/Error.aspx");
                        HttpContext.Current.Response.End();
                    }
                }
            }
            catch
            {
            }
        }

        protected void Session_End(object sender, EventArgs e)
        {
        }

        protected void Application_End(object sender, EventArgs e)
        {
        }

        private bool ProcessException(Exception exception)
        {
            // ASP.NET wraps page exceptions, so a missing inner exception leaves only the error
            // page.
            if (exception.InnerException == null)
            {
                return false;
            }
            else
            {
                try
                {
                    // Rethrown so the catch clauses can test its type.
                    throw exception.InnerException;
                }
                catch (IxbeDor.Insight.Common.UnknownSessionException ex)
                {
                    // Returning true stops Application_Error from also transferring to the error
                    // page.
                    Response.Redirect("~/Logout.aspx?sessionExpired=1");
                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }
    }
}
