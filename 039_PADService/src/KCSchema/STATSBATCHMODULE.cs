namespace PADService
{
    /// <summary>
    /// Names of the capture statistics table with one row per batch processed by a module launch.
    /// The names are those of KCTable and KCColumn (SchemaInfo.cs), grouped per table.
    /// </summary>
    public static class STATSBATCHMODULE
    {
        public const string TABLE = KCTable.StatsBatchModule;

        public const string FIELD_BATCHGUID = KCColumn.BatchGuid;
        public const string FIELD_DELETED = KCColumn.Deleted;
        public const string FIELD_DOCUMENTSCREATED = KCColumn.DocumentsCreated;
        public const string FIELD_ENDDATETIME = KCColumn.EndDateTime;
        public const string FIELD_EXTERNALBATCHID = KCColumn.ExternalBatchId;
        public const string FIELD_MODULELAUNCHID = KCColumn.ModuleLaunchID;
        public const string FIELD_MODULENAME = KCColumn.ModuleName;
        public const string FIELD_PAGESSCANNED = KCColumn.PagesScanned;
        public const string FIELD_STARTDATETIME = KCColumn.StartDateTime;
    }
}
