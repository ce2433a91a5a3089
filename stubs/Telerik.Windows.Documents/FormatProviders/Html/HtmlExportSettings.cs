// Stand-in for Telerik.Windows.Documents.FormatProviders.Html.HtmlExportSettings.
namespace Telerik.Windows.Documents.FormatProviders.Html
{
    /// <summary>
    /// Telerik's class has many more options.
    /// </summary>
    public class HtmlExportSettings
    {
        public DocumentExportLevel DocumentExportLevel { get; set; }

        public StylesExportMode StylesExportMode { get; set; }

        public StyleRepositoryExportMode StyleRepositoryExportMode { get; set; }
    }
}
