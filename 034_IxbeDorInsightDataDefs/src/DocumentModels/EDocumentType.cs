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
        DataSource,

        // Names the service (012/035) reads
        Source
    }
}
