namespace WcfDataService.Code.GridComponentData
{
	using IxbeDor.Insight.DataDefs.Components;
	using IxbeDor.Insight.DataDefs.Components.Appearances;
	using IxbeDor.Insight.DataDefs.DataService;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Grid component data
	/// </summary>
	internal class GridComponentData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GridComponentData"/> class.
		/// </summary>
		/// <param name="component">The component</param>
		/// <param name="gridAppearance">The grid appearance</param>
		/// <param name="filters">The filters</param>
		/// <param name="parentIds">The parent ids</param>
		/// <param name="viewName">The view name</param>
		/// <param name="affectedDriverGroups">The affected driver groups</param>
		internal GridComponentData(Component component, GridAppearance gridAppearance, List<GroupFilter> filters, List<string> affectedDriverGroups, Guid[] parentIds, string viewName = null)
		{
			// Every argument except viewName is required; the exception does not name the argument
			// that was null.
			if (component == null || gridAppearance == null || filters == null || parentIds == null || affectedDriverGroups == null)
			{
				throw new ArgumentNullException();
			}

			// The lists and the array are kept as passed, not copied, so later changes made by the
			// caller show through these properties.
			this.Component = component;
			this.GridAppearance = gridAppearance;
			this.Filters = filters;
			this.ParentIds = parentIds;
			this.ViewName = viewName;
			this.AffectedDriverGroups = affectedDriverGroups;
		}

		/// <summary>
		/// Gets the component
		/// </summary>
		internal Component Component { get; private set; }

		/// <summary>
		/// Gets the grid appearance
		/// </summary>
		internal GridAppearance GridAppearance { get; private set; }

		/// <summary>
		/// Gets the filters
		/// </summary>
		internal List<GroupFilter> Filters { get; private set; }

		/// <summary>
		/// Gets the parent ids
		/// </summary>
		internal Guid[] ParentIds { get; private set; }

		/// <summary>
		/// Gets the view name
		/// </summary>
		internal string ViewName { get; private set; }

		/// <summary>
		/// Gets the affected driver groups
		/// </summary>
		internal List<string> AffectedDriverGroups { get; private set; }
	}
}
