/*
 * Converts text to a nullable Int32 and back, with null or empty text meaning no value and
 * invariant-culture integer parsing otherwise.
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToNullableInt32Transformation : ValueTransformation<String, Int32?>
    {
        protected override Int32? GetCore(String value) {
            // Text outside the Int32 range, such as "9999999999", reads as null, just as empty
            // text does.
            return String.IsNullOrEmpty(value) == false && Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (Int32?)null;
        }

        protected override String GetBackCore(Int32? key) {
            return key == null ? String.Empty : key.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unlike GetCore, this separates the two cases: empty text returns true with null, while
        /// unparseable text returns false with null.
        /// </summary>
        protected override Boolean TryGetIndexCore(String value, out Int32? index) {
            if (String.IsNullOrEmpty(value) == false) {
                if (Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var key)) {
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
