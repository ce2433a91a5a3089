/*
 * Compares two rows, held as object arrays, by looking only at the query positions of element
 * mappers that have a mapping; every other position is ignored. Equals and GetHashCode use the
 * same positions, so rows that are equal also hash alike, which lets the comparer act as a
 * dictionary or set key comparer.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.Storage.ExternalData
{
    internal class ObjectArrayComparer : IEqualityComparer<object[]>
    {
        private int[] idxMapped;

        public ObjectArrayComparer(List<ElementMapper> elementMappers)
        {
            // Each index is the IndexInQuery of a mapper whose HasMapping is true, so every row
            // passed in must be long enough to cover all of these positions.
            idxMapped = elementMappers
                .Where(em => em.HasMapping)
                .Select(em => em.IndexInQuery)
                .ToArray();
        }

        #region Implementation of IEqualityComparer<object[]>

        public bool Equals(object[] x, object[] y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }
            // The arrays must be the same length even though only the mapped positions are
            // compared.
            if (x.Length != y.Length)
            {
                return false;
            }
            for (var i = 0; i < idxMapped.Length; i++)
            {
                var idx = idxMapped[i];

                // A position where both values are null counts as equal; a position where only one
                // value is null makes the rows unequal.
                if (x[idx] != null || y[idx] != null)
                {
                    if (x[idx] == null || y[idx] == null)
                    {
                        return false;
                    }

                    // This uses the left value's Equals, so a boxed int 1 and a boxed long 1
                    // compare as different.
                    if (!x[idx].Equals(y[idx]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public int GetHashCode(object[] obj)
        {
            var retVal = 0;

            for (var i = 0; i < idxMapped.Length; i++)
            {
                var idx = idxMapped[i];

                // The running hash is shifted left before each position is mixed in, so order
                // matters even for null values. With positions {0, 2} and value hashes 5 and 3,
                // the steps are 0<<1=0, 0^5=5, then 5<<1=10, 10^3=9.
                retVal <<= 1;

                if (obj[idx] != null)
                {
                    retVal ^= obj[idx].GetHashCode();
                }
            }

            return retVal;
        }

        #endregion


    }
}
