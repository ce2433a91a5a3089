namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// None, value 0, means no document type.
    /// </summary>
    public enum EDocumentType
    {
        None,
        Data,
        View,
        DataSource
    }
}
