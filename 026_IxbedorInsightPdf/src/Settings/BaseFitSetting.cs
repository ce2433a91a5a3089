using System.Windows;

namespace Ixbedor.Insight.Pdf.Settings
{
    /// <summary>
    /// Параметры для fit_image и fit_textflow
    /// </summary>
    public class BaseFitSetting : IPdfLibSetting
    {
        /// <summary>
        /// Заданное число повторных попыток до возможного игнорирования ошибок вопмещения. BoxSize.
        /// </summary>
        public int? Rewind { get; set; }

        /// <summary>
        /// Надо ли проверять на переполнение. Если включена, то функция будет проверять переполнение TextFlow
        /// и сразу же возвращает его при первом обнаружении.
        /// </summary>
        public bool? Blind { get; set; }

        /// <summary>
        /// Вертикальное позиционирование
        /// </summary>
        public VerticalAlignment? VerticalAlign { get; set; }

        /// <summary>
        /// Метод фита
        /// </summary>
        public FitMethod? FitMethod { get; set; }

        /// <summary>
        /// Вмещать в matchbox
        /// </summary>
        public MatchBoxSetting MatchBox { get; set; }
    }
}
