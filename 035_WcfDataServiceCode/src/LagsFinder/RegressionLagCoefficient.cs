/*
 * Holds one regressor's lag (period and count) and the coefficient filled in after the final fit.
 */
namespace LagsFinder
{
	public class RegressionLagCoefficient
	{
		public float Coefficient { get { return _coefficient; } set { _coefficient = value; } }
		public ELagPeriod Period { get { return _period; } }
		public int PeriodValue { get { return _periodValue; } }

		private float _coefficient;
		private ELagPeriod _period;
		private int _periodValue;

		public RegressionLagCoefficient()
		{
		}

		public RegressionLagCoefficient(ELagPeriod period, int periodValue)
		{
			_period = period;
			_periodValue = periodValue;
		}
	}
}
