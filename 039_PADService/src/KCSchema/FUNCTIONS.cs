namespace PADService
{
    /// <summary>
    /// Names of the capture system database table of module functions (e.g. "Automatic Index", "Validation").
    /// The names are those of KCTable and KCColumn (SchemaInfo.cs), grouped per table.
    /// </summary>
    public static class FUNCTIONS
    {
        public const string TABLE = KCTable.Functions;

        public const string FIELD_FUNCTIONID = KCColumn.FunctionId;
        public const string FIELD_NAME = KCColumn.Name;
        public const string FIELD_ORDERNUMBER = KCColumn.OrderNumber;
    }
}
