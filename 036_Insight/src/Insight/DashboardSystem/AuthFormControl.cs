/*
 * Builds an authentication page's markup as nested server-side HTML controls. During OnInit the
 * back link gets its target, and then an "auth-form" div is added that holds a panel and a version
 * line. The panel holds only the logo row unless a subclass overrides CreatePanel. ApplicationType
 * and _logoAlt are read while the tree is built, so they must be set before Init runs. The message
 * and link rows place the shared _message and _backLink fields.
 */
using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Insight.DashboardSystem.Resources;
using IxbeDor.Insight.Common;
using System.Web.UI.WebControls;

namespace Insight.DashboardSystem
{
    public class AuthFormControl : Control, IRequireApplicationType
    {
        public EApplicationType ApplicationType { get; set; }

        #region UI

        protected override void OnInit(EventArgs e)
        {
            // The back link is given its target here, before any row that places it is built, so
            // the link always points at the forms-authentication default page.
            _backLink.NavigateUrl = FormsAuthentication.DefaultUrl;
            Controls.Add(CreateWrapper());
        }

        protected HtmlControl CreateWrapper()
        {
            HtmlGenericControl container = new HtmlGenericControl("div");
            container.Attributes.Add("class", "auth-form");

            container.Controls.Add(CreatePanel());

            container.Controls.Add(VersionRow());
            return container;
        }

        /// <summary>
        /// Subclasses can override this to add rows, for example the message or link rows, after
        /// the logo.
        /// </summary>
        protected virtual HtmlControl CreatePanel()
        {
            HtmlGenericControl panel = new HtmlGenericControl("div");
            panel.Attributes.Add("class", "auth-form-panel");

            panel.Controls.Add(CreateLogoRow());
            return panel;
        }

        private HtmlControl VersionRow()
        {
            HtmlGenericControl versionText = new HtmlGenericControl("div")
            {
                InnerText = $"Version {BAMConfiguration.GetCurrentVersion()}"
            };
            versionText.Attributes.Add("class", "version");

            return versionText;
        }

        protected HtmlControl CreateLogoRow()
        {
            HtmlGenericControl row = new HtmlGenericControl("div");
            row.Attributes.Add("class", "logo");

            HtmlImage logo = new HtmlImage();
            logo.Alt = _logoAlt;
            // Concatenation turns the enum into its member name, so each application type maps to
            // its own PNG file.
            logo.Src = "/Insight/Images/Logo/" + ApplicationType + ".png";
            row.Controls.Add(logo);

            return row;
        }

        protected HtmlControl CreateMessageRow()
        {
            HtmlGenericControl row = new HtmlGenericControl("div");
            row.Attributes.Add("class", "message");

            row.Controls.Add(_message);

            return row;
        }

        protected HtmlControl CreateLinkRow()
        {
            HtmlGenericControl row = new HtmlGenericControl("div");
            row.Attributes.Add("class", "back");

            row.Controls.Add(_backLink);

            return row;
        }

        #endregion

        #region Fields

        /// <summary>
        /// These single instances are shared, so each can be placed in only one row of the tree.
        /// </summary>
        protected HyperLink _backLink = new HyperLink();
        protected LiteralControl _message = new LiteralControl();

        protected string _logoAlt;

        #endregion
    }
}
