// Stand-in for Telerik.Windows.Documents.FormatProviders.Html.StylesExportMode.
namespace Telerik.Windows.Documents.FormatProviders.Html
{
    /// <summary>
    /// Where span and paragraph styles go: CSS classes or style attributes.
    /// </summary>
    public enum StylesExportMode
    {
        Classes,
        Inline
    }
}
