/*
 * Converts rich text held as XAML into an HTML fragment with inline styles, using the Telerik XAML
 * and HTML format providers. The work runs on a new STA background thread, and the caller blocks
 * until that thread ends. Before import, every occurrence of a value in
 * FontFamilyHelper.FontFamilyPaths is replaced by its key. Any failure is logged, and the caller
 * gets an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using log4net;
using Telerik.Windows.Documents.FormatProviders.Html;
using Telerik.Windows.Documents.FormatProviders.Xaml;

namespace WcfDataService.Code.Projects
{
    internal class RichTextHelper : ConverterTo50.IRichTextConverter
    {
        private static ILog _logger = LogManager.GetLogger(typeof(RichTextHelper));
        public string GetHtml(string richText)
        {
            // The thread's lambda captures this local and writes it. It stays empty if the input
            // is null or empty, or if the conversion throws.
            var result = string.Empty;
            if (string.IsNullOrEmpty(richText))
            {
                return result;
            }
            var thread = new Thread(() =>
            {
                try
                {
                    
                    // The replacements are applied one after another in dictionary enumeration
                    // order, each on the output of the previous one.
                    richText = FontFamilyHelper.FontFamilyPaths.Aggregate(richText,
                        (current, pair) => current.Replace(pair.Value, pair.Key));

                    var document = new XamlFormatProvider().Import(richText);
                    // The export gives a fragment rather than a full document, and styles are
                    // written inline with no separate style repository.
                    result = new HtmlFormatProvider()
                    {
                        ExportSettings = new HtmlExportSettings()
                        {
                            DocumentExportLevel = DocumentExportLevel.Fragment,
                            StylesExportMode = StylesExportMode.Inline,
                            StyleRepositoryExportMode = StyleRepositoryExportMode.DontExportStyles
                        }
                    }.Export(document);
                }
                catch (Exception exc)
                {
                    // The exception is swallowed here, so the caller cannot tell a failed
                    // conversion from empty input.
                    _logger.Error("Couldn't get html from rich text", exc);
                }
            })
            {
                // Because this is a background thread, it does not keep the process alive on
                // shutdown.
                IsBackground = true
            };
            // The apartment state has to be set before Start; setting it after the thread has
            // started throws.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks until the conversion ends, so the value of result read below is the
            // final one.
            thread.Join();

            return result;
        }

        private static class FontFamilyHelper
        {
            private static string GetValue(string key, Dictionary<string, string> dict)
            {
                string value;
                if (dict.TryGetValue(key, out value))
                    return value;
                return key;
            }
            public static readonly Dictionary<string, string> FontFamilyPaths = new Dictionary<string, string>();

            /// <summary>
            /// Static initializers run in textual order, so this inverse is built from
            /// FontFamilyPaths as it is during type initialization. ToDictionary throws if two keys
            /// share the same value.
            /// </summary>
            private static readonly Dictionary<string, string> InvertedFontFamilyPaths = FontFamilyPaths.ToDictionary(el => el.Value, el => el.Key);
        }
    }
}
