/*
 * Drops layout-specific settings that refer to layouts missing from the given list. An unknown
 * active layout is swapped for a reference named Default. The appearances of the view and of each
 * child component are then cut down to those whose layout is listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components.Validation
{
    public class ViewLayoutsValidator
    {
        public static void Validate(ViewComponent view, List<Guid> layoutIds)
        {
            if(layoutIds == null)
            {
                throw new ArgumentNullException(nameof(layoutIds));
            }

            // After this check, the active layout is either one in the list or the Default
            // reference.
            if (!layoutIds.Contains(view.ActiveLayout.Id))
            {
                view.ActiveLayout = new InsightObjectReference<ViewLayout>
                {
                    Id = Guid.Empty,
                    Name = "Default"
                };
            }

            // GetFiltered returns new arrays, so the appearance collections are replaced rather
            // than edited in place.
            view.Appearances = GetFiltered(view.Appearances, layoutIds);
            view.Children.ForEach(component =>
            {
                component.Appearances = GetFiltered(component.Appearances, layoutIds);
            });
        }

        private static T[] GetFiltered<T>(IEnumerable<T> appearances, IEnumerable<Guid> layoutGuids) where T : BaseComponentAppearance
        {
            // Null entries are kept, not dropped, and each other entry is tested with a linear
            // Contains over the id list.
            return appearances.Where(app => app == null || layoutGuids.Contains(app.ViewLayout.Id)).ToArray();
        }
    }
}
