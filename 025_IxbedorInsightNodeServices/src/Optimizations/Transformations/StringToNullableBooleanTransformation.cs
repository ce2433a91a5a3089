/*
 * Maps text to a three-state Boolean and back using two configurable tokens compared
 * case-insensitively, with null or empty text meaning null. GetCore reads leniently,
 * TryGetIndexCore reads strictly, and GetBackCore writes the tokens.
 */
using System;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToNullableBooleanTransformation: ValueTransformation<String, Boolean?>
    {
        private const String DefaultFalseValue = @"0";
        private const String DefaultTrueValue = @"1";

        /// <summary>
        /// The parameterless form uses "0" for false and "1" for true.
        /// </summary>
        public StringToNullableBooleanTransformation(): this(StringToNullableBooleanTransformation.DefaultFalseValue, StringToNullableBooleanTransformation.DefaultTrueValue) { }

        public StringToNullableBooleanTransformation(String @false, String @true)
        {
            // Null tokens are stored as empty strings, which no non-empty input can match.
            this.FalseValue = @false ?? String.Empty;
            this.TrueValue = @true ?? String.Empty;
        }

        public String FalseValue
        {
            get; private set;
        }

        public String TrueValue
        {
            get; private set;
        }

        protected override Boolean? GetCore(String value)
        {
            if(String.IsNullOrEmpty(value)== true)
            {
                return null;
            }

            // Any non-empty text other than TrueValue, even "abc", reads as false.
            return StringComparer.OrdinalIgnoreCase.Equals(value, this.TrueValue);
        }

        protected override Boolean TryGetIndexCore(String value, out Boolean? key)
        {
            if(String.IsNullOrEmpty(value) == false)
            {
                var @false = StringComparer.OrdinalIgnoreCase.Equals(value, this.FalseValue);
                var @true = StringComparer.OrdinalIgnoreCase.Equals(value, this.TrueValue);
                // XOR accepts input matching exactly one token; if both tokens are equal, a match
                // on either is rejected. With the defaults, "2" matches neither, so the method
                // returns false with key false.
                var valid = @true ^ @false;
                key = valid && @true;
                return valid;
            }

            key = null;
            return true;
        }

        protected override String GetBackCore(Boolean? key)
        {
            if(key == null)
            {
                // Null is written as empty text, which GetCore and TryGetIndexCore read back as
                // null.
                return String.Empty;
            }

            return key.GetValueOrDefault() ? this.TrueValue : this.FalseValue;
        }
    }
}
