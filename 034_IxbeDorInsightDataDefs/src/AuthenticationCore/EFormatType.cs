namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Names of the built-in number formats (Format.GetDefaultFormats).
    /// </summary>
    public enum EFormatType
    {
        Number
    }
}
