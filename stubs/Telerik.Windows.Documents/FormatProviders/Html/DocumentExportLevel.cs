// Stand-in for Telerik.Windows.Documents.FormatProviders.Html.DocumentExportLevel.
namespace Telerik.Windows.Documents.FormatProviders.Html
{
    /// <summary>
    /// How much of the document the export writes: a whole HTML page or only the body's content.
    /// </summary>
    public enum DocumentExportLevel
    {
        Document,
        Fragment
    }
}
