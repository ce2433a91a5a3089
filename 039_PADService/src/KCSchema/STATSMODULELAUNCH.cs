namespace PADService
{
    /// <summary>
    /// Names of the capture statistics table with one row per module launch (user, station, site).
    /// The names are those of KCTable and KCColumn (SchemaInfo.cs), grouped per table.
    /// </summary>
    public static class STATSMODULELAUNCH
    {
        public const string TABLE = KCTable.StatsModuleLaunch;

        public const string FIELD_ENDDATETIME = KCColumn.EndDateTime;
        public const string FIELD_MODULELAUNCHID = KCColumn.ModuleLaunchID;
        public const string FIELD_MODULENAME = KCColumn.ModuleName;
        public const string FIELD_MODULEUNIQUEID = KCColumn.ModuleUniqueId;
        public const string FIELD_ORPHANED = KCColumn.Orphaned;
        public const string FIELD_SITEID = KCColumn.SiteID;
        public const string FIELD_SITENAME = KCColumn.SiteName;
        public const string FIELD_STARTDATETIME = KCColumn.StartDateTime;
        public const string FIELD_STATIONID = KCColumn.StationID;
        public const string FIELD_USERID = KCColumn.UserId;
        public const string FIELD_USERNAME = KCColumn.UserName;
    }
}
