namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
	internal sealed class IntToBooleanTransformation : ValueTransformation<int?, bool>, IValueTransformation<int, bool>
	{
		protected override bool GetCore(int? value)
		{
			return value.HasValue && value != 0;
		}

		protected override bool TryGetIndexCore(int? value, out bool key)
		{
			// Null fails the lookup with key false. Any nonzero value, negatives included, maps to
			// true, and GetBack returns it as 1.
			key = value.HasValue && value != 0;
			return value.HasValue;
		}

		protected override int? GetBackCore(bool key)
		{
			return key ? 1 : 0;
		}

		public bool Get(int value)
		{
			return value != 0;
		}

		int IValueTransformation<int, bool>.GetBack(bool key)
		{
			return key ? 1 : 0;
		}

		/// <summary>
		/// A non-nullable int always has an index, so this lookup never fails.
		/// </summary>
		public bool TryGetIndex(int value, out bool index)
		{
			index = Get(value);
			return true;
		}
	}
}
