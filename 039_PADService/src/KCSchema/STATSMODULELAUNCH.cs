namespace PADService
{
    /// <summary>
    /// Names of the capture statistics table with one row per module launch (user, station, site).
    /// The capture database spells table and column names in upper case.
    /// </summary>
    public static class STATSMODULELAUNCH
    {
        public const string TABLE = "STATSMODULELAUNCH";

        public const string FIELD_ENDDATETIME = "ENDDATETIME";
        public const string FIELD_MODULELAUNCHID = "MODULELAUNCHID";
        public const string FIELD_MODULENAME = "MODULENAME";
        public const string FIELD_MODULEUNIQUEID = "MODULEUNIQUEID";
        public const string FIELD_ORPHANED = "ORPHANED";
        public const string FIELD_SITEID = "SITEID";
        public const string FIELD_SITENAME = "SITENAME";
        public const string FIELD_STARTDATETIME = "STARTDATETIME";
        public const string FIELD_STATIONID = "STATIONID";
        public const string FIELD_USERID = "USERID";
        public const string FIELD_USERNAME = "USERNAME";
    }
}
