/*
 * Resolves a requested family and style to a PDFlib font handle and builds the text option string
 * for it. Font files come from FontLoader descriptions and from custom families converted here,
 * merged by family name, with installed system fonts as the last resort. LoadFont tries an exact
 * styled group, then the family's regular group with synthesized styling, then a system font, then
 * Tahoma. Group loading first copies font bytes into PDFlib virtual files, then loads the first
 * font with the rest as fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using PDFlib_dotnet;
using CustomFontFamily = IxbeDor.Insight.DataDefs.AuthenticationCore.FontFamily;

namespace Ixbedor.Insight.Pdf.Fonts
{
    public class FontManager
    {
        private const string DefaultFont = "Tahoma";
        private const string VirtualDir = "/pvf/fonts/";

        private readonly PDFlib _pdf;
        private readonly Dictionary<string, string> _systemFontNames;
        private readonly Dictionary<string, FontDescription[]> _insightFonts;
        /// <summary>
        /// Per requested font: the resolved handle and whether bold and italic must be faked in
        /// GetFontOptions.
        /// </summary>
        private readonly Dictionary<PdfFont, (bool IsFakeStyle, int FontId)> _loadedFonts = new Dictionary<PdfFont, (bool IsFakeStyle, int FontId)>();

        public FontManager(PDFlib pdf, IEnumerable<CustomFontFamily> customFonts, IEnumerable<FontDescription> insightFonts)
        {
            _pdf = pdf;
            // Insight fonts come first within each group, so for a family in both sources a
            // FontLoader file becomes the main font in LoadFontGroup.
            _insightFonts = insightFonts
                .Concat(GetFontsFromFamilies(customFonts))
                .GroupBy(f => f.FontFamily)
                .ToDictionary(g => g.Key, g => g.ToArray(), StringComparer.InvariantCultureIgnoreCase);

            // Maps any casing of an installed family name to its installed spelling, so
            // CorrectFontName turns 'tahoma' into 'Tahoma'.
            _systemFontNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var fontName in GetAllSystemFontsName())
                _systemFontNames[fontName] = fontName;
        }

        private static IEnumerable<FontDescription> GetFontsFromFamilies(IEnumerable<CustomFontFamily> customFonts)
        {
            // Each custom font is named by its Id and gets its CSS unicode-range converted to
            // PDFlib form.
            return customFonts.SelectMany(ff => ff.Fonts.Select(cf =>
            {
                var range = UnicodeRange.ToPdfRange(cf.UnicodeRange);
                return new FontDescription(ff.Name, cf.Id.ToString(), cf.IsBold, cf.IsItalic, cf.Data, range);
            }));
        }

        private static IEnumerable<string> GetAllSystemFontsName()
        {
            try
            {
                // If installed fonts cannot be listed, the failure is logged and only Insight and
                // custom fonts remain.
                return new InstalledFontCollection().Families.Select(f => f.Name);
            }
            catch (Exception ex)
            {
                Logger.Info(ex.Message);
                Logger.Debug(ex.ToString());
                return Enumerable.Empty<string>();
            }
        }

        private string CorrectFontName(string fontName)
        {
            return _systemFontNames.GetValueOrDefault(fontName, fontName);
        }

        private FontDescription[] FindInsightFonts(string fontFamily, FontStyle? fontStyle = null)
        {
            // Null means the family is unknown; an empty array means it exists but has no file of
            // this style.
            if (!_insightFonts.TryGetValue(fontFamily, out var fonts))
                return null;

            if (!fontStyle.HasValue)
                return fonts.Where(f => !f.Bold && !f.Italic).ToArray();

            var style = fontStyle.Value;
            var bold = style.HasFlag(FontStyle.Bold);
            var italic = style.HasFlag(FontStyle.Italic);

            // Only bold and italic are compared; underline and strikeout are applied later as
            // options.
            return fonts.Where(f => f.Bold == bold && f.Italic == italic).ToArray();
        }

        private IEnumerable<(bool IsFakeStyle, int FontId)> LoadFontImpl(string fontFamily, FontStyle fontStyle)
        {
            // Candidates are yielded lazily, so a later source is loaded only if an earlier one is
            // missing or failed. Only the exact-style group needs no faking.
            var insightFonts = FindInsightFonts(fontFamily, fontStyle);
            Logger.Trace($"{nameof(LoadFontImpl)} '{fontFamily}, {fontStyle}': find with styles {insightFonts?.Length ?? 0}");
            if (insightFonts != null && insightFonts.Length != 0)
                yield return (false, LoadFontGroup(insightFonts));

            insightFonts = FindInsightFonts(fontFamily);
            Logger.Trace($"{nameof(LoadFontImpl)} '{fontFamily}, {fontStyle}': find without styles {insightFonts?.Length ?? 0}");
            if (insightFonts != null && insightFonts.Length != 0)
                yield return (true, LoadFontGroup(insightFonts));

            fontFamily = CorrectFontName(fontFamily);
            var systemFont = _pdf.load_font(fontFamily, "unicode", "errorpolicy=return");
            Logger.Trace($"{nameof(LoadFontImpl)} '{fontFamily}, {fontStyle}': load system  res={systemFont}");
            if (systemFont >= 0)
                yield return (true, systemFont);
        }

        private (bool IsFakeStyle, int FontId) LoadFont(PdfFont pdfFont, bool canDefault = true)
        {
            (bool IsFakeStyle, int FontId) loaded = _loadedFonts.GetOrAdd(pdfFont, loadingFont =>
            {
                // The first candidate with a valid id wins; a group load returning -1 is skipped.
                foreach (var font in LoadFontImpl(loadingFont.FontFamily, loadingFont.FontStyle).Where(font => font.FontId >= 0))
                    return font;

                return (false, -1);
            });

            if (loaded.FontId >= 0)
                return loaded;

            var fontStyle = pdfFont.FontStyle;
            var fontFamily = pdfFont.FontFamily;

            // The fallback call passes canDefault=false, so a missing Tahoma throws instead of
            // recursing forever.
            if (canDefault)
                return LoadDefaultFont(fontFamily, fontStyle);

            throw new InvalidOperationException($"Can not load font '{fontFamily}, {fontStyle}'");
        }

        private (bool IsFakeStyle, int FontId) LoadDefaultFont(string fontFamily, FontStyle fontStyle)
        {
            try
            {
                return LoadFont(new PdfFont(DefaultFont), false);
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error(nameof(LoadDefaultFont), ex);
                Logger.Info($"Error: Can not load font '{fontFamily}, {fontStyle}'");
                // Rethrown naming the originally requested family and style rather than Tahoma.
                throw new InvalidOperationException($"Can not load default font '{fontFamily}, {fontStyle}'");
            }
        }

        private int LoadFontGroup(FontDescription[] insightFonts)
        {
            // Must run before load_font so each FileName resolves to a virtual font file.
            PreloadFontData(insightFonts);

            // Each further description becomes a fallback, limited by forcechars to its range:
            // main A plus B with range U+0400-U+04FF gives fallbackfonts={ {fontname={B}
            // encoding=unicode forcechars={U+0400-U+04FF}} } errorpolicy=return.
            var mainFont = insightFonts[0];
            var fallbackFonts = new StringBuilder();

            foreach (var font in insightFonts.Skip(1))
            {
                var forceChars = string.IsNullOrWhiteSpace(font.UnicodeRange) ? "" : $"forcechars={{{font.UnicodeRange}}}";
                fallbackFonts.Append($" {{fontname={{{font.FileName}}} encoding=unicode {forceChars}}} ");
            }

            var optList = $"fallbackfonts={{{fallbackFonts}}} errorpolicy=return";
            Logger.Debug($"{nameof(LoadFontGroup)}: {mainFont.FileName} optlist={optList}");

            var fontId = _pdf.load_font(mainFont.FileName, "unicode", optList);
            // The -1 goes back to LoadFontImpl, which then tries the next source.
            if (fontId == -1)
                Logger.Error($"{nameof(LoadFontGroup)}-{mainFont.FileName}: {_pdf.errnum}-{_pdf.errmsg}");

            return fontId;
        }

        private void PreloadFontData(FontDescription[] insightFonts)
        {
            foreach (var font in insightFonts)
            {
                // Fonts without bytes get no virtual file and are left for PDFlib to find by name.
                if (font.FontData == null || font.FontData.Length == 0)
                    continue;

                var virtualPath = VirtualDir + font.FileName;
                // The exists check stops the same virtual file being created twice when groups
                // share a font.
                if ((int)_pdf.info_pvf(virtualPath, "exists") != 1)
                {
                    _pdf.create_pvf(virtualPath, font.FontData, "");
                    // FontOutline makes PDFlib read the font named FileName from that virtual
                    // file.
                    _pdf.option = $"FontOutline={{{font.FileName}={virtualPath}}}";
                }
            }
        }

        public int GetFontId(PdfFont pdfFont)
        {
            return LoadFont(pdfFont).FontId;
        }

        public string GetFontOptions(PdfFont pdfFont, double fontSize)
        {
            var (isFakeStyle, fontId) = LoadFont(pdfFont);
            var fontStyle = pdfFont.FontStyle;

            var options = new StringBuilder();
            options.Append(" font=").Append(fontId);
            // Invariant culture keeps a decimal point, so 10.5 is written as 10.5 on any locale.
            options.Append(" fontsize ={").Append(fontSize.ToString(CultureInfo.InvariantCulture)).Append("} ");

            // Bold|Italic served by a regular group or system font adds fakebold=true
            // italicangle=-12; an exact styled group adds neither.
            if (isFakeStyle)
            {
                options.Append(" fakebold=").Append(fontStyle.HasFlag(FontStyle.Bold).ToString().ToLower());
                options.Append(" italicangle=").Append(fontStyle.HasFlag(FontStyle.Italic) ? -12 : 0);
            }

            options.Append(" strikeout=").Append(fontStyle.HasFlag(FontStyle.Strikeout).ToString().ToLower());
            options.Append(" underline=").Append(fontStyle.HasFlag(FontStyle.Underline).ToString().ToLower());

            return options.ToString();
        }
    }
}
