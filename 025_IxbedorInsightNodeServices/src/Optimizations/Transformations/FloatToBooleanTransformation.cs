namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
	internal sealed class FloatToBooleanTransformation : ValueTransformation<double?, bool>, IValueTransformation<double, bool>
	{
		protected override bool GetCore(double? value)
		{
			return value.HasValue && value != 0d;
		}

		/// <summary>
		/// Null has no index, so the lookup fails and key is false. Any nonzero value, NaN
		/// included, maps to true, but only 0 and 1 decode back to themselves and succeed.
		/// </summary>
		protected override bool TryGetIndexCore(double? value, out bool key)
		{
			key = value.HasValue && value != 0d;
			return value == 0d || value == 1d;
		}

		protected override double? GetBackCore(bool key)
		{
			// Decoding is lossy: every true comes back as 1 and every false as 0, never as null.
			return key ? 1d : 0d;
		}

		public bool Get(double value)
		{
			return value != 0d;
		}

		double IValueTransformation<double, bool>.GetBack(bool key)
		{
			return key ? 1d : 0d;
		}

		/// <summary>
		/// As in TryGetIndexCore, only 0 and 1 have an index.
		/// </summary>
		public bool TryGetIndex(double value, out bool index)
		{
			index = Get(value);
			return value == 0d || value == 1d;
		}
	}
}
