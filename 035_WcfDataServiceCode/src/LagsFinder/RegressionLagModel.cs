/*
 * Carries the fitted result: the per-series lag coefficients, the constant term and the fit
 * statistics returned together by the lag search.
 */
using RegressionCalculator;

namespace LagsFinder
{
	public class RegressionLagModel
	{
		private RegressionLagCoefficient[] _regressorsCoefficients;
		public RegressionLagCoefficient[] RegressorsCoefficients { get { return _regressorsCoefficients; } }
		private float _constantCoefficient;
		public float ConstantCoefficient { get { return _constantCoefficient; } }
		private RegressionParameters _regressionParameters;
		public RegressionParameters RegressionParameters { get { return _regressionParameters; } }

		public RegressionLagModel(RegressionLagCoefficient[] coefficients, float constantCoefficient, RegressionParameters regressionParameters)
		{
			_regressorsCoefficients = coefficients;
			_constantCoefficient = constantCoefficient;
			_regressionParameters = regressionParameters;
		}
	}
}
