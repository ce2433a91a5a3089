/*
 * Turns a list of grid components into per-grid data and provides the shared pieces that concrete
 * exporters build on. The constructor creates one GridData per component and keeps its view name
 * at the same index in a parallel list. A subclass's Generate then reads those grids.
 * CreateHeaders(GridData) widens the caption list with one column per extra dimension, then hands
 * it to the subclass's recursive CreateHeaders, starting at the current _rowIndex. The other
 * helpers give unique sheet names, numeric cell typing and link parsing. Sheet names are unique
 * per generator instance, because the names already taken are kept in instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using IxbeDor.Insight.DataDefs.AsOf;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Activity;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Dimensions;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.JavaScriptService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.Storage;

using WcfDataService.Code.InsightService;
using DocumentFormat.OpenXml.Drawing;
using IxbeDor.Insight.Common;
using DocumentFormat.OpenXml.Spreadsheet;

namespace WcfDataService.Code.GridComponentData
{
	internal abstract class BaseExcelGenerator
	{
		#region Fields

		/// <summary>
		/// Filled by the constructor in the same order as _viewNames, so index i in both lists
		/// refers to the same component.
		/// </summary>
		protected readonly IList<GridData> _gridsData = new List<GridData>();
		protected readonly IList<string> _viewNames = new List<string>();
		protected readonly SessionDocuments _sessionDocuments;
		/// <summary>
		/// One-based, and 1 on a fresh generator, so the first header row is row 1.
		/// </summary>
		protected int _rowIndex = 1;
		protected bool _flatExport;

		/// <summary>
		/// Used as a set of sheet names already handed out; every value stored is null.
		/// </summary>
		private readonly Dictionary<string, string> _uniqueTitles = new Dictionary<string, string>();

		#endregion Fields

		#region Internal

		/// <summary>
		/// Only a null sessionDocuments throws here. Each component's driver groups merge the
		/// groups stored with the component and the ones the component reports as affected among
		/// the project's merged driver groups.
		/// </summary>
		internal BaseExcelGenerator(IList<GridComponentData> componentsData, SessionDocuments sessionDocuments,
			ProjectStorageHolder project, LoginDataMap userProperties, bool flatExport)
		{
			if(sessionDocuments == null)
			{
				throw new ArgumentNullException();
			}
			_sessionDocuments = sessionDocuments;
			foreach(GridComponentData gridComponentData in componentsData)
			{
				IList<GroupFilter> filters = gridComponentData.Filters;
				Component component = gridComponentData.Component;
				Guid[] parentIds = gridComponentData.ParentIds;
				IDriverGroup[] groups = DocumentsHelper.MergedDriverGroups(project.Work, sessionDocuments.DriverGroups);
				List<FilterGroup> driverGroups = FilterGroup.MergeGroups(gridComponentData.AffectedDriverGroups.Select(item => new FilterGroup(item)), component.GetAffectedDriverGroups(groups));
				GridData gridData;
				// Process grids are built through the ProcessComponent overload, which takes no
				// flatExport flag; every other grid passes flatExport through.
				if (gridComponentData.GridAppearance is ProcessGridAppearance)
				{
					gridData = new GridData(_sessionDocuments, project, filters, userProperties, (ProcessComponent)gridComponentData.Component, driverGroups, parentIds, true);
				}
				else
				{
					gridData = new GridData(_sessionDocuments, project, filters, userProperties, component, driverGroups, parentIds, flatExport, true);
				}
				_gridsData.Add(gridData);
				_viewNames.Add(gridComponentData.ViewName);
			}

			_flatExport = flatExport;
		}

		/// <summary>
		/// Example: with dimension names Driver, Region, Product and captions [#, Q1, Q2], the
		/// result is [#, Region, Product, Q1, Q2]. Each inserted caption copies the first caption's
		/// id, style and children, so the header gets one column per dimension before the value
		/// columns.
		/// </summary>
		protected void CreateHeaders(GridData gridData)
		{
			bool exportUrlAsText = gridData.ExportUrlAsText;
			List<string> dimensionsInHeader = gridData.DimensionNames().ToList();
			List<GridCell> gridCell = new List<GridCell>(gridData.AllCaptionCells);

			if (dimensionsInHeader != null && dimensionsInHeader.Count > 0 && gridCell.Count > 0)
			{
				List<GridCell> allDimensionCaptions = new List<GridCell>();

				//  start from 1 because the first column is the column that 
				//  contains either a dimension name (e.g. "Driver"),
				//  OR the number for a combination of dimension values (e.g. "1")
				for (int i = 1; i < dimensionsInHeader.Count; i++)
				{
					var dimensionColumnName = dimensionsInHeader[i];

					GridCell childOfTheeExtraOuterdimension = new GridCell(gridCell[0].Id, dimensionColumnName, gridCell[0].TextStyle, null);
					childOfTheeExtraOuterdimension.Children.AddRange(gridCell[0].Children);

					allDimensionCaptions.Add(childOfTheeExtraOuterdimension);
				}

				// Inserting at index 1 keeps the original first caption in front of the added
				// dimension captions.
				gridCell.InsertRange(1, allDimensionCaptions);
			}

			CreateHeaders(gridData, gridCell, _rowIndex, exportUrlAsText);
		}

		/// <summary>
		/// Example: title "Sales" with view "Q1" gives "Q1(Sales)". A second request for the same
		/// pair gives "Q1(Sales)_1", and a third gives "Q1(Sales)_2".
		/// </summary>
		protected string GetUniqueSheetName(string title, string viewName)
		{
			string tempTitle = title;

			if(viewName != null)
			{
				tempTitle = string.Format("{0}({1})", viewName, tempTitle);
			}

			// A name such as "A/B" becomes "A-B".
			tempTitle = Regex.Replace(tempTitle, @"['*\[\]/\\:?]", "-", RegexOptions.IgnoreCase);

			// The cut to 28 characters happens before any numeric suffix is added, so a suffixed
			// name can be longer than 28.
			tempTitle = tempTitle.Substring(0, Math.Min(tempTitle.Length, 28));

			// With no underscore, "_1" is appended; after a trailing underscore, "1" is appended.
			// A numeric tail after the last underscore is incremented ("Cost_9" becomes
			// "Cost_10"), and any other tail gets "_1" ("Cost_ab" becomes "Cost_ab_1"). This
			// repeats until the name is unused.
			while(_uniqueTitles.ContainsKey(tempTitle))
			{
				//If title already contains '_' then increment number postfix
				int lastIndex = tempTitle.LastIndexOf('_');
				if(lastIndex == -1)
					tempTitle += "_1";
				else if(lastIndex == tempTitle.Length - 1)
					tempTitle += "1";
				else
				{
					string postfix = tempTitle.Substring(lastIndex + 1);
					uint n;
					if(!uint.TryParse(postfix, out n))
					{
						tempTitle += "_1";
					}
					else
					{
						tempTitle = tempTitle.Substring(0, lastIndex + 1) + (++n);
					}
				}
			}
			var result = tempTitle.ToString();
			// Recorded so that a later call for the same title gets a suffix.
			_uniqueTitles.Add(result, null);
			return result;
		}

		/// <summary>
		/// Returns valueStr unchanged with type String, unless rawValue is one of the numeric types
		/// IsNumericType accepts and valueStr parses as a double in the current culture. Currency
		/// is never chosen here.
		/// </summary>
		protected static string GetValue(object rawValue, string valueStr, out CellType type, bool formattedExcel = false)
		{
			type = CellType.String;

			double num;
			if (!(rawValue is string) && IsNumericType(rawValue) && double.TryParse(valueStr, out num))
			{
				type = CellType.Number;

				// For formatted output the display text is kept but its group separators are
				// dropped, e.g. "1,234.5" becomes "1234.5" under en-US.
				if(formattedExcel)
				{
					var groupSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator;
					valueStr = valueStr.Replace(groupSeparator, string.Empty);
				}
				else
				{
					// Otherwise the text is rebuilt from the raw value, not from valueStr.
					valueStr = ValueFormatAssistant.FormatValueByDefault(rawValue);
				}
			}

			return valueStr;
		}

		/// <summary>
		/// Only boxed double, float, decimal, int, long and short count as numeric. Null and every
		/// other type, byte and uint included, give false.
		/// </summary>
		protected static bool IsNumericType(object rawValue)
		{
			if (ReferenceEquals(rawValue, null))
			{
				return false;
			}

			if (rawValue is double)
			{
				return true;
			}

			if (rawValue is float)
			{
				return true;
			}

			if (rawValue is decimal)
			{
				return true;
			}

			if (rawValue is int)
			{
				return true;
			}

			if (rawValue is long)
			{
				return true;
			}

			if (rawValue is short)
			{
				return true;
			}

			return false;
		}

		internal abstract byte[] Generate();

		#endregion Internal

		#region Protected

		protected enum CellType
		{
			String,
			Number,
			Currency
		}

		/// <summary>
		/// Recursion to create captions for each level
		/// </summary>
		protected abstract void CreateHeaders(GridData gridData, List<GridCell> captionCells, int deepIdx, bool exportUrlAsText);

		/// <summary>
		/// Get max children for current level
		/// </summary>
		/// <param name="captionCells">Captions in current level</param>
		/// <param name="deep">Current level of deep</param>
		/// <param name="sumByLevel">All children in current grid</param>
		/// <returns></returns>
		protected static int MaxChildren(List<GridCell> captionCells, int deep, List<int> sumByLevel)
		{
			if(captionCells == null || captionCells.Count == 0)
				return 0;

			// sumByLevel[deep] counts the captions at each depth across the whole subtree, so each
			// top-level call needs a fresh list.
			if(deep >= sumByLevel.Count)
				sumByLevel.Add(captionCells.Count);
			else
				sumByLevel[deep] += captionCells.Count;

			captionCells.ForEach(el => MaxChildren(el.Children, deep + 1, sumByLevel));

			// Only the outermost call returns a value: the size of its widest level. Example:
			// children [A(a1, a2), B(b1)] give level counts 2 and 3, so the result is 3. Recursive
			// calls return 0, which is ignored.
			return deep == 0 ? sumByLevel.Max() : 0;
		}

		#endregion Protected

		#region Private

		/// <summary>
		/// Reads markup such as &lt;a href="page"&gt;Home&lt;/a&gt;. Group 1 holds the href value,
		/// quoted or unquoted ("page"), and group 2 holds the text up to the next '&lt;' ("Home").
		/// </summary>
		public static string TryGetUrlValue(string value, bool asUrl)
		{
			value = value.Trim();
			string pattern = @"href\s*=\s*(?:""(?<1>[^""]*)""|(?<1>\S+))\s*>(?<2>[^<]*)";
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
			Match m = r.Match(value);
			if (m.Groups.Count != 3)
			{
				return null;
			}
			// When asUrl is false the href value is returned; when true, the link text.
			if (!asUrl)
			{
				return m.Groups[1].Value;
			}
			return m.Groups[2].Value;
		}

		#endregion Private
	}
}
