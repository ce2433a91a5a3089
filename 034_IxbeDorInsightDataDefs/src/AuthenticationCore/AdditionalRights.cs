namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// User specific rights
    /// </summary>
    public struct AdditionalRights
    {
        /// <summary>
        /// Right to access viewer drilldown features
        /// </summary>
        public const string Drilldown = "{EB0EE6D8-F27C-45A3-BC02-57A3203A2BC9}";

        /// <summary>
        /// Right to access viewer pivot features
        /// </summary>
        public const string Pivot = "{7FD6E1D3-8774-4CA0-85C7-59F5DF20FF18}";

        /// <summary>
        /// Right to access viewer markers features
        /// </summary>
        public const string Markers = "{A37B0BCA-0012-4CBB-836F-EB1A3AB361D5}";
    }
}
