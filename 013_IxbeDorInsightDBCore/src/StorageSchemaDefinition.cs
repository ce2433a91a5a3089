namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Fixed facts of the product's storage schema.
    /// </summary>
    public static class StorageSchemaDefinition
    {
        /// <summary>
        /// Length of string columns whose length is not given.
        /// </summary>
        public const int MaxStringLength = 255;
    }
}
