using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Collection of single dimension plans.
	/// </summary>
	[Serializable]
	[CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class DimensionPlanCollection : KeyedItemCollection<string, DimensionPlan>
	{
		/// <summary>
		/// Initializes a new instance of the DimensionPlanCollection class.
		/// </summary>
		public DimensionPlanCollection() { }

		/// <summary>
		/// Initializes a new instance of the DimensionPlanCollection class that contains elements copied from the specified collection.
		/// </summary>
		/// <param name="items">The collection whose elements are copied to the new collection.</param>
		public DimensionPlanCollection(IEnumerable<DimensionPlan> items) : base(items, null) { }

		/// <summary>
		/// Adds new dimension plan.
		/// </summary>
		/// <param name="key">Dimension key.</param>
		/// <param name="values">Dimension values.</param>
		public DimensionPlan Add(string key, params object[] values)
		{
			// The cast makes the call bind to the IEnumerable<object> parameter, so the values
			// array becomes the value sequence itself rather than a single value.
			var res = new DimensionPlan(key, (IEnumerable<object>)values, null, 0ul, 0ul);
			Add(res);
			return res;
		}

		/// <summary>
		/// Adds new dimension plan.
		/// </summary>
		/// <param name="key">Dimension key.</param>
		/// <param name="values">Dimension values enumerator.</param>
		/// <param name="optimization">Dimension optimization plan.</param>
		public DimensionPlan Add(string key, IEnumerable<object> values, DimensionOptimizationPlan optimization = null)
		{
			// The new plan gets no optimization unless one is passed, and both trailing counters
			// start at zero.
			var res = new DimensionPlan(key, values, optimization, 0ul, 0ul);
			// The plan is added to the collection under the key read from it.
			Add(res);
			return res;
		}

		/// <summary>
		/// Extracts key from item.
		/// </summary>
		protected override string GetKeyForItem(DimensionPlan item)
		{
			// GetKeyForItem runs on every add, so a null item fails here with
			// ArgumentNullException instead of failing later on key extraction.
			if (item == null)
				throw new ArgumentNullException("item");
			return item.Key;
		}
	}
}
