/*
 * Gene is one candidate lag setting in the genetic search, storing a period kind and a lag length
 * for every regressor. Population creates genes with Generate, derives new ones with Mutate and
 * CrossOver, and keys its dictionary on them through Equals and GetHashCode, so a duplicate
 * setting is not scored twice. GetValue and GetMax turn the setting into row indexes through the
 * shared Area.
 */
using RegressionCalculator;
using System;
using System.Collections.Generic;

namespace LagsFinder
{
    public class Gene
    {
        /* Public */

        private Gene (Area area)
        {
            _area = area;
            _periods = new List<ELagPeriod> ();
            _values = new List<int> ();
        }

        public bool Approximate
        {
            get
            {
                return _approximate;
            }
        }

        /// <summary>
        /// The lists are copied so a derived gene never changes its parent; Approximate starts
        /// false in the copy.
        /// </summary>
        private Gene (Area area, List<ELagPeriod> periods, List<int> values)
        {
            _area = area;
            var tempPeriods = new ELagPeriod [periods.Count];
            periods.CopyTo (tempPeriods);
            _periods = new List<ELagPeriod> (tempPeriods);
            var tempValues = new int [values.Count];
            values.CopyTo (tempValues);
            _values = new List<int> (tempValues);
        }

        internal static Gene Generate (Area area, int count)
        {
            var gene = new Gene (area);

            for (var i = 0; i < count; i++)
            {
                // Picks 0 or 1 with equal chance and casts it to the period enum; the lag is then
                // drawn in [0, GetMax(period)), and Random.Next(0) yields 0.
                var period = (ELagPeriod)(Next (2) > 0 ? 1 : 0);
                gene._periods.Add (period);
                gene._values.Add (Next (area.GetMax (period)));
            }

            return gene;
        }

        private static int Next (int max)
        {
            return _random.Next (max);
        }

        public Gene Mutate ()
        {
            var result = new Gene (_area, _periods, _values);
            // Changes one random position by one step: a value at or above the max moves down, a
            // zero moves up, anything else moves by -1 or +1 (Next(2) * 2 - 1). A zero that is
            // also at the max cannot move, so the gene itself is returned.
            var index = Next (_values.Count);

            if (result._values [index] >= _area.GetMax (result._periods [index]))
            {
                if (result._values [index] == 0)
                {
                    return this;
                }

                result._values [index]--;
            }
            else if (result._values [index] == 0)
            {
                result._values [index]++;
            }
            else
            {
                result._values [index] += Next (2) * 2 - 1;
            }

            return result;
        }

        public Gene CrossOver (Gene gene)
        {
            var periods = new List<ELagPeriod> ();
            var values = new List<int> ();
            // Single-point crossover: positions before index come from this gene, the rest from
            // the argument, so index 0 copies the other gene's setting.
            var index = Next (_values.Count);

            for (var i = 0; i < index; i++)
            {
                periods.Add (_periods [i]);
                values.Add (_values [i]);
            }

            for (var i = index; i < _values.Count; i++)
            {
                periods.Add (gene._periods [i]);
                values.Add (gene._values [i]);
            }

            return new Gene (_area, periods, values);
        }

        public int GetValue (int pointIndex, int index)
        {
            // _approximate is passed by ref, so once any lag lands between time points the flag
            // stays set for this gene.
            return _area.GetLag (pointIndex, _periods [index], _values [index], ref _approximate);
        }

        /* private */

        internal int GetMax ()
        {
            // Only the largest day lag and the largest month lag matter; Area.GetMaxLag returns
            // the first row far enough from the start for both, or -1 when no row is.
            var maxDay = 0;
            var maxMonth = 0;

            for (var i = 0; i < _periods.Count; i++)
            {
                switch (_periods [i])
                {
                    case ELagPeriod.Day:
                        maxDay = _values [i] > maxDay ? _values [i] : maxDay;
                        break;
                    case ELagPeriod.Month:
                        maxMonth = _values [i] > maxMonth ? _values [i] : maxMonth;
                        break;
                }
            }

            return _area.GetMaxLag (maxDay, maxMonth);
        }

        internal RegressionLagCoefficient[] GetCoefficients ()
        {
            RegressionLagCoefficient[] coefficients = new RegressionLagCoefficient [_periods.Count];

            for (var i = 0; i < coefficients.Length; i++)
            {
                coefficients [i] = new RegressionLagCoefficient (_periods [i], _values [i]);
            }

            return coefficients;
        }

        public override bool Equals (object obj)
        {
            Gene gene = obj as Gene;

            if (gene == null)
            {
                return false;
            }

            for (var i = 0; i < _periods.Count; i++)
            {
                if (_periods [i] != gene._periods [i] || _values [i] != gene._values [i])
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode ()
        {
            var result = 1;

            // XOR over every position, so the hash ignores order; equal genes still hash alike.
            for (var i = 0; i < _periods.Count; i++)
            {
                result ^= ((int)_periods [i]).GetHashCode () ^ _values [i].GetHashCode ();
            }

            return result;
        }

        private List<ELagPeriod> _periods;
        private List<int> _values;
        private Area _area;
        private bool _approximate;

        private static Random _random = new Random ();
    }
}
