/*
 * Keeps a population of lag genes, each mapped to its regression error (SigmaSquare, where lower
 * is better), and evolves it. The constructor checks that incomings [time, series, dimension],
 * outgoings [time, dimension] and the time points agree in size. Generate seeds the dictionary,
 * and Select, Mutate and CrossOver then prune and extend it. Every added gene is scored at once by
 * fitting a regression on data shifted by that gene's lags. IsOptimal tests whether the two best
 * scores have converged, and GetParametersForBest fits the final model for the winning gene.
 */
using RegressionCalculator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LagsFinder
{
	internal class Population : Dictionary<Gene, float>
	{
		private const float RELATIVE_ERROR_LIMIT = 0.05f;
		private Random _random = new Random();
		private float[, ,] _incomings;
		private float[,] _outgoings;
		private Area _area;

		public Population(float[, ,] incomings, float[,] outgoings, DateTime[] timePoints, TimeSpan maxTimeframe)
		{
			// Incomings, outgoings and time points must share the time length, and the dimension
			// axis of incomings must match that of outgoings.
			if (incomings.GetLength(0) != outgoings.GetLength(0))
				throw new ArgumentException(string.Format("The time size of incomings ({0}) is different from the time size outgoings ({1})", incomings.GetLength(0), outgoings.GetLength(0)));
			if (incomings.GetLength(0) != timePoints.GetLength(0))
				throw new ArgumentException(string.Format("The time size of incomings ({0}) is the time points size ({1})", incomings.GetLength(0), timePoints.GetLength(0)));
			if (incomings.GetLength(2) != outgoings.GetLength(1))
				throw new ArgumentException(string.Format("The dimension size of incomings ({0}) is different from the dimension size outgoings ({1})", incomings.GetLength(2), outgoings.GetLength(1)));
			_area = new Area(timePoints, maxTimeframe);
			_incomings = incomings;
			_outgoings = outgoings;
		}

		internal void Generate(int populationSize)
		{
			Clear();
			// At most 30 draws in total, so the population can end smaller than populationSize
			// when draws are duplicates or have a negative maximum lag.
			int tryLimit = 30;
			while (Count < populationSize && tryLimit-- > 0)
			{
				var gene = Gene.Generate(_area, _incomings.GetLength(1));
				if (gene.GetMax() >= 0 && !ContainsKey(gene))
					Add(gene, CalculateError(gene));
			}
		}

		private float CalculateError(Gene gene)
		{
			var calculator = new Calculator();
			var result = calculator.GetParameters(GetShiftedIncomings(gene), GetShiftedOutgoings(gene));
			return result.SigmaSquare;
		}

		/// <summary>
		/// Drops the first shift time points and flattens the rest row by row as time × dimension.
		/// For example, 10 time points, 2 dimensions and shift 3 give 14 values, with result[0] =
		/// outgoings[3,0] and result[1] = outgoings[3,1].
		/// </summary>
		private float[] GetShiftedOutgoings(Gene gene)
		{
			var shift = gene.GetMax();
			var outgoingDimensionSize = _outgoings.GetLength(1);
			var result = new float[(_outgoings.GetLength(0) - shift) * outgoingDimensionSize];
			for (int time_point_index = 0; time_point_index < _outgoings.GetLength(0) - shift; time_point_index++)
			{
				for (int dimension_index = 0; dimension_index < outgoingDimensionSize; dimension_index++)
				{
					result[time_point_index * outgoingDimensionSize + dimension_index] = _outgoings[time_point_index + shift, dimension_index];
				}
			}
			return result;
		}
		/// <summary>
		/// Rows line up with GetShiftedOutgoings (time × dimension), with one column per input
		/// series. Each cell reads the incoming value at the lagged time index that the gene
		/// reports for time point t+shift. These GetValue calls are also what set the gene's
		/// Approximate flag.
		/// </summary>
		private float[,] GetShiftedIncomings(Gene gene)
		{
			var shift = gene.GetMax();
			var incomingDimensionSize = _incomings.GetLength(2);
			var result = new float[(_incomings.GetLength(0) - shift) * incomingDimensionSize, _incomings.GetLength(1)];
			for (int time_point_index = 0; time_point_index < _incomings.GetLength(0) - shift; time_point_index++)
			{
				for (int time_point_series_index = 0; time_point_series_index < _incomings.GetLength(1); time_point_series_index++)
				{
					for (int dimension_index = 0; dimension_index < incomingDimensionSize; dimension_index++)
					{
						var prevTimePointIndex = gene.GetValue(time_point_index + shift, time_point_series_index);
						result[time_point_index * incomingDimensionSize + dimension_index, time_point_series_index]
							= _incomings[prevTimePointIndex, time_point_series_index, dimension_index];
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Approximate and exact genes are trimmed separately, each group keeping its selectionSize
		/// lowest errors, so up to twice selectionSize genes can remain.
		/// </summary>
		internal void Select(int selectionSize)
		{
			RemoveTheWorst(selectionSize, Keys.Where(gene => gene.Approximate));
			if (Count > selectionSize)
				RemoveTheWorst(selectionSize, Keys.Where(gene => !gene.Approximate));
		}

		private void RemoveTheWorst(int selectionSize, IEnumerable<Gene> keys)
		{
			// ToList fixes the ordering before any Remove, since the lazy key query reads the
			// dictionary being modified.
			var sortedGenes = keys.OrderBy(gene => this[gene]).ToList();
			for (int i = selectionSize; i < sortedGenes.Count(); i++)
			{
				Remove(sortedGenes.ElementAt(i));
			}
		}

		internal void Mutate(int mutationSize)
		{
			int tryLimit = 10;
			// Tries up to 10 times to add mutationSize new genes. Duplicates, including a mutation
			// that returned its parent unchanged, are skipped and still use up a try.
			var maxcount = Count + mutationSize;
			while (Count < maxcount && tryLimit-- > 0)
			{
				var geneId = _random.Next(Count);
				var gene = Keys.ElementAt(geneId).Mutate();
				if (!ContainsKey(gene))
					Add(gene, CalculateError(gene));
			}
		}

		internal void CrossOver(int crossoverSize)
		{
			int tryLimit = 10;
			var maxcount = Count + crossoverSize;
			while (Count < maxcount && tryLimit-- > 0)
			{
				var geneId = _random.Next(Count);
				// Draws 0..Count-2 and moves draws greater than geneId up by one. For example,
				// with Count 5 and geneId 2, a draw of 3 gives parent 4.
				var parentId = _random.Next(Count - 1);
				parentId += parentId > geneId ? 1 : 0;
				var gene = Keys.ElementAt(geneId).CrossOver(Keys.ElementAt(parentId));
				if (!ContainsKey(gene))
					Add(gene, CalculateError(gene));
			}
		}

		internal bool IsOptimal()
		{
			if (Count < 2)
				return false;
			var sortedGenes = Keys.OrderBy(gene => this[gene]);
			var bestGene = sortedGenes.First();
			var secondBest = sortedGenes.ElementAt(1);
			if (this[bestGene] == 0)
				return true;
			// Converged when the second-best error is within 5% of the best. For example, a best
			// of 2.0 and a second of 2.08 give 0.04 < 0.05. A best of exactly 0 returns earlier,
			// before the division.
			return (this[secondBest] - this[bestGene]) / (this[bestGene]) < RELATIVE_ERROR_LIMIT;
		}

		internal RegressionLagModel GetParametersForBest()
		{
			// Prefers the lowest-error exact gene and falls back to the lowest error overall when
			// every gene is approximate.
			var nonApproximates = Keys.Where(gene => !gene.Approximate);
			var sortedGenes = nonApproximates.Count() <= 0
									  ? Keys.OrderBy(gene => this[gene])
									  : nonApproximates.OrderBy(gene => this[gene]);
			var bestGene = sortedGenes.First();
			var coefficients = bestGene.GetCoefficients();
			var incomings = GetShiftedIncomings(bestGene);
			var outgoings = GetShiftedOutgoings(bestGene);
			var result = new Calculator().Calculate(incomings, outgoings);
			for (int i = 0; i < coefficients.Length; i++)
			{
				// Calculate puts the constant term at index 0, so series i's coefficient is at
				// i+1.
				coefficients[i].Coefficient = result[i + 1];
			}
			return new RegressionLagModel(coefficients, result[0], new Calculator().GetParameters(incomings, outgoings, result));
		}
	}
}
