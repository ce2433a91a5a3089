/*
 * Base page for the dashboard. It holds the application and page type and refuses to initialize
 * without an application type. It titles the page with a localized name and adds a version label
 * under the login form or at the page bottom. It also passes its ApplicationType to each
 * IRequireApplicationType control added to it, and emits the client constants as a startup script
 * during PreRender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace Insight.DashboardSystem
{
    public class PageBase : Page
    {
        public EApplicationType ApplicationType { get; set; }
        public EPageType PageType { get; set; }

        public string PageName
        {
            get
            {
                // Rebuilt on each read from the PageNames resource for ApplicationType.
                // PageNameFormat receives the application description and the name resolved for
                // PageType.
                var pageNames = DashboardProvider.Instance.GetResources<Resources.PageNames>(ApplicationType);
                var boldName = string.Format(pageNames.PageNameFormat,
                    ApplicationType.GetEnumDescription(),
                    Resources.ResourceHelper.GetValue(pageNames, PageType));
                return boldName;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Checked before base.OnInit, so a page without an application type fails with both
            // values in the message instead of loading resources for Undefined.
            if (ApplicationType == EApplicationType.Undefined)
                throw new ApplicationException(string.Format("ApplicationType: {0}; PageType: {1}", ApplicationType, PageType));
            
            base.OnInit(e);

            Title = PageName;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Pages whose PageType is Unknown get no version label.
            if (PageType!=EPageType.Unknown)
            {
                var pageLabel = new HtmlGenericControl("div") { InnerText = "Version " + BAMConfiguration.GetCurrentVersion() };
                pageLabel.Attributes["class"] = "version";

                Control panel = null;
                // Searches from each top-level control for the LoginForm that ErrorControl and
                // LogoutControl build. When it is found, the label is appended to the form's
                // parent so it renders after the form.
                foreach (Control c in Controls)
                {
                    panel = c.FindControl("LoginForm");
                    if (panel != null)
                    {
                        panel.Parent.Controls.Add(pageLabel);
                        break;
                    }
                }
                // Without such a form, the label goes at the end of the page with the extra
                // version-bottom class.
                if (panel == null)
                {
                    pageLabel.Attributes["class"] = "version version-bottom";
                    Controls.Add(pageLabel);
                }
            }
        }
        /// <summary>The data service session of this request.</summary>
        public Guid SessionId { get; set; }

        /// <summary>The session id the client sent in its session cookie; Guid.Empty when none.</summary>
        public Guid ClientSessionId
        {
            get { return DashboardProvider.Instance.GetSessionInfo(Context).SessionID; }
        }

        public string Locale { get; set; }

        /// <summary>The "locale" request parameter.</summary>
        public string RequestLocale
        {
            get { return Request["locale"]; }
        }

        public string ManualTest
        {
            get { return Request["ManualTest"]; }
        }

        /// <summary>Settings handed to the client: rendered as the page's startup script.</summary>
        protected readonly ClientConstants constants = new ClientConstants();

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Registered once per page type under the key StartUpScript. The text of constants is
            // taken here, so changes made to it after this point are not sent.
            if (!ClientScript.IsStartupScriptRegistered(GetType(), "StartUpScript"))
                ClientScript.RegisterStartupScript(GetType(), "StartUpScript", constants.ToString());
        }

        public string UserLocale
        {
            get { return DashboardProvider.Instance.GetUserLocale(ApplicationType); }
        }


        protected override void AddedControl(Control control, int index)
        {

            base.AddedControl(control, index);

            // Runs for each control added directly to the page. It visits that control and all
            // descendants present at that moment, giving each IRequireApplicationType the page's
            // current ApplicationType; this is how ErrorControl and LogoutControl get the value
            // they use in OnInit.
            IEnumerable<IRequireApplicationType> controlsRequireApplicationType = control.AllControls().OfType<IRequireApplicationType>();

            foreach (IRequireApplicationType controlRequire in controlsRequireApplicationType)
                controlRequire.ApplicationType = this.ApplicationType;
        }
    }
}
