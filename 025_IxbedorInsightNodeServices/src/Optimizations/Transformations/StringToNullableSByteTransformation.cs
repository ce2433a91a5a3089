/*
 * Converts text to a nullable SByte and back, where null or empty text stands for no value and
 * other text is parsed with the invariant culture.
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToNullableSByteTransformation : ValueTransformation<String, SByte?>
    {
        protected override SByte? GetCore(String value) {
            // "128" exceeds SByte.MaxValue, so it reads as null, the same result as empty text.
            return String.IsNullOrEmpty(value) == false && SByte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (SByte?)null;
        }

        /// <summary>
        /// Null is written as empty text, so writing null and reading it back gives null again.
        /// </summary>
        protected override String GetBackCore(SByte? key) {
            return key == null ? String.Empty : key.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
        }

        protected override Boolean TryGetIndexCore(String value, out SByte? index) {
            // Only non-empty text that fails to parse returns false; empty text is accepted as
            // null.
            if (String.IsNullOrEmpty(value) == false) {
                if (SByte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var key)) {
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
