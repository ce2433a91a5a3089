namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
	internal sealed class FloatToNullableBooleanTransformation : ValueTransformation<double?, bool?>
	{
		protected override bool? GetCore(double? value)
		{
			return !value.HasValue
				? default(bool?)
				: value != 0d;
		}

		/// <summary>
		/// Null is a valid key here and maps to a null boolean, so its lookup succeeds. Nonzero
		/// values, NaN included, map to true, but only 0 and 1 decode back to themselves, so any
		/// other value fails the lookup.
		/// </summary>
		protected override bool TryGetIndexCore(double? value, out bool? key)
		{
			key = Get(value);
			return !value.HasValue || value == 0d || value == 1d;
		}

		protected override double? GetBackCore(bool? key)
		{
			if(!key.HasValue)
			{
				return default(double?);
			}
			return key.Value ? 1d : 0d;
		}
	}
}
