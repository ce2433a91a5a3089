namespace Ixbedor.Insight.Pdf.Settings
{
    /// <summary>
    /// A settings object whose public properties PdfLibExtention.GetSettings turns into a PDFlib
    /// option list, one "name={value}" per property that has a value.
    /// </summary>
    public interface IPdfLibSetting
    {
    }
}
