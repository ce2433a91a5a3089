namespace IxbeDor.Insight.DataDefs.KPITypeData
{
    /// <summary>
    /// Represents an property type.
    /// </summary>
    public enum EPropertyType
    {
        /// <summary>
        /// Process property.
        /// </summary>
        ProcessProperty
    }
}
