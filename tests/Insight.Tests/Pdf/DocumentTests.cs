/*
 * Builds small PDFs with the document API and checks what comes out through external tools. Each
 * test creates a Document with empty custom and built-in font lists, adds pages and draws text, a
 * table or images on them, then calls Generate for the bytes. PdfToText writes those bytes to a
 * temp file and reads the laid-out text back through the pdftotext command, so page breaks and
 * drawn words can be asserted. The image-cell test also lists the drawn images through pdfimages.
 * The long-table test calls Continue only after a drawn piece reports that it is unfinished and a
 * new page has been added.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Ixbedor.Insight.Pdf;
using Ixbedor.Insight.Pdf.Fonts;
using Xunit;

namespace Insight.Tests.Pdf
{
    /// <summary>
    /// Every test disposes its Document through using and keeps only the bytes from Generate, which
    /// are then checked outside the document.
    /// </summary>
    public class DocumentTests
    {
        [Fact]
        public void ATableTooLongForOnePageGoesOnUnderItsHeaderOnTheNextPage()
        {
            byte[] pdf;
            // Both font lists are empty, so no custom families or extra font descriptions are
            // passed in; every test here uses the same options.
            using (var document = new Document(new DocumentOptions { CustomFonts = new FontFamily[0], InsightFonts = new FontDescription[0] }))
            {
                var page = document.Pages.AddPage(595, 842);
                // The title sits at y 40, above the table area that starts at y 80, so its text
                // must appear on the first page.
                page.Graphics.DrawTextBox(new Rect(40, 40, 500, 30), "Sales by region", new PdfTextStyle(new PdfFont("Arial"), 14, new PdfColor(0, 0, 0)));
                var style = new TableStyle(new PdfFont("Arial"), 10, new PdfColor(0, 0, 0));
                var table = page.Graphics.CreateTable(style);
                table.Columns.AddRange(new double[] { 200, 200 });
                // The true argument marks this row as the header; the test later expects Region
                // and Amount on the first line of page two, so the header must be drawn again
                // after the break.
                var header = table.Rows.NewRow(style, true);
                header.Cells.Add("Region", 1);
                header.Cells.Add("Amount", 1);
                // Eighty rows are more than the 700-high area holds, so the table runs onto a
                // second page; the last row reads Region 80 with 800, from 80 * 10.
                for (int i = 1; i <= 80; i++)
                {
                    var row = table.Rows.NewRow();
                    row.Cells.Add("Region " + i, 1);
                    row.Cells.Add((i * 10).ToString(), 1);
                }
                // A piece that is not finished means rows are left over, so a page is added and
                // Continue draws the rest in the area starting at y 40 and 760 high, which the
                // test expects on the new page.
                foreach (var piece in table.Draw(new Rect(40, 80, 400, 700)))
                    if (!piece.IsFinished)
                    {
                        document.Pages.AddPage(595, 842);
                        table.Continue(new Rect(40, 40, 400, 760));
                    }
                // The bookmark points at the first page; it is generated with the document but not
                // asserted.
                document.Bookmarks.Add(new Bookmark("Sales", page));
                pdf = document.Generate();
            }

            // pdftotext separates pages with a form feed, so splitting on '\f' gives one string
            // per page.
            var pages = PdfToText(pdf).Split('\f');
            Assert.Contains("Sales by region", pages[0]);
            // The trailing space matches row 1 only: "Region 10" also contains "Region 1", but it
            // is followed by "0", not a space.
            Assert.Contains("Region 1 ", pages[0]);
            Assert.DoesNotContain("Region 80", pages[0]);
            // The first non-blank line of page two must hold both header titles, which shows that
            // the header came before the remaining rows.
            Assert.Contains("Region", pages[1].TrimStart().Split('\n')[0]);
            Assert.Contains("Amount", pages[1].TrimStart().Split('\n')[0]);
            Assert.Contains("Region 80", pages[1]);
            Assert.Contains("800", pages[1]);
        }

        [Fact]
        public void APaddedTextBoxOfMeasuredHeightShowsAllItsLines()
        {
            byte[] pdf;
            using (var document = new Document(new DocumentOptions { CustomFonts = new FontFamily[0], InsightFonts = new FontDescription[0] }))
            {
                var page = document.Pages.AddPage(595, 842);
                var words = new System.Text.StringBuilder();
                // Forty numbered words plus a final marker make a run long enough to wrap;
                // LastWord is the one asserted because it ends up on the last line.
                for (int i = 1; i <= 40; i++)
                    words.Append("word").Append(i).Append(' ');
                words.Append("LastWord");
                // Height 0: the box takes the height its text needs.
                var area = page.Graphics.CreateTextArea(300);
                // A padding of 40 narrows the room for text inside the 300 width, so the words
                // wrap onto more lines; the test passes only if the measured height still includes
                // the last one.
                area.Padding = new Padding(40);
                area.AddContent(words.ToString(), new PdfTextStyle(new PdfFont("Arial"), 12, new PdfColor(0, 0, 0)));
                area.Draw(40, 40);
                pdf = document.Generate();
            }

            Assert.Contains("LastWord", PdfToText(pdf));
        }

        [Fact]
        public void AnImageThatCannotBeReadDoesNotStopTheNextImage()
        {
            byte[] png;
            // A real 4 by 4 bitmap, saved as PNG through System.Drawing, is the image that must
            // still be drawn after the failed one.
            using (var bitmap = new System.Drawing.Bitmap(4, 4))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }

            using (var document = new Document(new DocumentOptions { CustomFonts = new FontFamily[0], InsightFonts = new FontDescription[0] }))
            {
                var page = document.Pages.AddPage(595, 842);
                // Three arbitrary bytes are not an image, so the call must throw; the same page is
                // then reused to show that the failure left it usable.
                Assert.ThrowsAny<System.Exception>(() => page.Graphics.DrawImage(new byte[] { 1, 2, 3 }, 40, 40, 100, 100, PictureAlignment.TopLeft, SizeMode.Stretch));

                page.Graphics.DrawImage(png, 40, 200, 100, 100, PictureAlignment.TopLeft, SizeMode.Stretch);
                // The valid PNG goes at y 200, below the failed box, and Generate must still
                // return a non-empty array.
                Assert.NotEmpty(document.Generate());
            }
        }

        /// <summary>
        /// Runs pdftotext with -layout on a temp copy of the bytes; "-" as the output name sends
        /// the text to standard output. That output is read to the end before WaitForExit, so the
        /// process is not left waiting on a full pipe.
        /// </summary>
        private static string PdfToText(byte[] pdf)
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, pdf);
            using (var process = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + file + "\" -") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                File.Delete(file);
                return text;
            }
        }

        [Fact]
        public void AnImageCellThatStartsATableIsDrawnWithTheTable()
        {
            byte[] pdf;
            using (var bitmap = new System.Drawing.Bitmap(40, 20))
            using (var document = new Document(new DocumentOptions { CustomFonts = new FontFamily[0], InsightFonts = new FontDescription[0] }))
            {
                var page = document.Pages.AddPage(595, 842);
                var style = new TableStyle(new PdfFont("Arial"), 10, new PdfColor(0, 0, 0));
                var table = page.Graphics.CreateTable(style);
                table.Columns.AddRange(new double[] { 200, 200 });
                var row = table.Rows.NewRow();
                // The image cell is the first cell of the only row, which is the case under test;
                // the text of the second cell, Logo, is checked afterwards.
                row.Cells.Add(bitmap, style);
                row.Cells.Add("Logo", 1);
                // The loop body is empty: enumerating the pieces is what draws them. The single
                // row is expected to fit, so no Continue is called.
                foreach (var piece in table.Draw(new Rect(40, 40, 400, 700))) { }
                pdf = document.Generate();
            }

            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, pdf);
            // pdfimages -list prints a header and then one line per image; a line whose type is
            // image shows that the bitmap was written.
            using (var process = Process.Start(new ProcessStartInfo("pdfimages", "-list \"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Under the header, a line per image drawn, of type "image".
                Assert.Contains(" image ", process.StandardOutput.ReadToEnd());
                process.WaitForExit();
            }
            File.Delete(file);
            // The text check reuses PdfToText after the listing's temp file has been deleted.
            Assert.Contains("Logo", PdfToText(pdf));
        }
    }
}
