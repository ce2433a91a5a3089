/*
 * Converts text to a nullable Int16 and back, treating null or empty text as no value and parsing
 * anything else with the invariant culture.
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToNullableInt16Transformation : ValueTransformation<String, Int16?>
    {
        protected override Int16? GetCore(String value) {
            // Both empty text and unparseable text such as "x1" give null; the && keeps the parse
            // from running on empty input.
            return String.IsNullOrEmpty(value) == false && Int16.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (Int16?)null;
        }

        protected override String GetBackCore(Int16? key) {
            return key == null ? String.Empty : key.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
        }

        protected override Boolean TryGetIndexCore(String value, out Int16? index) {
            // There are three outcomes: a parsed value with true, null with false for bad text,
            // and null with true for empty text.
            if (String.IsNullOrEmpty(value) == false) {
                if (Int16.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var key)) {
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
