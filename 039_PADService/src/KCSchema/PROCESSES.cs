namespace PADService
{
    /// <summary>
    /// Names of the capture system database table of published processes (modules of a batch class).
    /// The capture database spells table and column names in upper case.
    /// </summary>
    public static class PROCESSES
    {
        public const string TABLE = "PROCESSES";

        public const string FIELD_AFTER = "AFTER";
        public const string FIELD_DELETED = "DELETED";
        public const string FIELD_NAME = "NAME";
        public const string FIELD_ORIGINALPROCESSID = "ORIGINALPROCESSID";
        public const string FIELD_PROCESSID = "PROCESSID";
        public const string FIELD_PUBLISHEDBATCHDEFID = "PUBLISHEDBATCHDEFID";
        public const string FIELD_UNIQUEID = "UNIQUEID";
        public const string FIELD_WORKFLOWAGENT = "WORKFLOWAGENT";
    }
}
