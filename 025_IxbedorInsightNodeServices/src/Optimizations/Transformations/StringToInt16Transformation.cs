/*
 * Converts text to Int16 and back using invariant-culture integer parsing and formatting, so "-12"
 * reads as -12 and writes back as "-12".
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToInt16Transformation : ValueTransformation<String, Int16>
    {
        /// <summary>
        /// A failed parse, such as "40000", which exceeds Int16.MaxValue, becomes 0;
        /// TryGetIndexCore returns false for the same input.
        /// </summary>
        protected override Int16 GetCore(String value) {
            return Int16.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (Int16)0;
        }

        protected override String GetBackCore(Int16 key) {
            return key.ToString(CultureInfo.InvariantCulture);
        }

        protected override Boolean TryGetIndexCore(String value, out Int16 index) {
            return Int16.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index);
        }
    }
}
