namespace PADService
{
    /// <summary>
    /// Names of the capture statistics view of batch sessions (older capture versions without batch guids).
    /// The capture database spells table and column names in upper case.
    /// </summary>
    public static class VIEWSTATSSESSION
    {
        public const string TABLE = "VIEWSTATSSESSION";

        public const string FIELD_DELETED = "DELETED";
        public const string FIELD_EXTERNALBATCHID = "EXTERNALBATCHID";
        public const string FIELD_MODULENAME = "MODULENAME";
        public const string FIELD_MODULEUNIQUEID = "MODULEUNIQUEID";
        public const string FIELD_SITEID = "SITEID";
        public const string FIELD_SITENAME = "SITENAME";
        public const string FIELD_STATIONID = "STATIONID";
        public const string FIELD_USERID = "USERID";
    }
}
