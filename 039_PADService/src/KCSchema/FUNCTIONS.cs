namespace PADService
{
    /// <summary>
    /// Names of the capture system database table of module functions (e.g. "Automatic Index", "Validation").
    /// The capture database spells table and column names in upper case.
    /// </summary>
    public static class FUNCTIONS
    {
        public const string TABLE = "FUNCTIONS";

        public const string FIELD_FUNCTIONID = "FUNCTIONID";
        public const string FIELD_NAME = "NAME";
        public const string FIELD_ORDERNUMBER = "ORDERNUMBER";
    }
}
