/*
 * Encodes each value as its int index in an IIndexTable. Get adds the value, so encoding grows the
 * table; TryGetIndex only looks the value up, and GetBack reads the value stored at an index.
 */
using System;
using System.Collections.Generic;

using Ixbedor.Insight.Node.Model;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
	internal sealed class Int32IndexTableTransformation<T> : ValueTransformation<T, int>
	{
		public Int32IndexTableTransformation(IIndexTable<T> table, string planKey, string dimensionId)
		{
			if(table == null)
			{
				throw new ArgumentNullException("table");
			}

			Table = table;
			PlanKey = planKey;
			DimensionId = dimensionId;
		}

		public IIndexTable<T> Table
		{
			get;
			private set;
		}

		public string PlanKey
		{
			get;
			private set;
		}

		public string DimensionId
		{
			get;
			private set;
		}

		protected override int GetCore(T value)
		{
			return Table.Add(value);
		}

		protected override T GetBackCore(int key)
		{
			return Table[key];
		}

		protected override bool TryGetIndexCore(T value, out int key)
		{
			var index = Table.Find(value);
			// A missing value sets key to 0 and returns false. Callers must check the result,
			// because 0 can also be a real index.
			key = index.GetValueOrDefault();
			return index.HasValue;
		}
	}
}
