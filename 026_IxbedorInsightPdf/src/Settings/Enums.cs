/*
 * Fit modes, and IOptList for values that supply their own option text to GetSettings.
 */
namespace Ixbedor.Insight.Pdf.Settings
{
    public enum FitMethod
    {
        Clip,

        Auto,

        Meet,

        NoFit
    }

    public interface IOptList
    {
        string GetSettings();
    }
}
