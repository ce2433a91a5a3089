/*
 * Converts text to UInt16 and back with invariant-culture integer parsing and formatting, so the
 * same text gives the same value on any thread culture.
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToUInt16Transformation : ValueTransformation<String, UInt16>
    {
        /// <summary>
        /// Negative or oversized text, such as "-1" or "70000", becomes 0.
        /// </summary>
        protected override UInt16 GetCore(String value) {
            return UInt16.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (UInt16)0;
        }

        protected override String GetBackCore(UInt16 key) {
            return key.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same parse as GetCore, but failure is reported as false instead of falling back to 0.
        /// </summary>
        protected override Boolean TryGetIndexCore(String value, out UInt16 index) {
            return UInt16.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index);
        }
    }
}
