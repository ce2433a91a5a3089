namespace PADService
{
    /// <summary>
    /// Names of the capture statistics table with one row per batch.
    /// The capture database spells table and column names in upper case.
    /// </summary>
    public static class STATSBATCH
    {
        public const string TABLE = "STATSBATCH";

        public const string FIELD_BATCHCLASS = "BATCHCLASS";
        public const string FIELD_BATCHGUID = "BATCHGUID";
        public const string FIELD_BATCHNAME = "BATCHNAME";
        public const string FIELD_BATCHREFERENCEID = "BATCHREFERENCEID";
        public const string FIELD_EXTERNALBATCHID = "EXTERNALBATCHID";
        public const string FIELD_PRIORITY = "PRIORITY";
    }
}
