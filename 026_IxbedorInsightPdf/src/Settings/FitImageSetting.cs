using System.Windows;

namespace Ixbedor.Insight.Pdf.Settings
{
    /// <summary>
    /// Параметры для fit_image
    /// </summary>
    public class FitImageSetting : BaseFitSetting
    {
        /// <summary>
        /// Обасть для вписывания
        /// </summary>
        public Size? BoxSize { get; set; }

        /// <summary>
        /// Надо ли показывать рамку вокруг картинки
        /// </summary>
        public bool? ShowBorder { get; set; }

        /// <summary>
        /// <see cref="PictureAlignment" />
        /// </summary>
        public string Position { get; set; }
    }
}
