namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Константы базы данных.
    /// </summary>
    public class DBConstants
    {
        /// <summary>
        /// Префикс для локальных временных таблиц.
        /// </summary>
        public static string MsSqlLocalTempTablePrefix = "#";

        /// <summary>
        /// Префикс для глобальных временных таблиц.
        /// </summary>
        public static string MsSqlGlobalTempTablePrefix = "##";
    }
}
