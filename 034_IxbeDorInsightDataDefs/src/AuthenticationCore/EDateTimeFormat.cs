namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Names of the built-in named date formats (DateTimeFormat.DEFAULT_NAMED_FORMATS).
    /// </summary>
    public enum EDateTimeFormat
    {
        Full
    }
}
