/*
 * Represents one candidate set of lags for the regression search, holding one entry per input
 * series. Each entry pairs a lag period (day or month) with a count of those periods. Generate
 * draws the entries at random. Mutate moves one count by one step, and CrossOver splices two genes
 * at a random point. Both build new instances from copied lists, so a gene's entries do not change
 * after it is built. Equals and GetHashCode compare entry by entry, which lets Population use
 * genes as dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LagsFinder
{
	public class Gene
	{
		/// <summary>
		/// One generator shared by every gene, used for initial draws, mutation and crossover
		/// points.
		/// </summary>
		private static Random _random = new Random();
		private List<ELagPeriod> _periods;
		private List<int> _values;
		private Area _area;
		/// <summary>
		/// Passed by reference into Area.GetLag from GetValue, so Approximate shows whatever that
		/// call last set.
		/// </summary>
		private bool _approximate;

		public bool Approximate { get { return _approximate; } }

		private Gene(Area area)
		{
			_area = area;
			_periods = new List<ELagPeriod>();
			_values = new List<int>();
		}

		/// <summary>
		/// Copies both lists so the new gene does not share storage with the caller's lists.
		/// </summary>
		private Gene(Area area, List<ELagPeriod> periods, List<int> values)
		{
			_area = area;
			var periodsArr = new ELagPeriod[periods.Count];
			periods.CopyTo(periodsArr);
			_periods = new List<ELagPeriod>(periodsArr);
			var valuesArr = new int[values.Count];
			values.CopyTo(valuesArr);
			_values = new List<int>(valuesArr);
		}

		/// <summary>
		/// Picks Day or Month with even odds for each of count entries, then draws a value in [0,
		/// area max for that period).
		/// </summary>
		internal static Gene Generate(Area area, int count)
		{
			var gene = new Gene(area);
			for (int i = 0; i < count; i++)
			{
				var period = _random.Next(2) > 0 ? ELagPeriod.Month : ELagPeriod.Day;
				gene._periods.Add(period);
				gene._values.Add(_random.Next(area.GetMax(period)));
			}
			return gene;
		}

		public Gene Mutate()
		{
			var gene = new Gene(_area, _periods, _values);
			var index = _random.Next(_values.Count);
			// At or above the period maximum the value steps down. If that maximum leaves the
			// value at 0, the gene is returned unchanged, and callers reject it as a duplicate.
			// For example, with a max of 5, a value of 5 becomes 4.
			if (gene._values[index] >= _area.GetMax(gene._periods[index]))
			{
				if (gene._values[index] == 0)
					return this;
				gene._values[index]--;
			}
			else if (gene._values[index] == 0)
			{
				gene._values[index]++;
			}
			else
			{
				// Next(2)*2-1 yields -1 or +1, so a value of 3 becomes 2 or 4.
				gene._values[index] += _random.Next(2) * 2 - 1;
			}
			return gene;
		}

		public Gene CrossOver(Gene gene)
		{
			var periods = new List<ELagPeriod>();
			var values = new List<int>();
			// Entries before point come from this gene and the rest from the other. With 3 entries
			// and point 1 the result is [this0, other1, other2], and point 0 copies the other gene
			// whole.
			var point = _random.Next(_values.Count);
			for (int i = 0; i < point; i++)
			{
				periods.Add(_periods[i]);
				values.Add(_values[i]);
			}
			for (int i = point; i < _values.Count; i++)
			{
				periods.Add(gene._periods[i]);
				values.Add(gene._values[i]);
			}
			return new Gene(_area, periods, values);
		}

		public int GetValue(int pointIndex, int index)
		{
			return _area.GetLag(pointIndex, _periods[index], _values[index], ref _approximate);
		}

		/// <summary>
		/// Takes the largest Day value and the largest Month value and lets Area.GetMaxLag turn
		/// them into one shift in time points. Population rejects genes for which this is negative.
		/// </summary>
		internal int GetMax()
		{
			var maxDay = 0;
			var maxMonth = 0;
			for (int i = 0; i < _periods.Count; i++)
			{
				switch (_periods[i])
				{
					case ELagPeriod.Day:
						maxDay = _values[i] > maxDay ? _values[i] : maxDay;
						break;
					case ELagPeriod.Month:
						maxMonth = _values[i] > maxMonth ? _values[i] : maxMonth;
						break;
				}
			}
			return _area.GetMaxLag(maxDay, maxMonth);
		}

		internal RegressionLagCoefficient[] GetCoefficients()
		{
			var result = new RegressionLagCoefficient[_periods.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new RegressionLagCoefficient(_periods[i], _values[i]);
			}
			return result;
		}

		public override bool Equals(object obj)
		{
			var gene = obj as Gene;
			if (gene == null)
				return false;
			for (int i = 0; i < _periods.Count; i++)
			{
				if (_periods[i] != gene._periods[i] || _values[i] != gene._values[i])
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			int sum = 1;
			for (int i = 0; i < _periods.Count; i++)
			{
				// XOR of the seed 1 and each entry's period and value hashes, so equal genes give
				// equal hashes.
				sum ^= _periods[i].GetHashCode() ^ _values[i].GetHashCode();
			}
			return sum;
		}
	}
}
