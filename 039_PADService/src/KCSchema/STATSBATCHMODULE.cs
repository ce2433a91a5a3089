namespace PADService
{
    /// <summary>
    /// Names of the capture statistics table with one row per batch processed by a module launch.
    /// The capture database spells table and column names in upper case.
    /// </summary>
    public static class STATSBATCHMODULE
    {
        public const string TABLE = "STATSBATCHMODULE";

        public const string FIELD_BATCHGUID = "BATCHGUID";
        public const string FIELD_DELETED = "DELETED";
        public const string FIELD_DOCUMENTSCREATED = "DOCUMENTSCREATED";
        public const string FIELD_ENDDATETIME = "ENDDATETIME";
        public const string FIELD_EXTERNALBATCHID = "EXTERNALBATCHID";
        public const string FIELD_MODULELAUNCHID = "MODULELAUNCHID";
        public const string FIELD_MODULENAME = "MODULENAME";
        public const string FIELD_PAGESSCANNED = "PAGESSCANNED";
        public const string FIELD_STARTDATETIME = "STARTDATETIME";
    }
}
