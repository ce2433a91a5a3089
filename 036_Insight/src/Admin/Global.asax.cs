/*
 * Sets up application-wide services for this site. At start it loads the log4net configuration and
 * registers a settings manager, using the Azure role configuration when the role environment is
 * reachable and file configuration otherwise. Unhandled errors pass through ProcessException,
 * which redirects an unknown-session failure to the logout page; anything else goes to the error
 * page.
 */
using System;
using System.Web;
using IxbeDor.Insight.Common;
using log4net.Config;
using Insight;

namespace Admin
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            XmlConfigurator.Configure();
            ISettingsManager serviceProvider = null;
            // RoleEnvironmentIsAvailable decides once, at start, which settings source the whole
            // application uses.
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
                        // Clearing first keeps partial page output out of the error page, and the
                        // empty catch below keeps any exception from Transfer or End inside this
                        // handler.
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
            // ASP.NET wraps exceptions thrown by a page in HttpUnhandledException, so the inner
            // exception is the one to classify.
            if (exception.InnerException == null)
            {
                return false;
            }
            else
            {
                try
                {
                    // Rethrowing lets the catch clauses below match on the inner exception's type.
                    throw exception.InnerException;
                }
                catch (IxbeDor.Insight.Common.UnknownSessionException ex)
                {
                    // Returning true tells Application_Error the response is already handled, so
                    // it skips the error page.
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
