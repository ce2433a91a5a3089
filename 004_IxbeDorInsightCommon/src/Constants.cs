using System.Globalization;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Values shared across the product.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The culture used to write and parse values stored as text, so that they do not depend
        /// on the culture of the machine.
        /// </summary>
        public static readonly CultureInfo DefaultCulture = CultureInfo.InvariantCulture;
    }
}
