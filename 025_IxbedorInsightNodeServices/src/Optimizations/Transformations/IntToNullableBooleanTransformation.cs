namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
	internal sealed class IntToNullableBooleanTransformation : ValueTransformation<int?, bool?>
	{
		protected override bool? GetCore(int? value)
		{
			return !value.HasValue
				? default(bool?)
				: (value != 0);
		}

		/// <summary>
		/// Null maps to a null boolean and succeeds. Only 0 and 1 decode back to themselves, so any
		/// other value, such as 5, fails the lookup.
		/// </summary>
		protected override bool TryGetIndexCore(int? value, out bool? key)
		{
			key = Get(value);
			return !value.HasValue || value == 0 || value == 1;
		}

		protected override int? GetBackCore(bool? key)
		{
			if(!key.HasValue)
			{
				return default(int?);
			}
			return key.Value ? 1 : 0;
		}
	}
}
