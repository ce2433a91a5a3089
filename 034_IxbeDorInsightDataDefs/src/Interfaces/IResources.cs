using System.Globalization;

namespace IxbeDor.Insight.DataDefs.Interfaces
{
    /// <summary>
    /// Defines a list of operations with culture and resources (as strings) which are derived from it.
    /// </summary>
    public interface IResources
    {
        /// <summary>
        /// Gets a string which is derived from the current culture.
        /// </summary>
        /// <param name="resourceName">Resource name.</param>
        /// <returns>String value.</returns>
        string GetString(string resourceName);

        /// <summary>
        /// Gets the current culture.
        /// </summary>
        /// <returns>Current culture.</returns>
        CultureInfo GetCurrentCulture();

        /// <summary>
        /// Gets the default culture.
        /// </summary>
        /// <returns>Default culture.</returns>
        CultureInfo GetDefaultCulture();
    }
}
