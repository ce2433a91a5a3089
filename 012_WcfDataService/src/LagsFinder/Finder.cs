/*
 * Find turns regressor and outcome series into a RegressionLagModel. When any time point is set,
 * it runs a genetic search over lag combinations. Up to 20 genes are generated, then each cycle
 * keeps the best, adds mutants and crossovers, and stops early once the two best errors are close.
 * When no time point is set, no lags can be resolved, so it fits one plain regression on the first
 * dimension slice of the data.
 */
using RegressionCalculator;
using System;
using System.Linq;

namespace LagsFinder
{
    public class Finder
    {
        const int POPULATION_SIZE = 20;
        const int SELECTION_SIZE = 16;
        const int MUTATION_SIZE = 2;
        const int CROSSOVER_SIZE = 2;
        const int MAX_CYCLES = 100;

        public static RegressionLagModel Find (float[,,] incomings, float[,] outgoings, DateTime[] timePoints, TimeSpan maxTimeframe)
        {
            if (timePoints.Any (t => t != default (DateTime)))
            {
                var population = new Population (incomings, outgoings, timePoints, maxTimeframe);
                population.Generate (POPULATION_SIZE);

                // Counts down from MAX_CYCLES to zero inclusive, so at most 101 cycles run.
                for (var i = MAX_CYCLES; i >= 0; i--)
                {
                    population.Select (SELECTION_SIZE);
                    population.Mutate (MUTATION_SIZE);
                    population.CrossOver (CROSSOVER_SIZE);

                    if (population.IsOptimal ())
                    {
                        break;
                    }
                }

                return population.GetParametersForBest ();
            }
            else
            {
                var arrInc = new float[incomings.GetLength (0), incomings.GetLength (1)];

                for (var i = 0; i < incomings.GetLength (0); i++)
                {
                    for (var j = 0; j < incomings.GetLength (1); j++)
                    {
                        arrInc [i, j] = incomings [i, j, 0];
                    }
                }

                var arrOut = new float[outgoings.GetLength (0)];

                for (var i = 0; i < outgoings.GetLength (0); i++)
                {
                    arrOut [i] = outgoings [i, 0];
                }

                var calculator = new RegressionCalculator.Calculator (arrInc, arrOut);
                var coefficients = calculator.Coefficients;

                // Every coefficient, including the constant at index 0, is wrapped with a default
                // period and value.
                RegressionLagCoefficient[] lagCoefficients = coefficients
                    .Select (c => new RegressionLagCoefficient () { Coefficient = c })
                    .ToArray ();

                var regressionParameters = calculator.GetParameters ();

                return new RegressionLagModel (lagCoefficients, coefficients [0], regressionParameters);
            }
        }
    }
}
