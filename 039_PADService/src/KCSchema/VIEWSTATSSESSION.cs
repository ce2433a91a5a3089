namespace PADService
{
    /// <summary>
    /// Names of the capture statistics view of batch sessions (older capture versions without batch guids).
    /// The names are those of KCTable and KCColumn (SchemaInfo.cs), grouped per table.
    /// </summary>
    public static class VIEWSTATSSESSION
    {
        public const string TABLE = KCTable.ViewStatSession;

        public const string FIELD_DELETED = KCColumn.Deleted;
        public const string FIELD_EXTERNALBATCHID = KCColumn.ExternalBatchId;
        public const string FIELD_MODULENAME = KCColumn.ModuleName;
        public const string FIELD_MODULEUNIQUEID = KCColumn.ModuleUniqueId;
        public const string FIELD_SITEID = KCColumn.SiteID;
        public const string FIELD_SITENAME = KCColumn.SiteName;
        public const string FIELD_STATIONID = KCColumn.StationID;
        public const string FIELD_USERID = KCColumn.UserId;
    }
}
