/*
 * Marks cells and rows of component data with conditional painting items. Cell i of a row holds
 * the result for seriesIds[i]. Each series' painting items are tested in order against that cell's
 * raw result, either against a fixed value or against another series' cell in the same row, and
 * the first match is stored on the cell. GetExpressionResult does the test: it casts both values
 * to the series type, applies the filter operator, and returns false if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using System.Text.RegularExpressions;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;

namespace WcfDataService.Code
{
	internal class DataRowPainter
	{
		/// <summary>
		/// The total row is painted with the same series list as the data rows.
		/// </summary>
		public static void PaintCells(ComponentData componentData, List<Guid> seriesIds, DocumentReference<Process> process, BaseDataDefinition dataDefinition, Project project, EComponentType componentType)
		{
			componentData.DataRows.ForEach(row => PaintCells(row, seriesIds, dataDefinition, process, project, componentType));

			PaintCells(componentData.TotalRow, seriesIds, dataDefinition, process, project, componentType);
		}

		public static void PaintCells(RowData row, DataRequestConfiguration configuration, Project project, EComponentType componentType)
		{
			PaintCells(row, configuration.SeriesFilters.Select(filter => filter.SeriesId).ToList(), configuration.ComponentDefinition, null, project, componentType);
		}

		private static void PaintCells(RowData row, List<Guid> seriesIds, BaseDataDefinition dataDefinition, DocumentReference<Process> process, Project project, EComponentType componentType)
		{
			for (var i = 0; i < seriesIds.Count; i++)
			{
				var currentSeries = dataDefinition.FindSeries(seriesIds[i]);
				var forceType = DataProvider.GetSeriesType(currentSeries, process, project);

				// Series that cannot be found, series without painting items, and indexes past the
				// row's cells are skipped, so a short row only paints its leading cells.
				if (currentSeries == null || currentSeries.DataDefinition.CellPaintingItems.Count <= 0 || i >= row.Cells.Count)
					continue;

				var cellData = row.Cells[i];

				foreach (var cellPaintingItem in currentSeries.DataDefinition.CellPaintingItems)
				{
					var calculatedValue = false;
					if (cellPaintingItem.SeriesPaintingType == ESeriesPaintingType.Series)
					{
						// Painting items should be defined only on single measure attributes.
						if (seriesIds.FindAll(s => s == cellPaintingItem.SeriesId).Count == 1 && seriesIds.IndexOf(cellPaintingItem.SeriesId) < row.Cells.Count)
						{
							var compareToCellData = row.Cells[seriesIds.IndexOf(cellPaintingItem.SeriesId)];
							if (GetExpressionResult(cellData.RawResult, compareToCellData.RawResult, cellPaintingItem.FilterType, forceType.Value))
								calculatedValue = true;
						}
					}
					else if (cellPaintingItem.SeriesPaintingType == ESeriesPaintingType.Value)
					{
						if (GetExpressionResult(cellData.RawResult, cellPaintingItem.Value, cellPaintingItem.FilterType, forceType.Value))
							calculatedValue = true;
					}

					if (!calculatedValue)
						continue;

					cellData.CellPaintingItem = cellPaintingItem;

					// && binds tighter than ||, so the loop stops without setting a row item when
					// the row already has one, or when the item is not whole-row and the component
					// is not a 3D graph. For a 3D graph, any matching item becomes the row item if
					// the row has none yet.
					if (row.RowPaintingItem != null || !cellPaintingItem.WholeRow && componentType != EComponentType.Graph3D)
						break;

					row.RowPaintingItem = cellPaintingItem;

					break;
				}
			}
		}

		/// <summary>
		/// None matches everything, and a null on either side matches nothing.
		/// </summary>
		public static bool GetExpressionResult(object value1, object value2, TypeUtils.EFilterType operatorType, ETypeKind type)
		{
			try
			{
				if (operatorType == TypeUtils.EFilterType.None)
					return true;

				if (value1 == null || value2 == null)
					return false;

				var enumerable2 = value2 as IEnumerable<object>;
				// A list on the right side matches if any element matches for Equals and InRows.
				// For every other operator, all elements must match.
				if (enumerable2 != null)
					return operatorType == TypeUtils.EFilterType.Equals || operatorType == TypeUtils.EFilterType.InRows
						? enumerable2.Any(v => GetExpressionResult(value1, v, operatorType, type))
						: enumerable2.All(v => GetExpressionResult(value1, v, operatorType, type));

				// Get objects according to their types.
				TypeConversion.TryCastObjectToType(value1, type, out value1);
				// The cast results overwrite both values. Since the return value of the cast is
				// ignored, an uncast value stays as it was.
				TypeConversion.TryCastObjectToType(value2, type, out value2);

				if (!(value1 is IComparable))
					return false;

				switch (operatorType)
				{
					case TypeUtils.EFilterType.Equals:
					case TypeUtils.EFilterType.InRows:
						return ((IComparable)value1).CompareTo(value2) == 0;
					case TypeUtils.EFilterType.DoesNotEqual:
						return ((IComparable)value1).CompareTo(value2) != 0;
					case TypeUtils.EFilterType.IsGreaterThan:
						return ((IComparable)value1).CompareTo(value2) > 0;
					case TypeUtils.EFilterType.IsLessThan:
						return ((IComparable)value1).CompareTo(value2) < 0;
					case TypeUtils.EFilterType.IsGreaterThanOrEquals:
						return ((IComparable)value1).CompareTo(value2) >= 0;
					case TypeUtils.EFilterType.IsLessThanOrEquals:
						return ((IComparable)value1).CompareTo(value2) <= 0;
					// The string operators compare upper-cased text, so the match ignores case.
					// For example, "abc" starts with "AB".
					case TypeUtils.EFilterType.StartsWith:
						{
							var castValue1 = value1.ToString().ToUpper();
							var castValue2 = value2.ToString().ToUpper();
							return castValue2.Length <= castValue1.Length && castValue1.Substring(0, castValue2.Length) == castValue2;
						}
					case TypeUtils.EFilterType.EndsWith:
						{
							var castValue1 = value1.ToString().ToUpper();
							var castValue2 = value2.ToString().ToUpper();
							return castValue2.Length <= castValue1.Length && castValue1.Substring(castValue1.Length - castValue2.Length, castValue2.Length) == castValue2;
						}
					case TypeUtils.EFilterType.Contains:
						{
							var castValue1 = value1.ToString().ToUpper();
							var castValue2 = value2.ToString().ToUpper();
							return castValue1.Contains(castValue2);
						}
					case TypeUtils.EFilterType.SQLLike:
						{
							var compareValue = ValueFormatAssistant.FormatValueByDefault(value1).ToUpper();
							var regexFilter = ValueFormatAssistant.FormatValueByDefault(value2).ToUpper();

							// Every percent sign is removed, and only the first and last
							// characters of the filter decide anchoring. For example, "AB%"
							// becomes "^AB" and "%AB" becomes "AB$". A filter made only of percent
							// signs matches any value.
							var usingRegEx = Regex.Escape(regexFilter).Replace('%'.ToString(), "");
							if (usingRegEx.Length == 0)
								return true;
							if (regexFilter[0] != '%')
								usingRegEx = string.Format("^{0}", usingRegEx);
							if (regexFilter[regexFilter.Length - 1] != '%')
								usingRegEx = string.Format("{0}$", usingRegEx);

							var regEx = new Regex(usingRegEx);

							return regEx.IsMatch(compareValue);
						}
					// Operators not listed here always match.
					default:
						return true;
				}
			}
			catch (Exception)
			{
			}
			// Reached only when an exception was swallowed, such as a failed comparison between
			// types that do not match.
			return false;
		}
	}
}
