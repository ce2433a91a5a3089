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
			// Null fails the lookup with key false. Only 0 and 1 succeed: any other value, such as
			// 2, maps to true, which GetBack returns as 1.
			key = value.HasValue && value != 0;
			return value == 0 || value == 1;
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
		/// As in TryGetIndexCore, only 0 and 1 have an index.
		/// </summary>
		public bool TryGetIndex(int value, out bool index)
		{
			index = Get(value);
			return value == 0 || value == 1;
		}
	}
}
