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
                var pageNames = DashboardProvider.Instance.GetResources<Resources.PageNames>(ApplicationType);
                var boldName = string.Format(pageNames.PageNameFormat,
                    ApplicationType.GetEnumDescription(),
                    Resources.ResourceHelper.GetValue(pageNames, PageType));
                return boldName;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            if (ApplicationType == EApplicationType.Undefined)
                throw new ApplicationException(string.Format("ApplicationType: {0}; PageType: {1}", ApplicationType, PageType));
            
            base.OnInit(e);

            Title = PageName;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (PageType!=EPageType.Unknown)
            {
                var pageLabel = new HtmlGenericControl("div") { InnerText = "Version " + BAMConfiguration.GetCurrentVersion() };
                pageLabel.Attributes["class"] = "version";

                Control panel = null;
                foreach (Control c in Controls)
                {
                    panel = c.FindControl("LoginForm");
                    if (panel != null)
                    {
                        panel.Parent.Controls.Add(pageLabel);
                        break;
                    }
                }
                if (panel == null)
                {
                    pageLabel.Attributes["class"] = "version version-bottom";
                    Controls.Add(pageLabel);
                }
            }
        }
        public string UserLocale
        {
            get { return DashboardProvider.Instance.GetUserLocale(ApplicationType); }
        }


        protected override void AddedControl(Control control, int index)
        {

            base.AddedControl(control, index);

            IEnumerable<IRequireApplicationType> controlsRequireApplicationType = control.AllControls().OfType<IRequireApplicationType>();

            foreach (IRequireApplicationType controlRequire in controlsRequireApplicationType)
                controlRequire.ApplicationType = this.ApplicationType;
        }
    }
}
