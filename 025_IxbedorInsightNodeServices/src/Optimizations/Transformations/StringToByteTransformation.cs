/*
 * Converts text to Byte and back using invariant-culture parsing and formatting;
 * NumberStyles.Integer allows surrounding whitespace and a sign, so " 42 " reads as 42 and 42
 * writes as "42".
 */
using System;
using System.Globalization;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToByteTransformation : ValueTransformation<String, Byte>
    {
        /// <summary>
        /// Null, non-numeric or out-of-range text such as "256" becomes 0.
        /// </summary>
        protected override Byte GetCore(String value) {
            return Byte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (Byte)0;
        }

        protected override String GetBackCore(Byte key) {
            return key.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same parse, but failure is reported as false instead of becoming 0.
        /// </summary>
        protected override Boolean TryGetIndexCore(String value, out Byte index) {
            return Byte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index);
        }
    }
}
