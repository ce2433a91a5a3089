/*
 * Classifies file paths by extension against the entries of OpenDialogFilter. Its
 * description|pattern pairs are numbered from 1 in order: text, Excel, XML, all files. Extension
 * matching ignores case, and any path without a known extension falls back to the all-files index.
 */
using System.Collections.Generic;
using System.IO;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public static class BrowseHelper
    {
        public const string OpenDialogFilter =
            "Text Documents (*.txt; *.csv)|*.txt;*.csv|Microsoft Excel Workbooks (*.xlsx; *.xls)|*.xlsx;*.xls|Xml Files (*.xml)|*.xml|All Files (*.*)|*.*";

        /// <summary>
        /// The initializer can use the index constants declared below because const values are
        /// fixed at compile time.
        /// </summary>
        private static readonly IDictionary<string, int> FilterExtensions = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase)
        {
            // Text filter.
            { ".txt", TextFilterIndex },
            { ".csv", TextFilterIndex },
            // Excel filter.
            { ".xlsx", ExcelFilterIndex },
            { ".xls", ExcelFilterIndex },
            // XML filter.
            { ".xml", XmlFilterIndex }
        };

        public const int TextFilterIndex = 1;
        public const int ExcelFilterIndex = 2;

        public const int XmlFilterIndex = 3;

        public const int AllFilterIndex = 4;

        /// <summary>
        /// For "report.XLSX" the extension .XLSX matches despite its case and gives 2; for "notes"
        /// or null the result is 4.
        /// </summary>
        public static int GetFilterIndex(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                string extension = Path.GetExtension(path);
                int result;
                if (!string.IsNullOrEmpty(extension)
                    && FilterExtensions.TryGetValue(extension, out result))
                {
                    return result;
                }
            }

            return AllFilterIndex;
        }
        public static bool IsExcelFile(string path)
        {
            return GetFilterIndex(path) == ExcelFilterIndex;
        }

        public static bool IsXmlFile(string path)
        {
            return GetFilterIndex(path) == XmlFilterIndex;
        }
    }
}
