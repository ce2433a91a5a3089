namespace PADService
{
    /// <summary>
    /// Names of the capture system database table of published processes (modules of a batch class).
    /// The names are those of KCTable and KCColumn (SchemaInfo.cs), grouped per table.
    /// </summary>
    public static class PROCESSES
    {
        public const string TABLE = KCTable.Processes;

        public const string FIELD_AFTER = KCColumn.After;
        public const string FIELD_DELETED = KCColumn.Deleted;
        public const string FIELD_NAME = KCColumn.Name;
        public const string FIELD_ORIGINALPROCESSID = KCColumn.OriginalProcessId;
        public const string FIELD_PROCESSID = KCColumn.ProcessId;
        public const string FIELD_PUBLISHEDBATCHDEFID = KCColumn.PublishedBatchDefId;
        public const string FIELD_UNIQUEID = KCColumn.UniqueId;
        public const string FIELD_WORKFLOWAGENT = KCColumn.WorkflowAgent;
    }
}
