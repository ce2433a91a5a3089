/*
 * Stands in for the snapshot service by drawing placeholder images instead of rendering real
 * content. Each snapshot method picks a size and a label and passes them to GetFakeImage.
 * GetFakeImage paints an antique-white rectangle with the label in black and hands the bitmap to
 * BitmapToBase64, so every snapshot result is a Base64-encoded PNG string. The load methods echo
 * one of their Guid arguments back and Unload does nothing, so no state is kept between calls.
 */
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Components;
using WcfDataService.Code.InsightService;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DataService;
using System;
using IxbeDor.Insight.DataDefs.Reports;

namespace WcfDataService.Code
{
    public class FakeSnapshotServer : ISnapshotService
    {
        public Guid LoadView(Guid projectId, Guid viewId, Guid bookmarkId, Guid sessionId, List<string> urlParameters, int viewWidth, 
                int viewHeight, bool disableSmoothing)
        {
            // Nothing is loaded; the view id itself is returned as the result.
            return viewId;
        }

        public string GetComponentSnapshot(Guid sessionId, Guid[] parentIds, BaseComponent component)
        {
            var coordinates = component.ComponentAppearance.Coordinates;
            // Casting to int truncates fractional sizes, so a width of 0.6 becomes 0, and
            // System.Drawing.Bitmap rejects a zero or negative size with an ArgumentException.
            var width = (int)coordinates.Width;
            var height = (int)coordinates.Height;
            var name = component.Name;

            return GetFakeImage(width, height, name);
        }

        private string GetFakeImage(int width, int height, string name)
        {
            using (var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.FillRectangle(System.Drawing.Brushes.AntiqueWhite, 0, 0, bitmap.Width, bitmap.Height);
                    // The y value is the top of the text, so the label starts at the vertical
                    // middle and hangs below it; for a height of 200 it starts at y = 100 on the
                    // left edge.
                    graphics.DrawString(name, System.Drawing.SystemFonts.DefaultFont, System.Drawing.Brushes.Black, 0, height / 2.0f);
                }

                // Encoding runs after the Graphics object is disposed, so the drawing is finished,
                // but still inside the bitmap's using block, so the bitmap is not yet disposed.
                return BitmapToBase64(bitmap);
            }
        }

        private string BitmapToBase64(System.Drawing.Bitmap bitmap)
        {
            using (var memoryStream = new System.IO.MemoryStream())
            {
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                // ToArray copies the whole stream whatever its current position, so no rewind is
                // needed after Save.
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public string GetGridChartSnapshot(Guid sessionId, Guid[] parentIds, Guid componentId, Guid seriesId, double[] values, int width, 
                int height, string color)
        {
            return GetFakeImage(width, height, componentId.ToString());
        }

        public string GetViewSnapshot(Guid sessionId)
        {
            return GetFakeImage(400, 600, "ViewSnapshot");
        }

        public void Unload(Guid sessionId)
        {
        }

        public Guid LoadStudio(Guid sessionId)
        {
            return sessionId;
        }

        public string GetDerivedFieldExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId, string sourceAlias, string fieldId)
        {
            return GetFakeImage(100, 200, "DerivedFieldExpressionSnapshot");
        }

        public string GetMetricExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId)
        {
            return GetFakeImage(100, 200, "MetricExpressionSnapshot");
        }

        public string GetProcessSchemeSnapshot(Guid sessionId, Guid projectId, Guid documentId)
        {
            return GetFakeImage(300, 200, "tProcessSchemeSnapshot");
        }
    }
}
