/*
 * Converts text to SByte and back with invariant-culture integer parsing and formatting, so "-7"
 * reads as -7 and writes back as "-7".
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToSByteTransformation : ValueTransformation<String, SByte>
    {
        /// <summary>
        /// Anything outside -128..127, such as "200", or any non-numeric text becomes 0.
        /// </summary>
        protected override SByte GetCore(String value) {
            return SByte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (SByte)0;
        }

        protected override String GetBackCore(SByte key) {
            return key.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same parse as GetCore, but failure returns false rather than 0.
        /// </summary>
        protected override Boolean TryGetIndexCore(String value, out SByte index) {
            return SByte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index);
        }
    }
}
