/*
 * Maps strings to booleans by comparing them, ignoring case, with a false text and a true text,
 * which default to "0" and "1". Null texts become empty strings.
 */
using System;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
	internal sealed class StringToBooleanTransformation : ValueTransformation<string, bool>
	{
		private const string DefaultFalseValue = "0";

		private const string DefaultTrueValue = "1";

		public StringToBooleanTransformation()
			: this(DefaultFalseValue, DefaultTrueValue)
		{
		}

		public StringToBooleanTransformation(string @false, string @true)
		{
			FalseValue = @false ?? string.Empty;
			TrueValue = @true ?? string.Empty;
		}

		public string FalseValue
		{
			get;
			private set;
		}

		public string TrueValue
		{
			get;
			private set;
		}

		protected override bool GetCore(string value)
		{
			// Any string other than the true text, including unknown ones and null, maps to false.
			return StringComparer.OrdinalIgnoreCase.Equals(value, TrueValue);
		}

		protected override bool TryGetIndexCore(string value, out bool key)
		{
			var isFalse = StringComparer.OrdinalIgnoreCase.Equals(value, FalseValue);
			var isTrue = StringComparer.OrdinalIgnoreCase.Equals(value, TrueValue);

			// The lookup succeeds only when the value matches exactly one of the two texts. If
			// both texts are equal, for example both "yes", a match hits both and fails.
			key = isTrue ^ isFalse && isTrue;
			return isTrue ^ isFalse;
		}

		protected override string GetBackCore(bool key)
		{
			return key ? TrueValue : FalseValue;
		}
	}
}
