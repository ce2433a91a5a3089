/*
 * Produces the same output as CSVGenerator, but with tabs between columns instead of the
 * culture-based delimiter.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.JavaScriptService;
using IxbeDor.Insight.DataDefs.Project;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code.GridComponentData
{
	internal class TsvGenerator : CSVGenerator
	{
		#region Internal

		internal TsvGenerator(IList<GridComponentData> componentsData, SessionDocuments sessionDocuments,
			ProjectStorageHolder project, LoginDataMap userProperties, bool flatExport)
			: base(componentsData, sessionDocuments, project, userProperties, flatExport)
		{
		}
		
		#endregion Internal

		#region Protected

		/// <summary>
		/// Every SCell the base class creates reads this property, so this override alone changes
		/// the separator.
		/// </summary>
		protected override char ColumnDelimiter
		{
			get
			{
				return '\t';
			}
		}
		#endregion Protected
	}
}
