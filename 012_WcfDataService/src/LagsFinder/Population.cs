/*
 * Population runs the genetic search for lags. It maps each Gene to its regression error
 * (SigmaSquare), so lower is better. Finder calls Generate once, then repeats Select, Mutate and
 * CrossOver until IsOptimal holds, and finally calls GetParametersForBest. Every added gene is
 * scored by CalculateError on lagged copies of the data: rows before the gene's maximum lag are
 * dropped, and each regressor is read at the row its lag points to. Incomings are indexed [time,
 * regressor, dimension] and outgoings [time, dimension].
 */
using RegressionCalculator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LagsFinder
{
    /// <summary>
    /// The class implements genetic algorithm to find lags among timepoints
    /// </summary>
    class Population : Dictionary<Gene, float>
    {
        public Population (float[,,] incomings, float[,] outgoings, DateTime[] timePoints, TimeSpan maxTimeframe)
        {
            if (incomings.GetLength (0) != outgoings.GetLength (0))
            {
                throw new ArgumentException (
                    string.Format ("The time size of incomings ({0}) is different from the time size outgoings ({1})",
                    incomings.GetLength (0), outgoings.GetLength (0)));
            }

            if (incomings.GetLength (0) != timePoints.GetLength (0))
            {
                throw new ArgumentException (
                    string.Format ("The time size of incomings ({0}) is the time points size ({1})",
                    incomings.GetLength (0), timePoints.GetLength (0)));
            }

            if (incomings.GetLength (2) != outgoings.GetLength (1))
            {
                throw new ArgumentException (
                    string.Format ("The dimension size of incomings ({0}) is different from the dimension size outgoings ({1})",
                    incomings.GetLength (2), outgoings.GetLength (1)));
            }

            _area = new Area (timePoints, maxTimeframe);
            _incomings = incomings;
            _outgoings = outgoings;
        }

        internal void Generate (int populationSize)
        {
            Clear ();

            // At most 30 attempts, so fewer than populationSize genes may result when draws repeat
            // or fall outside the data.
            var limit = 30;

            while (Count < populationSize && limit-- > 0)
            {
                var gene = Gene.Generate (_area, _incomings.GetLength (1));

                // GetMax is -1 when the largest lags reach past the last time point.
                if (gene.GetMax () < 0) // the gene in not relevant
                {
                    continue;
                }

                if (!ContainsKey (gene))
                {
                    Add (gene, CalculateError (gene));
                }
            }
        }

        private float CalculateError (Gene gene)
        {
            // The error is computed once per gene, when it is added, and kept as the dictionary
            // value.
            float[,] shiftedIncomings = GetShiftedIncomings (gene);
            float[] shiftedOutgoings = GetShiftedOutgoings (gene);
            Calculator calculator = new Calculator (shiftedIncomings, shiftedOutgoings);
            var parameters = calculator.GetParameters ();

            return parameters.SigmaSquare;
        }

        private float[] GetShiftedOutgoings (Gene gene)
        {
            var shift = gene.GetMax ();
            var outgLength = _outgoings.GetLength (1);
            // Rows before shift are dropped and the rest flattened time-major; e.g. 10 time
            // points, shift 3 and 2 dimensions give 14 values.
            var shiftedOutgs = new float[(_outgoings.GetLength (0) - shift) * outgLength];

            for (var time = 0; time < _outgoings.GetLength (0) - shift; time++)
            {
                for (var i = 0; i < outgLength; i++)
                {
                    shiftedOutgs [time * outgLength + i] = _outgoings [time + shift, i];
                }
            }

            return shiftedOutgs;
        }

        private float[,] GetShiftedIncomings (Gene gene)
        {
            var shift = gene.GetMax ();
            var incLength = _incomings.GetLength (2);
            var shiftedIncs = new float[(_incomings.GetLength (0) - shift) * incLength, _incomings.GetLength (1)];

            for (var time = 0; time < _incomings.GetLength (0) - shift; time++)
            {
                for (var i = 0; i < _incomings.GetLength (1); i++)
                {
                    for (var j = 0; j < incLength; j++)
                    {
                        // Row time + shift is moved back by this regressor's lag, and the lookup
                        // also sets the gene's Approximate flag. Rows follow the same time-major
                        // order as GetShiftedOutgoings, so both line up.
                        var index = gene.GetValue (time + shift, i);

                        shiftedIncs [time * incLength + j, i] = _incomings [index, i, j];
                    }
                }
            }

            return shiftedIncs;
        }

        internal void Select (int selectionSize)
        {
            // Approximate and exact genes are each trimmed to their selectionSize lowest errors.
            // The exact ones are trimmed only when the total still exceeds selectionSize, so up to
            // twice selectionSize genes can remain.
            RemoveTheWorst (selectionSize, Keys.Where (gene => gene.Approximate));

            if (Count > selectionSize)
            {
                RemoveTheWorst (selectionSize, Keys.Where (gene => !gene.Approximate));
            }
        }

        private void RemoveTheWorst (int selectionSize, IEnumerable<Gene> keys)
        {
            var genes = keys.OrderBy (gene => this [gene]).ToList ();

            // The ordered list is taken once before removing, so every gene past the cut-off is
            // removed.
            for (var i = selectionSize; i < genes.Count; i++)
            {
                Remove (genes [i]);
            }
        }

        internal void Mutate (int mutationSize)
        {
            var limit = 10;

            // Aims to add mutationSize new genes within 10 attempts; a mutant that already exists,
            // including an unchanged one, is skipped.
            for (var target = Count + mutationSize; Count < target && limit-- > 0;)
            {
                var index = Next (Count);
                var gene = Keys.ElementAt (index).Mutate ();

                if (!ContainsKey (gene))
                {
                    Add (gene, CalculateError (gene));
                }
            }
        }

        internal void CrossOver (int crossoverSize)
        {
            var limit = 10;

            for (var target = Count + crossoverSize; Count < target && limit-- > 0;)
            {
                var firstIndex = Next (Count);
                // The second index is drawn from one fewer value and moved up by one when above
                // the first.
                var secondIndex = Next (Count - 1);
                secondIndex += secondIndex > firstIndex ? 1 : 0;
                var gene = Keys.ElementAt (firstIndex).CrossOver (Keys.ElementAt (secondIndex));

                if (!ContainsKey (gene))
                {
                    Add (gene, CalculateError (gene));
                }
            }
        }

        internal bool IsOptimal ()
        {
            if (Count < 2)
            {
                return false;
            }

            var orderedGenes = Keys.OrderBy (gene => this [gene]);
            var first = orderedGenes.First ();
            var second = orderedGenes.ElementAt (1);

            if (this [first] == 0)
            {
                return true;
            }

            // Converges when the runner-up is within 5% of the best; e.g. errors 2.0 and 2.08 give
            // 0.04 and stop the search.
            return (this [second] - this [first]) / this [first] < RELATIVE_ERROR_LIMIT;
        }

        private const float RELATIVE_ERROR_LIMIT = 0.05f;

        private Random _random = new Random ();

        internal RegressionLagModel GetParametersForBest ()
        {
            // Genes whose lags all hit exact time points are preferred; the best approximate gene
            // is used only when no exact one exists.
            var genes = Keys.Where (gene => !gene.Approximate).ToList ();
            IEnumerable<Gene> orderGenes;

            if (genes.Any ())
            {
                orderGenes = genes.OrderBy (gene => this [gene]);
            }
            else
            {
                orderGenes = Keys.OrderBy (gene => this [gene]);
            }

            var coeffs = orderGenes.First ().GetCoefficients ();
            var shiftedIncs = GetShiftedIncomings (orderGenes.First ());
            var shiftedOut = GetShiftedOutgoings (orderGenes.First ());
            var calculator = new Calculator (shiftedIncs, shiftedOut);
            var coefficients = calculator.Coefficients;

            // Calculator coefficient 0 is the constant, so regressor i takes coefficient i + 1.
            for (var i = 0; i < coeffs.Length; i++)
            {
                coeffs [i].Coefficient = coefficients [i + 1];
            }

            return new RegressionLagModel (coeffs, coefficients [0], calculator.GetParameters ());
        }

        private int Next (int max)
        {
            return _random.Next (max);
        }

        private float[,,] _incomings;
        private float[,] _outgoings;
        private Area _area;
    }
}
