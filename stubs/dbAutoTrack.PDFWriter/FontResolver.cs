// Part of the dbAutoTrack PDFWriter stand-in: finds an installed font file for a family name
// (through fontconfig's fc-match, which substitutes missing families, else a DejaVu/Liberation
// file) and hands it to PDFsharp. Families are registered under a "dbat:" prefix so that another
// PDFsharp font resolver in the same process keeps its own names.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace dbAutoTrack.PDFWriter
{
    internal class FontResolver : IFontResolver
    {
        private const string Prefix = "dbat:";
        private static readonly object Lock = new object();
        private static FontResolver _instance;
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();

        public static string Family(string familyName)
        {
            lock (Lock)
            {
                if (_instance == null)
                {
                    _instance = new FontResolver();
                    if (GlobalFontSettings.FontResolver == null)
                        GlobalFontSettings.FontResolver = _instance;
                    else if (GlobalFontSettings.FallbackFontResolver == null)
                        GlobalFontSettings.FallbackFontResolver = _instance;
                }
            }
            return Prefix + familyName;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            if (!familyName.StartsWith(Prefix, StringComparison.Ordinal)) return null;
            var family = familyName.Substring(Prefix.Length);
            var style = (bold ? "bold" : "") + (italic ? (bold ? " " : "") + "italic" : "");
            var file = FindFile(family, style);
            if (file == null) return null;
            var face = Prefix + file;
            lock (Lock)
            {
                if (!_files.ContainsKey(face)) _files[face] = File.ReadAllBytes(file);
            }
            // fontconfig gave the styled face when it has one; otherwise PDFsharp simulates.
            var name = Path.GetFileNameWithoutExtension(file).ToLowerInvariant();
            return new FontResolverInfo(face, bold && !name.Contains("bold"), italic && !(name.Contains("italic") || name.Contains("oblique")));
        }

        public byte[] GetFont(string faceName)
        {
            lock (Lock) return _files.TryGetValue(faceName, out var data) ? data : null;
        }

        private static string FindFile(string family, string style)
        {
            try
            {
                var psi = new ProcessStartInfo("fc-match", $"-f \"%{{file}}\" \"{family.Replace("\"", "")}:{style}\"")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var p = Process.Start(psi))
                {
                    var file = p.StandardOutput.ReadToEnd().Trim();
                    p.WaitForExit(5000);
                    if (File.Exists(file) && (file.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".otf", StringComparison.OrdinalIgnoreCase)))
                        return file;
                }
            }
            catch (Exception)
            {
                // No fontconfig: fall back to a known file below.
            }

            var folders = new[] { "/usr/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) }.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f));
            var files = folders.SelectMany(f => Directory.EnumerateFiles(f, "*.ttf", SearchOption.AllDirectories)).ToList();
            return files.FirstOrDefault(f => Path.GetFileName(f).Equals("DejaVuSans.ttf", StringComparison.OrdinalIgnoreCase))
                   ?? files.FirstOrDefault(f => Path.GetFileName(f).StartsWith("LiberationSans-Regular", StringComparison.OrdinalIgnoreCase))
                   ?? files.FirstOrDefault(f => Path.GetFileName(f).Equals("arial.ttf", StringComparison.OrdinalIgnoreCase))
                   ?? files.FirstOrDefault();
        }
    }
}
