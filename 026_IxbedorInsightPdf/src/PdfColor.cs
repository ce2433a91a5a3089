/*
 * Holds an RGB colour as three integer channels and turns it into PDFlib colour option text.
 * Empty, with every channel set to -1, marks "no colour": GetSettings renders it as none, and
 * PdfGraphics.SetColor treats it as "leave the current colour unchanged". Equality compares all
 * three channels, and the == and != operators route through Equals.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using Ixbedor.Insight.Pdf.Settings;

namespace Ixbedor.Insight.Pdf
{
    public struct PdfColor: IEquatable<PdfColor>, IOptList
    {
        public int R { get;}
        public int G {get;}
        public int B {get;}
        public static PdfColor Empty = new PdfColor(-1,-1,-1);

        public PdfColor(int r, int g, int b)
        {
            this.R = r;
            this.G = g;
            this.B = b;
        }
        public bool Equals(PdfColor other)
        {
            return this.R == other.R && this.G == other.G && this.B == other.B;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is PdfColor && Equals((PdfColor) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = this.R;
                hashCode = (hashCode*397) ^ this.G;
                hashCode = (hashCode*397) ^ this.B;
                return hashCode;
            }
        }

        public string GetSettings()
        {
            if (this == Empty)
                return "none";

            // Each channel is scaled into the range 0 to 1 and printed with invariant culture, so
            // the decimal point is always a dot; e.g. (255, 0, 51) gives "rgb 1 0 0.2".
            var parts = new[] {R, G, B}.Select(r => r / 255.0)
                .Select(d => d.ToString(NumberFormatInfo.InvariantInfo));
            return $"rgb " + string.Join(" ", parts);
        }

        public static bool operator ==(PdfColor l, PdfColor r)
        {
            return l.Equals(r);
        }

        public static bool operator !=(PdfColor l, PdfColor r)
        {
            return !l.Equals(r);
        }

        /// <summary>
        /// Only R, G and B are copied, so the alpha channel of the WPF colour is dropped.
        /// </summary>
        public static implicit operator PdfColor(Color color)
        {
            return new PdfColor(color.R, color.G, color.B);
        }

    }
}
