// Part of the PDFlib stand-in: reads what PDFlib reports about a font file (family name, weight,
// italic angle) from its TrueType/OpenType tables, and unpacks WOFF files to plain sfnt data.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PDFlib_dotnet
{
    internal class FontFile
    {
        public byte[] Data { get; private set; }
        public string FamilyName { get; private set; } = "";
        public string SubfamilyName { get; private set; } = "";
        public int Weight { get; private set; } = 400;
        public double ItalicAngle { get; private set; }

        public bool IsBold => Weight > 400 || SubfamilyName.IndexOf("bold", StringComparison.OrdinalIgnoreCase) >= 0;
        public bool IsItalic => ItalicAngle < 0 || SubfamilyName.IndexOf("italic", StringComparison.OrdinalIgnoreCase) >= 0
                                               || SubfamilyName.IndexOf("oblique", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Returns null when the data is no TrueType, OpenType or WOFF font.
        /// </summary>
        public static FontFile Read(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 12) return null;
                if (Tag(data, 0) == "wOFF") data = UnpackWoff(data);
                uint version = U32(data, 0);
                if (version != 0x00010000 && Tag(data, 0) != "OTTO" && Tag(data, 0) != "true") return null;

                var font = new FontFile { Data = data };
                int numTables = U16(data, 4);
                for (int t = 0; t < numTables; t++)
                {
                    int rec = 12 + 16 * t;
                    string tag = Tag(data, rec);
                    int offset = (int)U32(data, rec + 8);
                    if (tag == "name") font.ReadNames(offset);
                    else if (tag == "OS/2") font.Weight = U16(data, offset + 4);
                    else if (tag == "post") font.ItalicAngle = (int)U32(data, offset + 4) / 65536.0;
                }
                return font;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void ReadNames(int offset)
        {
            int count = U16(Data, offset + 2);
            int strings = offset + U16(Data, offset + 4);
            string family = null, typoFamily = null, sub = null, typoSub = null;
            for (int i = 0; i < count; i++)
            {
                int r = offset + 6 + 12 * i;
                int platform = U16(Data, r), nameId = U16(Data, r + 6), len = U16(Data, r + 8), off = U16(Data, r + 10);
                string text;
                if (platform == 3 || platform == 0) text = Encoding.BigEndianUnicode.GetString(Data, strings + off, len);
                else if (platform == 1) text = Encoding.ASCII.GetString(Data, strings + off, len);
                else continue;
                // Windows/Unicode names win over Macintosh ones.
                bool better = platform != 1;
                if (nameId == 1 && (family == null || better)) family = text;
                if (nameId == 2 && (sub == null || better)) sub = text;
                if (nameId == 16 && (typoFamily == null || better)) typoFamily = text;
                if (nameId == 17 && (typoSub == null || better)) typoSub = text;
            }
            FamilyName = typoFamily ?? family ?? "";
            SubfamilyName = typoSub ?? sub ?? "";
        }

        /// <summary>
        /// WOFF 1.0: the same tables as the sfnt, each zlib-compressed when smaller that way.
        /// </summary>
        private static byte[] UnpackWoff(byte[] woff)
        {
            int numTables = U16(woff, 12);
            var tables = new byte[numTables][];
            var tags = new string[numTables];
            var checksums = new uint[numTables];
            for (int t = 0; t < numTables; t++)
            {
                int rec = 44 + 20 * t;
                tags[t] = Tag(woff, rec);
                int offset = (int)U32(woff, rec + 4), compLength = (int)U32(woff, rec + 8), origLength = (int)U32(woff, rec + 12);
                checksums[t] = U32(woff, rec + 16);
                var table = new byte[origLength];
                if (compLength < origLength)
                {
                    // Skip the two-byte zlib header; the rest is a raw deflate stream.
                    using (var z = new DeflateStream(new MemoryStream(woff, offset + 2, compLength - 2), CompressionMode.Decompress))
                    {
                        int read = 0, n;
                        while (read < origLength && (n = z.Read(table, read, origLength - read)) > 0) read += n;
                    }
                }
                else
                {
                    Array.Copy(woff, offset, table, 0, origLength);
                }
                tables[t] = table;
            }

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            WriteU32(w, U32(woff, 4));
            WriteU16(w, numTables);
            int pow = 1, log = 0;
            while (pow * 2 <= numTables) { pow *= 2; log++; }
            WriteU16(w, pow * 16);
            WriteU16(w, log);
            WriteU16(w, numTables * 16 - pow * 16);
            int dataOffset = 12 + 16 * numTables;
            for (int t = 0; t < numTables; t++)
            {
                w.Write(Encoding.ASCII.GetBytes(tags[t]));
                WriteU32(w, checksums[t]);
                WriteU32(w, (uint)dataOffset);
                WriteU32(w, (uint)tables[t].Length);
                dataOffset += (tables[t].Length + 3) & ~3;
            }
            foreach (var table in tables)
            {
                w.Write(table);
                for (int pad = table.Length; (pad & 3) != 0; pad++) w.Write((byte)0);
            }
            w.Flush();
            return ms.ToArray();
        }

        private static string Tag(byte[] d, int o) => Encoding.ASCII.GetString(d, o, 4);
        private static int U16(byte[] d, int o) => (d[o] << 8) | d[o + 1];
        private static uint U32(byte[] d, int o) => (uint)((d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]);
        private static void WriteU16(BinaryWriter w, int v) { w.Write((byte)(v >> 8)); w.Write((byte)v); }
        private static void WriteU32(BinaryWriter w, uint v) { w.Write((byte)(v >> 24)); w.Write((byte)(v >> 16)); w.Write((byte)(v >> 8)); w.Write((byte)v); }
    }
}
