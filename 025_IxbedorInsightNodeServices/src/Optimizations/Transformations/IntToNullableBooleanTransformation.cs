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
		/// Null maps to a null boolean, so the lookup always succeeds. For example, 5 maps to true
		/// and decodes back to 1.
		/// </summary>
		protected override bool TryGetIndexCore(int? value, out bool? key)
		{
			key = Get(value);
			return true;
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
