/*
 * Computes regression fit statistics from the residual sum of squares (error), the total sum of
 * squares, n observations and p regressors. For example, error 20, total 100, n 25 and p 4 give 20
 * error degrees of freedom and sigma² 1. They also give R² 0.8, adjusted R² 1 - 480/2000 = 0.76
 * and F = 80·20/(20·4) = 20. An F-test at the 0.05 level decides whether the model beats the
 * intercept-only model.
 */
using MathNet.Numerics.Distributions;

namespace RegressionCalculator
{
	public class RegressionParameters
	{
		private float _r_Square;
		public float R_Square { get { return _r_Square; } set { _r_Square = value; } }

		private float _r_SquareAdjusted;
		public float R_SquareAdjusted { get { return _r_SquareAdjusted; } set { _r_SquareAdjusted = value; } }

		private float _f;
		public float F { get { return _f; } set { _f = value; } }

		private float _error;
		public float Error { get { return _error; } set { _error = value; } }

		private float _significanceLevel = 0.05f;
		private float _sigmaSquare;
		public float SigmaSquare { get { return _sigmaSquare; } set { _sigmaSquare = value; } }


		private int _errorFreedomDegree;
		public int ErrorFreedomDegree { get { return _errorFreedomDegree; } set { _errorFreedomDegree = value; } }

		private int _modelFreedomDegree;
		public int ModelFreedomDegree { get { return _modelFreedomDegree; } set { _modelFreedomDegree = value; } }
		private float _totalSumOfSquares;
		private bool _isAdequate;
		public bool isAdequate { get { return _isAdequate; } set { _isAdequate = value; } }
		private bool _isZeroModelAdequate;

		public RegressionParameters(float error, float totalSumSquares, int n, int p)
		{
			_error = error;
			_totalSumOfSquares = totalSumSquares;
			_errorFreedomDegree = n - p - 1;
			_modelFreedomDegree = p;
			_sigmaSquare = _error / _errorFreedomDegree;
			_r_Square = 1 - (_error / _totalSumOfSquares);
			_r_SquareAdjusted = 1 - ((_error * (n - 1)) / (_totalSumOfSquares * _errorFreedomDegree));
			_f = (_totalSumOfSquares - _error) * _errorFreedomDegree / (_error * _modelFreedomDegree);
			// A NaN or non-positive F treats the intercept-only model as adequate, and isAdequate
			// stays false.
			if (float.IsNaN(_f) || _f <= 0)
				_isZeroModelAdequate = true;
			else
			{
				// Uses the F distribution with (p, n-p-1) degrees of freedom. If the cumulative
				// probability at F is below 0.95, the regressors are judged not significant.
				var distribution = new FisherSnedecor(_modelFreedomDegree, _errorFreedomDegree).CumulativeDistribution(_f);
				_isZeroModelAdequate = distribution < 1 - _significanceLevel;
				_isAdequate = !_isZeroModelAdequate;
			}
		}
	}
}
