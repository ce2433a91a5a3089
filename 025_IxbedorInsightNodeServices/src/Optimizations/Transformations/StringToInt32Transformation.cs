/*
 * Converts text to Int32 and back with invariant-culture integer parsing and formatting, so
 * results do not depend on the current thread culture.
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToInt32Transformation : ValueTransformation<String, Int32>
    {
        /// <summary>
        /// Null, empty or out-of-range text such as "3000000000" gives 0; TryGetIndexCore reports
        /// these inputs as false.
        /// </summary>
        protected override Int32 GetCore(String value) {
            return Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : 0;
        }

        protected override String GetBackCore(Int32 key) {
            return key.ToString(CultureInfo.InvariantCulture);
        }

        protected override Boolean TryGetIndexCore(String value, out Int32 index) {
            return Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index);
        }
    }
}
