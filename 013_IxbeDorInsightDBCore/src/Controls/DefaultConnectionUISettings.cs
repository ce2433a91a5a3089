namespace IxbeDor.Insight.DBCore.Controls
{
    /// <summary>
    /// The default connection UI settings.
    /// </summary>
    public sealed class DefaultConnectionUISettings : IConnectionUISettings
    {
        /// <summary>
        /// Inits this instance.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Converts a name to groups DatabaseName.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The converted name.</returns>
        public string ConvertDataBaseName(string name)
        {
            // Both conversions return name unchanged, null included, so converting in either
            // direction gives back the same string.
            return name;
        }

        /// <summary>
        /// Converts a name to Database name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The converted name.</returns>
        public string ConvertToDatabaseName(string name)
        {
            return name;
        }

        /// <summary>
        /// Gets a value indicating whether [show advanced button].
        /// </summary>
        /// <value><c>true</c> if [show advanced button]; otherwise, <c>false</c>.</value>
        public bool ShowAdvancedButton
        {
            // All three flags here are constant true, so this default turns on every option these
            // properties control.
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [show on demand usages].
        /// </summary>
        /// <value><c>true</c> if [show on demand usages]; otherwise, <c>false</c>.</value>
        public bool ShowOnDemandUsages
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [is32 mode available].
        /// </summary>
        /// <value><c>true</c> if [is32 mode available]; otherwise, <c>false</c>.</value>
        public bool Is32ModeAvailable
        {
            get { return true; }
        }
    }
}
