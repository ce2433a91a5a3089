/*
 * Extension methods on PDFlib for fitting text flows and images, loading images from memory and
 * reading matchbox rectangles. Option strings come from GetSettings, which reflects over a setting
 * object's public properties and writes each non-empty one as lowercase name={value}, recursing
 * into nested settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Text;
using System.Windows;
using IxbeDor.Insight.Common;
using PDFlib_dotnet;
using Ixbedor.Insight.Pdf.Settings.Formaters;

namespace Ixbedor.Insight.Pdf.Settings
{
    public static class PdfLibExtention
    {
        public static string FitTextFlow(this PDFlib pdf, int textFlow, Rect rect, TextFlowFitSetting setting)
        {
            var settings = setting.GetSettings();

            Logger.Debug("fit tf {0}, {2} - {1}", textFlow, settings, rect);

            // Passes the Rect's Left, Bottom and its Right, Top as the two corners and returns
            // PDFlib's result string.
            return pdf.fit_textflow(
                textFlow,
                rect.Left, rect.Bottom,
                rect.Right, rect.Top,
                settings);
        }

        public static void FitImage(this PDFlib pdf, int image, System.Windows.Point leftBottom, FitImageSetting setting)
        {
            pdf.fit_image(image, leftBottom.X, leftBottom.Y, setting.GetSettings());
        }

        public static int LoadImage(this PDFlib pdf, Image image, string imageType = "auto", string opt = "")
        {

            var converter = new ImageConverter();
            // ImageConverter gives the image's encoded bytes, which the byte overload loads,
            // detecting the format when imageType is auto.
            var data = ((byte[])converter.ConvertTo(image, typeof(byte[])));
            return LoadImage(pdf, data, imageType, opt);
        }

        public static int LoadImage(this PDFlib pdf, byte[] image, string imageType = "auto", string opt = "")
        {
            // Every load reuses the single virtual name /pvf/image. It is deleted once the load
            // has finished, whether or not it succeeded.
            pdf.create_pvf("/pvf/image", image, "");
            try
            {
                int imageId = pdf.load_image(imageType, "/pvf/image", opt);

                // A -1 from load_image becomes a PDFlibException carrying PDFlib's error message.
                if (imageId == -1)
                    throw new PDFlibException("Error: " + pdf.errmsg);

                return imageId;
            }
            finally
            {
                pdf.delete_pvf("/pvf/image");
            }
        }

        public static IEnumerable<MatchBox> GetMatchBoxes(this PDFlib pdf, string name)
        {
            // Index 0 with the count key gives the number of rectangles; the boxes are numbered
            // from 1 and read lazily as the sequence is enumerated.
            int numberOfMatchbox = (int)pdf.info_matchbox(name, 0, "count");

            for (int i = 1; i <= numberOfMatchbox; i++)
            {
                double x_pos = pdf.info_matchbox(name, i, "x1");
                double y_pos = pdf.info_matchbox(name, i, "y1");
                double width = pdf.info_matchbox(name, i, "width");
                double height = pdf.info_matchbox(name, i, "height");

                // For example, y1=700 and height=20 give Y=680.
                yield return new MatchBox(i, name, new Rect(x_pos, y_pos - height, width, height));
            }
        }

        public static string GetSettings(this IPdfLibSetting setting)
        {
            var properties = setting.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            var joiner = new StringBuilder();

            foreach (var prop in properties)
            {
                var value = prop.GetValue(setting);
                var formater = Formaters.SettingValueFormaters.GetFormater(prop);

                // A nested IPdfLibSetting such as MatchBox becomes its own option list in braces,
                // an IOptList supplies its own text, and anything else goes through the property's
                // formatter.
                var valueAsString = ((value as IPdfLibSetting)?.GetSettings())
                                    ?? ((value as IOptList)?.GetSettings())
                                    ?? formater.Format(value);

                // Null and empty values are skipped, so VerticalAlign=Center adds
                // verticalalign={Center} and a null one adds nothing.
                if (valueAsString.IsNotEmpty())
                {
                    joiner.Append($"{prop.Name.ToLower()}={{{valueAsString}}}");
                    joiner.Append(" ");
                }
            }

            return joiner.ToString();
        }

        public static string GetSettings(this IOptList setting)
        {
            return setting.GetSettings();
        }
    }
}
