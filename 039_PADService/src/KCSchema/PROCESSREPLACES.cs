namespace PADService
{
    /// <summary>
    /// Names of the capture system database table linking processes to the functions they run.
    /// The capture database spells table and column names in upper case.
    /// </summary>
    public static class PROCESSREPLACES
    {
        public const string TABLE = "PROCESSREPLACES";

        public const string FIELD_FUNCTIONID = "FUNCTIONID";
        public const string FIELD_PROCESSID = "PROCESSID";
        public const string FIELD_REPLACESORDER = "REPLACESORDER";
    }
}
