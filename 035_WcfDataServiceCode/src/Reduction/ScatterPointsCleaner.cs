/*
 * Shrinks a result table that feeds a scatter chart. The constructor finds the X, Y and breakdown
 * columns among the series and decides whether each axis is categorical. Clean turns the rows into
 * points and hands them to ReduceProcessor, using the scatter type implied by the two axes. It
 * then rewrites the table with the surviving rows.
 */
namespace WcfDataService.Code.Reduction
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataDefs;
	using IxbeDor.Insight.DataDefs.AuthenticationCore;
	using IxbeDor.Insight.DataDefs.Components;
	using IxbeDor.Insight.DataDefs.DocumentModels;
	using IxbeDor.Insight.DataProcessing;

	using log4net;

	public class ScatterPointsCleaner
	{
		private readonly int _xIndex;
		private readonly int _yIndex;
		private readonly int _breakdownIndex;
		private readonly bool _isXNominal;
		private readonly bool _isYNominal;
		
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ScatterPointsCleaner));

		public ScatterPointsCleaner(BaseDataDefinition dataDefinition, List<Guid> series, RecordDocument record)
		{
			RecordSeries xAxis = dataDefinition.FindAxisSeries(true) as RecordSeries;
			RecordSeries yAxis = dataDefinition.FindAxisSeries(false) as RecordSeries;
			RecordSeries breakdown = dataDefinition.FindBreakdownSeries() as RecordSeries;
			// An index is -1 when the axis series is missing or not in the list.
			_xIndex = xAxis != null ? series.IndexOf(xAxis.SeriesId) : -1;
			_yIndex = yAxis != null ? series.IndexOf(yAxis.SeriesId) : -1;
			// The breakdown index stays -1 unless the breakdown field is categorical, so numeric
			// breakdowns do not split points.
			_breakdownIndex = breakdown != null && IsCategorizedField(breakdown, record) ? series.IndexOf(breakdown.SeriesId) : -1;
			_isXNominal = xAxis != null && IsCategorizedField(xAxis, record);
			_isYNominal = yAxis != null && IsCategorizedField(yAxis, record);
		}

		#region Private

		/// <summary>
		/// A field is categorical when it is flagged as a category, when it has a translation
		/// table, or when its type is anything but Integer, Float or Currency. &amp;&amp; binds
		/// tighter than ||, so the three type checks form one alternative. Fields not found in the
		/// record count as numeric.
		/// </summary>
		private static bool IsCategorizedField(RecordSeries series, RecordDocument record)
		{
			DimensionItem dimensionItem;
			if (!record.Items.TryGetItem(series.FieldPath, out dimensionItem))
			{
				return false;
			}

			return dimensionItem.CategoryField ||
				dimensionItem.TranslationTable.Id() != Guid.Empty ||
				dimensionItem.Type != ETypeKind.Integer &&
				dimensionItem.Type != ETypeKind.Float &&
				dimensionItem.Type != ETypeKind.Currency;
		}

		#endregion

		public void Clean(ResultTable result, int maxPointsCount, int maxChunksCount)
		{
			List<Point> allPoint = GetPoints(result.Rows);
			DateTime time = DateTime.Now;
			List<Point> newPoints = new ReduceProcessor().Reduce(allPoint, GetScatterType(), maxPointsCount, maxChunksCount);
			_logger.InfoFormat("Time: {0}", (DateTime.Now - time).TotalSeconds);
			_logger.InfoFormat("Total number: {0}", newPoints.Count);
			// Rows are cleared and refilled from the reduced points, stopping at maxPointsCount
			// even if the reduction returned more.
			result.Rows.Clear();
			int added = 0;
			foreach (Point point in newPoints)
			{
				if (added == maxPointsCount)
				{
					break;
				}
				result.Rows.Add(point.Row);
				added++;
			}
		}

		/// <summary>
		/// Both axes categorical gives Nominal, exactly one gives Mixed, and neither gives Numeric.
		/// </summary>
		private EScatterType GetScatterType()
		{
			if (_isXNominal)
			{
				return _isYNominal ? EScatterType.Nominal : EScatterType.Mixed;
			}

			return _isYNominal ? EScatterType.Mixed : EScatterType.Numeric;
		}

		private List<Point> GetPoints(IEnumerable<ResultRow> rows)
		{
			List<Point> result = new List<Point>();

			foreach (ResultRow row in rows)
			{
				string breakdown = string.Empty;
				if (_breakdownIndex > -1)
				{
					breakdown = (row.Values[_breakdownIndex].Value.FormatValueByDefault() ?? string.Empty);
				}

				var x = row.Values[_xIndex].Value.FormatValueByDefault() ?? string.Empty;
				var y = row.Values[_yIndex].Value.FormatValueByDefault() ?? string.Empty;
				if (_isXNominal && _isYNominal)
				{
					result.Add(new PointNominal(x, y, breakdown, row));
				}
				else
				{
					double xValue = 0, yValue = 0;
					// Rows whose numeric axis fails TryParse are skipped; a categorical axis needs
					// no parsing.
					if (_isXNominal || TryParse(row.Values[_xIndex], out xValue))
						if (_isYNominal || TryParse(row.Values[_yIndex], out yValue))
						{
							if (_isXNominal || _isYNominal)
							{
								// The numeric argument is the value of whichever axis is numeric,
								// and the text argument is the label of the categorical one.
								result.Add(new PointMixed(_isYNominal ? xValue : yValue, _isXNominal ? x : y, breakdown, row));
							}
							else
							{
								result.Add(new PointNumeric(xValue, yValue, breakdown, row));
							}
						}
				}
			}

			EScatterType type = GetScatterType();
			switch (type)
			{
				case EScatterType.Mixed:
				case EScatterType.Numeric:
					// Min and Max throw on an empty list, so a list with no parsed numeric or
					// mixed point is left as it is.
					if (result.Count == 0)
					{
						break;
					}
					// Rescales both coordinates to 0..1: with X running from 10 to 30, a point at
					// 20 becomes 0.5. An axis holding a single value maps to 0.
					double minX = result.Min(point => ((PointNumeric)point).X);
					double minY = result.Min(point => ((PointNumeric)point).Y);
					double maxX = result.Max(point => ((PointNumeric)point).X);
					double maxY = result.Max(point => ((PointNumeric)point).Y);
					double diffX = maxX - minX;
					double diffY = maxY - minY;
					foreach (PointNumeric point in result)
					{
						point.X = diffX == 0 ? 0 : (point.X - minX) / diffX;
						point.Y = diffY == 0 ? 0 : (point.Y - minY) / diffY;
					}
					break;
			}
						
			return result;
		}

		private static bool TryParse(ResultCell resultValue, out double value)
		{
			value = 0;
			if (resultValue.Result() == null)
			{
				return true;
			}

			if (resultValue.Result() is DateTime)
			{
				value = ((DateTime)resultValue.Result()).Ticks;
				return true;
			}

			try
			{
				value = Convert.ToDouble(resultValue.Result());
				return !double.IsNaN(value);
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
