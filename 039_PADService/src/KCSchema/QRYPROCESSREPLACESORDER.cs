namespace PADService
{
    /// <summary>
    /// Names of the capture system database query (view) giving the order of process replacements.
    /// The capture database spells table and column names in upper case.
    /// </summary>
    public static class QRYPROCESSREPLACESORDER
    {
        public const string TABLE = "QRYPROCESSREPLACESORDER";

    }
}
