/*
 * Bundles everything needed to produce a grid component: the component, its appearance, group
 * filters, affected driver groups, parent ids and an optional view name. Every value is fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;

namespace WcfDataService.Code.GridComponentData
{
    internal class GridComponentData {

        internal GridComponentData(Component component, BaseComponentAppearance gridAppearance, List<GroupFilter> filters, List<string> affectedDriverGroups, Guid[] parentIds, string viewName = null)
        {
            // Every argument except viewName must be non-null. Empty lists and arrays are
            // accepted. The exception names no parameter, so its message does not say which
            // argument was null.
            if (component == null || gridAppearance == null || filters == null || parentIds == null || affectedDriverGroups == null) throw new ArgumentNullException();
            Component = component;
            GridAppearance = gridAppearance;
            Filters = filters;
            ParentIds = parentIds;
            ViewName = viewName;
            AffectedDriverGroups = affectedDriverGroups;
        }

        internal Component Component { get; private set; }
        internal BaseComponentAppearance GridAppearance { get; private set; }
        /// <summary>
        /// Only the reference is fixed. Because the caller's list is stored as is, changes to it
        /// later show up here.
        /// </summary>
        internal List<GroupFilter> Filters { get; private set; }
        internal Guid[] ParentIds { get; private set; }
        internal string ViewName { get; private set; }
        internal List<string> AffectedDriverGroups { get; private set; }
    }
}
