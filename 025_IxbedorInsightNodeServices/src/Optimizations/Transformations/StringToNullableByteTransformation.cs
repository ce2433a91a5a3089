/*
 * Converts text to a nullable Byte and back: null or empty text means no value, and anything else
 * goes through invariant-culture integer parsing.
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToNullableByteTransformation : ValueTransformation<String, Byte?>
    {
        protected override Byte? GetCore(String value) {
            // Unparseable input such as "300" also becomes null, so here it cannot be told apart
            // from empty text.
            return String.IsNullOrEmpty(value) == false && Byte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (Byte?)null;
        }

        protected override String GetBackCore(Byte? key) {
            return key == null ? String.Empty : key.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
        }

        protected override Boolean TryGetIndexCore(String value, out Byte? index) {
            // Empty text is a valid null and returns true; only non-empty text that fails to parse
            // returns false.
            if (String.IsNullOrEmpty(value) == false) {
                if (Byte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var key)) {
                    index = key;
                    return true;
                }

                index = null;
                return false;
            }

            index = null;
            return true;
        }
    }
}
