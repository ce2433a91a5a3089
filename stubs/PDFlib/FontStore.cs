// Part of the PDFlib stand-in: the fonts PDFlib loads (from virtual files, search paths or the
// installed system fonts), handed to PDFsharp through one process-wide font resolver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace PDFlib_dotnet
{
    internal class FontStore : IFontResolver
    {
        /// <summary>
        /// Family names that stand for any installed sans-serif face when the named one is not
        /// installed, as font configuration on Linux substitutes missing families.
        /// </summary>
        private static readonly string[] SubstituteFamilies = { "DejaVu Sans", "Liberation Sans", "Arial", "FreeSans", "Noto Sans" };

        private static readonly string[] SystemFontFolders =
        {
            "/usr/share/fonts", "/usr/local/share/fonts",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) ?? "", ".fonts"),
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts) ?? ""
        };

        public static readonly FontStore Instance = new FontStore();

        private readonly object _lock = new object();
        private readonly Dictionary<string, FontFile> _faces = new Dictionary<string, FontFile>();
        private readonly Dictionary<string, string> _faceByKey = new Dictionary<string, string>();
        private List<(string Path, FontFile Font)> _systemFonts;

        private FontStore()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = this;
            else if (GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = this;
        }

        /// <summary>
        /// Registers a font's bytes under a face name of its own; the same key gives the same face.
        /// </summary>
        public string Register(string key, FontFile font)
        {
            lock (_lock)
            {
                if (_faceByKey.TryGetValue(key, out var existing)) return existing;
                var face = "pdflib-face-" + _faces.Count;
                _faces[face] = font;
                _faceByKey[key] = face;
                return face;
            }
        }

        public FontFile GetFace(string face)
        {
            lock (_lock) return _faces.TryGetValue(face, out var f) ? f : null;
        }

        /// <summary>
        /// Finds an installed font of that family (regular face first); null when none is installed.
        /// </summary>
        public (string Path, FontFile Font) FindSystemFont(string family, bool substitute)
        {
            var fonts = SystemFonts();
            var match = fonts.Where(f => f.Font.FamilyName.Equals(family, StringComparison.OrdinalIgnoreCase)
                                         || Path.GetFileNameWithoutExtension(f.Path).Equals(family, StringComparison.OrdinalIgnoreCase))
                             .OrderBy(f => (f.Font.IsBold ? 1 : 0) + (f.Font.IsItalic ? 1 : 0))
                             .ThenBy(f => Math.Abs(f.Font.Weight - 400))
                             .FirstOrDefault();
            if (match.Font != null || !substitute) return match;

            foreach (var name in SubstituteFamilies)
            {
                match = FindSystemFont(name, false);
                if (match.Font != null) return match;
            }
            return fonts.FirstOrDefault();
        }

        private List<(string Path, FontFile Font)> SystemFonts()
        {
            lock (_lock)
            {
                if (_systemFonts != null) return _systemFonts;
                _systemFonts = new List<(string, FontFile)>();
                foreach (var folder in SystemFontFolders.Where(f => f.Length > 0 && Directory.Exists(f)))
                {
                    foreach (var file in Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories)
                                                  .Where(f => f.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".otf", StringComparison.OrdinalIgnoreCase))
                                                  .OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var font = FontFile.Read(File.ReadAllBytes(file));
                        if (font != null) _systemFonts.Add((file, font));
                    }
                }
                return _systemFonts;
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var face = GetFace(familyName);
            if (face == null) return null;
            return new FontResolverInfo(familyName, bold && !face.IsBold, italic && !face.IsItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return GetFace(faceName)?.Data;
        }
    }
}
