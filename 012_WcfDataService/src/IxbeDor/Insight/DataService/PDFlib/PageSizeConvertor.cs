/*
 * Converts report page sizes and orientations into dimensions. The table holds sizes in points
 * (1/72 inch), width first. An unknown size falls back to A4, Landscape swaps width and height,
 * and pixel sizes scale the points by the requested DPI over 72.
 */
using System.Collections.Generic;
using System.Windows;
using IxbeDor.Insight.DataDefs.Reports;

namespace IxbeDor.Insight.DataService.PDFlib
{
    public static class PageSizeConvertor
    {
        private static readonly Dictionary<EPageSize, Size> PageSizesInPoint = new Dictionary<EPageSize, Size>
        {
            {EPageSize.A0, new Size(2380, 3368)},
            {EPageSize.A1, new Size(1684, 2380)},
            {EPageSize.A2, new Size(1190, 1684)},
            {EPageSize.A3, new Size(842, 1190)},
            {EPageSize.A4, new Size(595, 842)},
            {EPageSize.A5, new Size(421, 595)},
            {EPageSize.B4, new Size(729, 1032)},
            {EPageSize.B5, new Size(501, 709)},
            {EPageSize.Executive, new Size(540, 720)},
            {EPageSize.Folio, new Size(612, 936)},
            {EPageSize.Ledger, new Size(1224, 792)},
            {EPageSize.Legal, new Size(612, 1008)},
            {EPageSize.Letter, new Size(612, 792)},
            {EPageSize.Quarto, new Size(610, 780)},
            {EPageSize.Size10x14, new Size(702, 1008)},
            {EPageSize.Statement, new Size(396, 612)},
            {EPageSize.Tabloid, new Size(792, 1224)},
        };

        public static Size GetPageSize(EPageSize pageSize)
        {
            Size size;
            // Sizes missing from the table recurse once with A4, which the table contains.
            return PageSizesInPoint.TryGetValue(pageSize, out size) ? size : GetPageSize(EPageSize.A4);
        }

        public static Size GetPageSize(EPageSize pageSize, EPageOrientation pageOrientation)
        {
            var size = GetPageSize(pageSize);
            return pageOrientation == EPageOrientation.Landscape ? new Size(size.Height, size.Width) : size;
        }

        public static Size GetSizeInPixel(EPageSize pageSize, EPageOrientation pageOrientation, double dpi = 96d)
        {
            // Example: A4 portrait at the default 96 DPI scales by 96/72, about 1.333, giving
            // roughly 793 by 1123 pixels.
            var pdfDpi = dpi / 72d;
            var size = GetPageSize(pageSize, pageOrientation);
            // Size is a struct, so scaling this copy leaves the table entry unchanged.
            size.Width *= pdfDpi;
            size.Height *= pdfDpi;
            return size;
        }
    }
}
