namespace Ixbedor.Insight.Pdf.Settings
{
    /// <summary>
    /// Параметры ширины колонки
    /// </summary>
    public class ColumnWidth
    {
        /// <summary>
        /// конечная ширина в пунктах
        /// </summary>
        public double? Value { get; set; }

        /// <summary>
        /// ширина в % от ширины текстового поля
        /// Если задано, то <see cref="Value" /> игнорируется
        /// </summary>
        public int? Persent { get; set; }
    }
}
