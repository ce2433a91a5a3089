namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Defines formats used for inputting date and time data in custom dates.
    /// </summary>
    public interface IDateTimeInputFormats
    {
        /// <summary>
        /// Short date format.
        /// </summary>
        string ShortDatePattern { get; set; }

        /// <summary>
        /// Short time format
        /// </summary>
        string ShortTimePattern { get; set; }

        /// <summary>
        /// Long date format.
        /// </summary>
        string LongDatePattern { get; set; }

        /// <summary>
        /// Long time format
        /// </summary>
        string LongTimePattern { get; set; }
    }
}
