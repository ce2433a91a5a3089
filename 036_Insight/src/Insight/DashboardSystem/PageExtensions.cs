/*
 * Enumerates a control and its whole subtree lazily in depth-first pre-order, yielding the control
 * itself first and recursing once per level of nesting.
 */
using System.Collections.Generic;
using System.Web.UI;

namespace Insight.DashboardSystem
{
    public static class PageExtensions
    {
        public static IEnumerable<Control> AllControls(this Control thisControl)
        {
            yield return thisControl;
            foreach (Control control in thisControl.Controls)
                foreach (Control child in control.AllControls())
                    yield return child;
        }
    }
}
