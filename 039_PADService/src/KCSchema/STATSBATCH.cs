namespace PADService
{
    /// <summary>
    /// Names of the capture statistics table with one row per batch.
    /// The names are those of KCTable and KCColumn (SchemaInfo.cs), grouped per table.
    /// </summary>
    public static class STATSBATCH
    {
        public const string TABLE = KCTable.StatsBatch;

        public const string FIELD_BATCHCLASS = KCColumn.BatchClass;
        public const string FIELD_BATCHGUID = KCColumn.BatchGuid;
        public const string FIELD_BATCHNAME = KCColumn.BatchName;
        public const string FIELD_BATCHREFERENCEID = KCColumn.BatchReferenceId;
        public const string FIELD_EXTERNALBATCHID = KCColumn.ExternalBatchId;
        public const string FIELD_PRIORITY = KCColumn.Priority;
    }
}
