namespace IxbeDor.Insight.DataProcessing.Metadata
{
    /// <summary>
    /// Names shared by the data contracts of the data processing types.
    /// </summary>
    public static class DataProcessingSerializationHelper
    {
        /// <summary>
        /// The XML namespace of the data processing data contracts.
        /// </summary>
        public const string Namespace = "urn:ixbedor:insight:data-processing";
    }
}
