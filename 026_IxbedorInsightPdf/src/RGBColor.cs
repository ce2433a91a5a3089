/*
 * Immutable RGB color value that compares by its three channels and renders itself as an "rgb"
 * settings string; WPF colors convert implicitly, dropping alpha.
 */
using System;
using System.Linq;
using Ixbedor.Insight.Pdf.Settings;

namespace Ixbedor.Insight.Pdf {
    public struct RGBColor : IEquatable<RGBColor>, IOptList {
        public int R { get; }
        public int G { get; }
        public int B { get; }
        public RGBColor(int r, int g, int b) {
            R = r;
            G = g;
            B = b;
        }
        public bool Equals(RGBColor other) {
            return R == other.R && G == other.G && B == other.B;
        }
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            return obj is RGBColor && Equals((RGBColor) obj);
        }
        public override int GetHashCode() {
            // Multiply-by-397 and XOR mixing, e.g. (1,2,3): (397^2)*397^3 = 399*397^3 = 158400.
            return (R * 397 ^ G) * 397 ^ B;
        }
        public string GetSettings() {
            if(this == Empty) {
                return "";
            }
            // Channels are scaled to 0–1 and printed with invariant culture, e.g. (255,0,51) gives
            // "rgb 1 0 0.2".
            var rgb = new[] { R, G, B }.Select(r => r / 255d).Select(d => d.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            return "rgb "+string.Join(" ", rgb);
        }
        public static bool operator ==(RGBColor l, RGBColor r) {
            return l.Equals(r);
        }
        public static bool operator !=(RGBColor l, RGBColor r) {
            return !l.Equals(r);
        }
        public static implicit operator RGBColor(System.Windows.Media.Color color) {
            return new RGBColor(color.R, color.G, color.B);
        }
        /// <summary>
        /// Sentinel that GetSettings renders as an empty string.
        /// </summary>
        public static RGBColor Empty = new RGBColor(-1, -1, -1);
    }
}
