using System;
using Insight.DashboardSystem;

namespace Insight.Admin
{
    public class Default : DefaultAdminPage
    {
        /// <summary>Raises the <see cref="E:System.Web.UI.Control.Load" /> event.</summary>
        /// <param name="e">The <see cref="T:System.EventArgs" /> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Logged before base.OnLoad, so this entry is written even when the base page's login
            // handling throws.
            Logger.Debug("Insight Admin loaded");
            base.OnLoad(e);
        }
    }
}
