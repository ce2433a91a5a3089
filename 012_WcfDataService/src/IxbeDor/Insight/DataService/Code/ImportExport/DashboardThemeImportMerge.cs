/*
 * Decides how an imported dashboard theme combines with an existing one: it replaces it unless the
 * import is flagged to be preserved, and otherwise merges styles by name.
 */
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
	internal class DashboardThemeImportMerge : IImportMerge
	{
		public EImportMergeType GetMergeType(IIdentifiable importedDoc)
		{
			if (!((IPreserveOnImport)importedDoc).PreserveOnImport)
				return EImportMergeType.Override;
			return EImportMergeType.Merge;
		}

		public IIdentifiable Merge(IIdentifiable importedDoc, IIdentifiable originalDoc)
		{
			var importedTheme = (DashboardTheme)importedDoc;
			var originalTheme = (DashboardTheme)originalDoc;
			if (originalTheme != null)
			{
				// Styles match on Name only. For example, original {A,B} and imported {B,C} give
				// {A,B,C}, with the original B kept. The original theme is changed in place.
				var originalStyles = originalTheme.Styles.Select(style => style.Name).ToHashSet();
				originalTheme.Styles.AddRange(importedTheme.Styles.Where(style => !originalStyles.Contains(style.Name)));
				return originalTheme;
			}
			// With no existing theme, the imported one is kept as is.
			return importedDoc;
		}
	}
}
