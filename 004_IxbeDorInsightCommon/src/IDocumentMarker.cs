namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Marks a type that the document storage can load and save as a document.
    /// </summary>
    public interface IDocumentMarker
    {
    }
}
