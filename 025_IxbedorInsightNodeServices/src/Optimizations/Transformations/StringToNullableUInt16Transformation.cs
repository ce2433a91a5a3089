/*
 * Converts text to a nullable UInt16 and back, treating null or empty text as no value and parsing
 * other text with the invariant culture.
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToNullableUInt16Transformation : ValueTransformation<String, UInt16?>
    {
        protected override UInt16? GetCore(String value) {
            // Negative text such as "-1" cannot fit UInt16, so it reads as null, the same result
            // as empty text.
            return String.IsNullOrEmpty(value) == false && UInt16.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (UInt16?)null;
        }

        protected override String GetBackCore(UInt16? key) {
            return key == null ? String.Empty : key.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
        }

        protected override Boolean TryGetIndexCore(String value, out UInt16? index) {
            // Empty text returns true with null; non-empty text returns true only when it parses,
            // otherwise false with null.
            if (String.IsNullOrEmpty(value) == false) {
                if (UInt16.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var key)) {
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
