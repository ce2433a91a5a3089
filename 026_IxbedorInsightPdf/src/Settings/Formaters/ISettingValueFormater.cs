/*
 * Turns a setting value into option text; a null or empty result makes GetSettings omit the
 * option.
 */
namespace Ixbedor.Insight.Pdf.Settings.Formaters
{
    internal interface ISettingValueFormater
    {
        string Format(object obj);
    }
}
