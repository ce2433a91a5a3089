namespace PADService
{
    /// <summary>
    /// Names of the capture system database query (view) giving the order of process replacements.
    /// The names are those of KCTable and KCColumn (SchemaInfo.cs), grouped per table.
    /// </summary>
    public static class QRYPROCESSREPLACESORDER
    {
        public const string TABLE = KCColumn.QryProcessReplacesOrder;
    }
}
