// Stand-in for Telerik.Windows.Documents.FormatProviders.Html.StyleRepositoryExportMode.
namespace Telerik.Windows.Documents.FormatProviders.Html
{
    /// <summary>
    /// Whether the document's named styles are written as a style sheet.
    /// </summary>
    public enum StyleRepositoryExportMode
    {
        ExportStyles,
        DontExportStyles
    }
}
