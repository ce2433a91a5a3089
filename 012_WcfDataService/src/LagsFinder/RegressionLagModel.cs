/*
 * These are plain result types returned by Finder. RegressionLagCoefficient pairs a fitted
 * coefficient with the lag period kind and length it applies to. RegressionLagModel bundles these
 * with the constant term and the fit statistics from Calculator.
 */
using IxbeDor.Insight.Common.DataService;
using RegressionCalculator;

namespace LagsFinder
{
    public class RegressionLagCoefficient
    {
        private float _coefficient;
        private ELagPeriod _period;
        private int _periodValue;

        /// <summary>
        /// Leaves period and lag at their defaults; Finder uses it when no lags were searched.
        /// </summary>
        public RegressionLagCoefficient ()
        { }

        public RegressionLagCoefficient (ELagPeriod period, int periodValue)
        {
            _period = period;
            _periodValue = periodValue;
        }

        /// <summary>
        /// The only settable member: Population fills it after the final regression, once the gene
        /// has supplied period and lag.
        /// </summary>
        public float Coefficient
        {
            get
            {
                return _coefficient;
            }
            set
            {
                _coefficient = value;
            }
        }

        public ELagPeriod Period
        {
            get
            {
                return _period;
            }
        }

        public int PeriodValue
        {
            get
            {
                return _periodValue;
            }
        }
    }

    public class RegressionLagModel
    {
        RegressionLagCoefficient[] _regressorsCoefficients;
        float _constantCoefficient;
        RegressionParameters _regressionParameters;

        public RegressionLagCoefficient[] RegressorsCoefficients
        {
            get
            {
                return _regressorsCoefficients;
            }
        }

        public float ConstantCoefficient
        {
            get
            {
                return _constantCoefficient;
            }
        }

        public RegressionParameters RegressionParameters
        {
            get
            {
                return _regressionParameters;
            }
        }

        /// <summary>
        /// Stores the array as given, without copying.
        /// </summary>
        public RegressionLagModel (RegressionLagCoefficient[] coefficients,
            float constantCoefficient,
            RegressionParameters regressionParameters)
        {
            _regressorsCoefficients = coefficients;
            _constantCoefficient = constantCoefficient;
            _regressionParameters = regressionParameters;
        }
    }
}
