/*
 * Fit options for text flows; LastLineDist defaults to descender, so lastlinedist={descender} is
 * written unless cleared.
 */
namespace Ixbedor.Insight.Pdf.Settings
{
    /// <summary>
    /// Парметры для TextFlowFitSetting
    /// </summary>
    public class TextFlowFitSetting : BaseFitSetting
    {
        public string Wrap { get; set; }

        public string LastLineDist { get; set; } = "descender";
    }
}
