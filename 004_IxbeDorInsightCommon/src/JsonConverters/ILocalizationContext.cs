/*
 * Translates text keys and HTML, and exposes an Html flag.
 */
namespace IxbeDor.Insight.Common.JsonConverters
{
    public interface ILocalizationContext
    {
        bool Html { get; }
        string TranslateText(string key);
        string TranslateHtml(string html);
    }
}
