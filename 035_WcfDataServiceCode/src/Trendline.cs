/*
 * Fits a least-squares straight line to a series of values, using each value's 1-based position as
 * x. Null values are skipped, but they still use up their position.
 */
using System;
using System.Collections.Generic;

namespace WcfDataService.Code
{
	public class Trendline
	{
		private readonly IList<double?> _yAxisValues;

		private int _count;
		private double _xAxisValuesSum;
		private double _xxSum;
		private double _xySum;
		private double _yAxisValuesSum;

		private double _intercept;
		private double _slope;

		public Trendline(IEnumerable<double?> yAxisValues)
		{
			_yAxisValues = new List<double?>(yAxisValues);
			Initialize();
		}

		public double Slope
		{
			get { return _slope; }
		}

		public double Intercept
		{
			get { return _intercept; }
		}

		private void Initialize()
		{
			_count = 0;
			_yAxisValuesSum = 0;
			_xAxisValuesSum = 0;
			_xxSum = 0;
			_xySum = 0;

			for (var i = 0; i < _yAxisValues.Count; i++)
			{
				if (_yAxisValues[i] != null)
				{
					_count++;
					_yAxisValuesSum += _yAxisValues[i].Value;
					// For example, [2, null, 6] gives the points (1,2) and (3,6), so the slope is
					// 2 and the intercept is 0.
					double x = i + 1;
					_xAxisValuesSum += x;
					_xySum += x * _yAxisValues[i].Value;
					_xxSum += x * x;
				}
			}

			_slope = CalculateSlope();
			_intercept = CalculateIntercept();
		}

		private double CalculateSlope()
		{
			try
			{
				// (n * (sum(xy)) – (sum(x) * sum(y))) / (n * (sum(x2)) – (sum(x) )2)

				var divider = _count * _xxSum - _xAxisValuesSum * _xAxisValuesSum;
				// The divider is zero when fewer than two values are non-null, and the slope is
				// then 0.
				if (divider == 0)
					return 0;

				return (_count * _xySum - _xAxisValuesSum * _yAxisValuesSum) / divider;
			}
			catch (DivideByZeroException)
			{
				return 0;
			}
		}

		private double CalculateIntercept()
		{
			// With no non-null values, _count is 0 and this double division gives NaN.
			return (_yAxisValuesSum - _slope * _xAxisValuesSum) / _count;
		}
	}
}
