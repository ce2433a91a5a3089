namespace PADService
{
    /// <summary>
    /// Names of the capture system database table linking processes to the functions they run.
    /// The names are those of KCTable and KCColumn (SchemaInfo.cs), grouped per table.
    /// </summary>
    public static class PROCESSREPLACES
    {
        public const string TABLE = KCTable.ProcessReplaces;

        public const string FIELD_FUNCTIONID = KCColumn.FunctionId;
        public const string FIELD_PROCESSID = KCColumn.ProcessId;
        public const string FIELD_REPLACESORDER = KCColumn.ReplacesOrder;
    }
}
