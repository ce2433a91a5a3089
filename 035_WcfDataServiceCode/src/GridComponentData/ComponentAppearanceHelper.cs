/*
 * Finds the grid appearance for a component, whether its appearance is a process appearance that
 * carries one or is a grid appearance itself.
 */
namespace WcfDataService.Code.GridComponentData
{
	using IxbeDor.Insight.DataDefs.Components;
	using IxbeDor.Insight.DataDefs.Components.Appearances;
	using IxbeDor.Insight.DataDefs.Components.Process;

	/// <summary>
	/// Helper
	/// </summary>
	public static class ComponentAppearanceHelper
	{
		/// <summary>
		/// Extension method
		/// </summary>
		/// <param name="component">Component</param>
		/// <returns>Grid appearance</returns>
		public static GridAppearance TryGetGridAppearance(this BaseComponent component)
		{
			GridAppearance gridAppearance = null;

			// A null appearance fails both type checks, as does any other appearance type.
			if (component.ComponentAppearance is BaseProcessAppearance)
			{
				gridAppearance = component.GenericComponentAppearance<BaseProcessAppearance>().GridAppearance;
			}
			else if (component.ComponentAppearance is GridAppearance)
			{
				gridAppearance = component.GenericComponentAppearance<GridAppearance>();
			}

			// Null in those cases, so callers must check before use.
			return gridAppearance;
		}
	}
}
