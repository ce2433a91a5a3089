/*
 * Registers log4net and the environment-appropriate settings manager when the Data Load Manager
 * site starts. It also turns unhandled errors into either a logout redirect, when the inner
 * exception is an unknown session, or a transfer to the error page.
 */
using System;
using System.Web;
using log4net.Config;
using IxbeDor.Insight.Common;
using Insight;

namespace DataLoad
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            XmlConfigurator.Configure();
            ISettingsManager serviceProvider = null;
            // Chosen once at start: Azure role settings when the role environment answers, file
            // configuration otherwise.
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
                        // The partial response is discarded before the transfer; the bare catch
                        // keeps failures from Transfer or End from leaving the handler.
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
            // Page exceptions reach here wrapped by ASP.NET, so with no inner exception there is
            // nothing to classify and the error page is used.
            if (exception.InnerException == null)
            {
                return false;
            }
            else
            {
                try
                {
                    // Thrown again only so the catch clauses can sort it by type.
                    throw exception.InnerException;
                }
                catch (IxbeDor.Insight.Common.UnknownSessionException ex)
                {
                    // True means the redirect already handled the response.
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
