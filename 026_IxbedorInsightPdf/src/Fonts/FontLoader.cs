/*
 * Scans a font directory for .woff files and turns each one PDFlib can open into a FontDescription
 * with family, weight-based bold and italic flags and the file bytes. GetFonts sets PDFlib's
 * search path and exception error policy, then returns a lazy sequence, so the fonts load only
 * when it is enumerated, which must happen before Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using PDFlib_dotnet;

namespace Ixbedor.Insight.Pdf.Fonts
{
    public class FontLoader : IDisposable
    {
        private readonly string _systemFontPath;
        private readonly PDFlib _pdf;

        public FontLoader(string systemFontPath)
        {
            _systemFontPath = systemFontPath;
            _pdf = new PDFlib();
        }

        public IEnumerable<FontDescription> GetFonts()
        {
            if (!Directory.Exists(_systemFontPath))
            {
                Logger.Error("Insight font path '{0}' not exists", _systemFontPath);
                return Enumerable.Empty<FontDescription>();
            }

            _pdf.option = "searchpath={{ " + _systemFontPath + " }}";
            _pdf.option = "errorpolicy=exception";

            return Directory.GetFiles(_systemFontPath, "*.woff")
                .Select(GetFontInfo)
                .Where(font => font != null);
        }

        private FontDescription GetFontInfo(string fileName)
        {
            try
            {
                var fontName = Path.GetFileNameWithoutExtension(fileName);
                // Loaded by file name without extension; the search path set in GetFonts lets
                // PDFlib find the file.
                var font = _pdf.load_font(fontName, "unicode", "");

                var familyName = _pdf.get_string((int)_pdf.info_font(font, "familyname", ""), "");
                // Drops every word equal to SC, so 'Example SC' becomes 'Example'.
                familyName = string.Join(" ", familyName.Split(' ').Where(s => s != "SC"));

                // Weight 700 counts as bold and 400 does not; a negative italic angle means
                // italic.
                var bold = _pdf.info_font(font, "weight", "") > 400;
                var italic = _pdf.info_font(font, "italicangle", "") < 0;

                _pdf.close_font(font);

                return new FontDescription(familyName, fontName, bold, italic, File.ReadAllBytes(fileName));
            }
            catch (PDFlibException ex)
            {
                // A file PDFlib rejects is logged and returned as null, which GetFonts filters
                // out.
                Logger.Error("FontLoader", ex);
            }

            return null;
        }

        public void Dispose()
        {
            _pdf?.Dispose();
        }
    }
}
