using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// The longest name the project's data database accepts for its tables, columns and indexes.
    /// Converts to and from int.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct MaxDbNameLength
    {
        public MaxDbNameLength(int value)
        {
            Value = value;
        }

        [DataMember]
        public int Value { get; set; }

        /// <summary>
        /// True when the name, with reserved characters still to be added to it, fits.
        /// </summary>
        public bool IsSatisfy(string name, int reserved = 0)
        {
            return (name?.Length ?? 0) + reserved <= Value;
        }

        /// <summary>
        /// The name cut at its end so that it and the reserved characters fit.
        /// </summary>
        public string TrimToSize(string name, int reserved)
        {
            if (name == null || IsSatisfy(name, reserved))
            {
                return name;
            }
            return name.Substring(0, Math.Max(0, Value - reserved));
        }

        public static implicit operator int(MaxDbNameLength value)
        {
            return value.Value;
        }

        public static implicit operator MaxDbNameLength(int value)
        {
            return new MaxDbNameLength(value);
        }

        public override string ToString()
        {
            return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
