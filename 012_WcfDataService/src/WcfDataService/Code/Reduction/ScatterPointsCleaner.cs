/*
 * Converts the rows of a result table into scatter points, thins them with ReduceProcessor and
 * writes the kept rows back into the same table. The constructor finds the column positions of the
 * X, Y and breakdown series and whether each one is categorized. Those flags choose the scatter
 * type and the kind of point built for each row. Numeric coordinates are rescaled to 0..1 before
 * reduction, so the reducer's radius is relative to the data range.
 */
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

namespace WcfDataService.Code.Reduction
{
    public class ScatterPointsCleaner
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ScatterPointsCleaner));
        private readonly int _breakdownIndex;

        private readonly bool _isXNominal;

        private readonly bool _isYNominal;

        private readonly int _xIndex;

        private readonly int _yIndex;

        /// <summary>
        /// Each index is the position of the series id in the series list, or -1 when the series is
        /// absent. The breakdown column is used only when it is categorized.
        /// </summary>
        public ScatterPointsCleaner(BaseDataDefinition dataDefinition, List<Guid> series, RecordDocument record)
        {
            var xSeries = dataDefinition.FindAxisSeries(true) as RecordSeries;
            var ySeries = dataDefinition.FindAxisSeries(false) as RecordSeries;
            var breakdownSeries = dataDefinition.FindBreakdownSeries() as RecordSeries;
            _xIndex = xSeries != null ? series.IndexOf(xSeries.SeriesId) : -1;
            _yIndex = ySeries != null ? series.IndexOf(ySeries.SeriesId) : -1;
            _breakdownIndex = breakdownSeries != null && IsCategorizedField(breakdownSeries, record) ? series.IndexOf(breakdownSeries.SeriesId) : -1;
            _isXNominal = xSeries != null && IsCategorizedField(xSeries, record);
            _isYNominal = ySeries != null && IsCategorizedField(ySeries, record);
        }
#region Static methods

        /// <summary>
        /// A field counts as categorized when it is flagged as a category, has a translation table
        /// with a non-empty id, or has a type other than Int or Float. A field missing from the
        /// record is treated as numeric.
        /// </summary>
        private static bool IsCategorizedField(RecordSeries series, RecordDocument record)
        {
            if (!record.Items.TryGetItem(series.FieldPath, out var item))
            {
                return false;
            }
            return item.CategoryField || (item.TranslationTable.Id() != Guid.Empty || (item.Type != ETypeKind.Int && item.Type != ETypeKind.Int && (item.Type != ETypeKind.Float)));
        }
        #endregion

        /// <summary>
        /// Replaces the table's rows with the rows of the reduced points, stopping after
        /// maxPointsCount rows even if the reduction returned more.
        /// </summary>
        public void Clean(ResultTable result, int maxPointsCount, int maxChunksCount)
        {
            var points = GetPoints(result.Rows);
            var startTime = DateTime.Now;
            var newPoints = new ReduceProcessor().Reduce(points, GetScatterType(), maxPointsCount, maxChunksCount);
            _logger.InfoFormat("Time: {0}", (DateTime.Now - startTime).TotalSeconds);
            _logger.InfoFormat("Total number: {0}", newPoints.Count);
            // The rows are cleared only after the points are built, because each point holds its
            // source row.
            result.Rows.Clear();
            var count = 0;
            foreach (var point in newPoints)
            {
                if (count == maxPointsCount)
                {
                    return;
                }
                result.Rows.Add(point.Row);
                count++;
            }
        }

        /// <summary>
        /// Both axes categorized gives Nominal, exactly one gives Mixed, and neither gives Numeric.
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
            var points = new List<Point>();
            foreach (var row in rows)
            {
                var breakdown = string.Empty;
                if (_breakdownIndex > -1)
                {
                    breakdown = ValueFormatAssistant.FormatValueByDefault(row.Values[_breakdownIndex].Value) ?? string.Empty;
                }

                var x = ValueFormatAssistant.FormatValueByDefault(row.Values[_xIndex].Value) ?? string.Empty;
                var y = ValueFormatAssistant.FormatValueByDefault(row.Values[_yIndex].Value) ?? string.Empty;
                // Fully nominal points keep the formatted strings and skip numeric parsing.
                if (_isXNominal && _isYNominal)
                {
                    points.Add(new PointNominal(x, y, breakdown, row));
                    continue;
                }

                // A row is dropped when the value on a numeric axis cannot be parsed; a
                // categorized axis ignores its parse result.
                if (!TryParse(row.Values[_xIndex], out var xValue) && !_isXNominal)
                {
                    continue;
                }

                if (!TryParse(row.Values[_yIndex], out var yValue) && !_isYNominal)
                {
                    continue;
                }

                if (_isXNominal || _isYNominal)
                {
                    // A mixed point takes the numeric value of the non-categorized axis and the
                    // text of the categorized one.
                    points.Add(new PointMixed(_isYNominal ? xValue : yValue, _isXNominal ? x : y, breakdown, row));
                }
                else
                {
                    points.Add(new PointNumeric(xValue, yValue, breakdown, row));
                }
            }

            var scatterType = GetScatterType();

            // Min-max normalization: with X running from 10 to 30, a value of 20 becomes 0.5, and
            // a zero range sets every value to 0. Mixed points are cast to PointNumeric here as
            // well.
            if ((scatterType == EScatterType.Mixed || scatterType == EScatterType.Numeric) && points.Count > 0)
            {
                var minX = points.Min(point => ((PointNumeric)point).X);
                var minY = points.Min(point => ((PointNumeric)point).Y);
                var maxX = points.Max(point => ((PointNumeric)point).X);
                var maxY = points.Max(point => ((PointNumeric)point).Y);
                var rangeX = maxX - minX;
                var rangeY = maxY - minY;
                foreach (PointNumeric point in points)
                {
                    point.X = rangeX == 0 ? 0 : (point.X - minX) / rangeX;
                    point.Y = rangeY == 0 ? 0 : (point.Y - minY) / rangeY;
                }
            }

            return points;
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
