namespace Ixbedor.Insight.Pdf.Settings
{
    /// <summary>
    /// Параметры matchbox на странице
    /// </summary>
    public class MatchBoxSetting : IPdfLibSetting
    {
        /// <summary>
        /// Имя matchbox
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Ширина прямоугольника matchbox. Может быть задан вычисляемым значением
        /// </summary>
        public string BoxWidth { get; set; }

        /// <summary>
        /// Высота прямоугольника matchbox. Может быть задан вычисляемым значением
        /// </summary>
        public string BoxHeight { get; set; }

        /// <summary>
        /// Радиус округления
        /// </summary>
        public double? Round { get; set; }

        /// <summary>
        /// Толщина обводки
        /// </summary>
        public double? BorderWidth { get; set; }

        /// <summary>
        /// Заливка
        /// </summary>
        public PdfColor FillColor { get; set; } = PdfColor.Empty;

        /// <summary>
        /// Цвет обводки
        /// </summary>
        public PdfColor StrokeColor { get; set; } = PdfColor.Empty;

        /// <summary>
        /// Отступы matchbox от текста
        /// </summary>
        public double? OffsetLeft { get; set; }

        /// <summary>
        /// The same offset setting for the top edge as OffsetLeft.
        /// </summary>
        public double? OffsetTop { get; set; }

        public double? OffsetBottom { get; set; }

        public double? OffsetRight { get; set; }

        /// <summary>
        /// Концы линий
        /// </summary>
        public string Linecap { get; set; }
    }
}
