/*
 * Decides whether two drill-down collections, laid out by two different key lists, describe the
 * same row. The constructor matches each non-timed result key to its position in the helper keys.
 * Equals and GetHashCode then read values only through that position map, so one comparer instance
 * is bound to one pair of key layouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Comparer for drill downs of result items.
	/// </summary>
	internal sealed class DrillDownCollectionEqualityComparer : IEqualityComparer<ItemCollection<ResultDrillDown>> {
		/// <summary>
		/// Example: result keys [A, T (timed), B] and helper keys [B, A] give the mapping {0→1,
		/// 2→0}.
		/// </summary>
		public DrillDownCollectionEqualityComparer(ItemCollection<DrillDownKey> resultKey, ItemCollection<DrillDownKey> helperKeys) {
			ResultKey = resultKey;
			HelperKey = helperKeys;
			// Used only as the dictionary's initial capacity.
			MinimalKeyCount = Math.Min(ResultKey.Count, HelperKey.Count);
			Mapping = new Dictionary<int, int>(MinimalKeyCount);
			for (var i = 0; i < ResultKey.Count; i++) {
				// Timed keys are never mapped, so their values never affect equality or hashing.
				if (ResultKey[i].IsTimed) {
					continue;
				}
				// A key missing from the helper keys gets no mapping entry and is ignored.
				var index = HelperKey.IndexOf(ResultKey[i]);
				if (index != -1) {
					Mapping.Add(i, index);
				}
			}
		}

		private ItemCollection<DrillDownKey> ResultKey { get; set; }
		private ItemCollection<DrillDownKey> HelperKey { get; set; }
		private Dictionary<int, int> Mapping { get; set; }
		private int MinimalKeyCount { get; set; }

		public bool Equals(ItemCollection<ResultDrillDown> resultDrillDown, ItemCollection<ResultDrillDown> helperDrillDown) {
			// Only mapped positions are compared. With an empty mapping, any two collections are
			// equal.
			foreach (var mapping in Mapping) {
				if (!Equals(resultDrillDown[mapping.Key].Value, helperDrillDown[mapping.Value].Value)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// In the {0→1, 2→0} example no pair keeps its index, so every collection hashes to 0 and
		/// Equals alone separates them.
		/// </summary>
		public int GetHashCode(ItemCollection<ResultDrillDown> collection) {
			var hashCode = 0;
			foreach (var mapping in Mapping) {
				// Only keys at the same position on both sides are hashed, so either side gives the same hash.
				if (mapping.Key != mapping.Value) {
					continue;
				}
				// Don't need HashKey as constains equal drilldowns
				var value = collection[mapping.Key].Value;
				if (value != null) {
					hashCode ^= value.GetHashCode();
				}
			}
			return hashCode;
		}
	}
}
