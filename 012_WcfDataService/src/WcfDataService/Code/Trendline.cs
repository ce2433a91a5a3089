using System;
using System.Collections.Generic;

namespace WcfDataService.Code
{
    /// <summary>
    /// Fits a least-squares line y = Slope * x + Intercept. Each value's x is its 1-based position,
    /// and null values are skipped while keeping their positions.
    /// </summary>
    public class Trendline
    {
        private readonly IList<double?> _yAxisValues;//Y values to determine the slope and intercept are passed in through an IList<double?>

		// variable to store the number of valid values
		private int _count;

        private double _xAxisValuesSum;
        private double _xxSum;
        private double _xySum;
        private double _yAxisValuesSum;

        private double _intercept;
        private double _slope;

        /// <summary>Initializes a new instance of the Trendline class (computes the trend line slope and intercept) and the
        /// x axis values.</summary>
        public Trendline(IEnumerable<double?> yAxisValues)
        {
            // The values are copied into a list so that the fit is computed once, at construction.
            _yAxisValues = new List<double?>(yAxisValues);
            Initialize();
        }

        /// <summary>Gets the trend line slope</summary>
        public double Slope
        {
            get
            {
                return _slope;
            }
        }

        /// <summary>Gets the trend line intercept</summary>
        public double Intercept
        {
            get
            {
                return _intercept;
            }
        }

        // initialize the trendLine slope and intercept.
        private void Initialize()
        {
            _count = 0;
            _yAxisValuesSum = 0;
            _xAxisValuesSum = 0;
            _xxSum = 0;
            _xySum = 0;

            for (var xaxisIndex = 0; xaxisIndex < _yAxisValues.Count; xaxisIndex++)
            {
                if (_yAxisValues[xaxisIndex].HasValue)
                {
                    _count++;
                    _yAxisValuesSum += _yAxisValues[xaxisIndex].Value;
                    // x is the position plus one, so a gap still advances x. Example: for [2,
                    // null, 6], the points are (1,2) and (3,6), which gives slope 2 and intercept
                    // 0.
                    double xAxisValue = xaxisIndex + 1;
                    _xAxisValuesSum += xAxisValue;
                    _xySum += xAxisValue * _yAxisValues[xaxisIndex].Value;
                    _xxSum += xAxisValue * xAxisValue;
                }
            }

            _slope = CalculateSlope();
            _intercept = CalculateIntercept();
        }

        /// <summary>Calculates the slope</summary>
        private double CalculateSlope()
		{
			try
			{
				// This denominator is zero when fewer than two distinct x values exist, for
				// example with a single non-null value. The slope is then 0.
				var temp = _count * _xxSum - _xAxisValuesSum * _xAxisValuesSum;
				return temp == 0 ? 0 : (_count * _xySum - _xAxisValuesSum * _yAxisValuesSum) / temp;
			}
			catch (DivideByZeroException)
			{
				return 0;
			}
        }

        /// <summary>Calculates the intercept</summary>
        private double CalculateIntercept()
        {
            // When the slope is 0, the intercept is the mean of the non-null values.
            return (_yAxisValuesSum - _slope * _xAxisValuesSum) / _count;
        }
    }
}
