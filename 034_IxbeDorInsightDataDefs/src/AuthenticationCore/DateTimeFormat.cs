using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Builders;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A set of date and time formats for one locale: patterns per interval and frequency
    /// (Formats) and named patterns ("Full", "Date", ...). One of the sets is the default (kept in
    /// the dashboard settings, IsDefault is worked out from them on load).
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "DateTimeFormat", DocumentBuilder = typeof(DateTimeFormatBuilder))]
    public class DateTimeFormat : InsightObject
    {
        /// <summary>
        /// Id of the "US" set a new admin database starts with as the default.
        /// </summary>
        public static readonly Guid DEFAULT_DATE_TIME_ID = new Guid("{B7D5B5D4-05A1-4C4E-9C1B-7B0F1DB0D5A1}");

        /// <summary>
        /// Named formats used when a set does not define a name itself.
        /// </summary>
        public static readonly Dictionary<string, DateTimeNamedFormat> DEFAULT_NAMED_FORMATS =
            new Dictionary<string, DateTimeNamedFormat>
            {
                { "Full", new DateTimeNamedFormat(Guid.Empty, "Full", "MMMM dd yyyy hh:mm:ss tt", true) },
                { "Date", new DateTimeNamedFormat(Guid.Empty, "Date", "MM/dd/yyyy", false) },
                { "Date, with time", new DateTimeNamedFormat(Guid.Empty, "Date, with time", "MM/dd/yyyy hh:mm tt", true) }
            };

        private List<DateTimeIntervalFrequencyFormat> _formats = new List<DateTimeIntervalFrequencyFormat>();
        private List<DateTimeNamedFormat> _namedFormats = new List<DateTimeNamedFormat>();
        private List<string> _inputFormats = new List<string>();

        public DateTimeFormat()
        {
        }

        public DateTimeFormat(Guid id, string name, DayOfWeek firstDayOfWeek, string locale)
            : base(id, name)
        {
            FirstDayOfWeek = firstDayOfWeek;
            Locale = locale;
        }

        [DataMember]
        public DayOfWeek FirstDayOfWeek { get; set; } = DayOfWeek.Monday;

        /// <summary>
        /// Culture name the patterns are written for (e.g. "en-us").
        /// </summary>
        [DataMember]
        public string Locale { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public List<DateTimeIntervalFrequencyFormat> Formats
        {
            get { return _formats; }
            set { _formats = value ?? new List<DateTimeIntervalFrequencyFormat>(); }
        }

        [DataMember]
        public List<DateTimeNamedFormat> NamedFormats
        {
            get { return _namedFormats; }
            set { _namedFormats = value ?? new List<DateTimeNamedFormat>(); }
        }

        /// <summary>
        /// Patterns accepted when users type a date.
        /// </summary>
        [DataMember]
        public List<string> InputFormats
        {
            get { return _inputFormats; }
            set { _inputFormats = value ?? new List<string>(); }
        }

        /// <summary>
        /// Formats a value with one of the named formats (see DateTimeFormatAssistant).
        /// </summary>
        public string FormatDateTime(DateTime value, string formatName, bool isEnd)
        {
            return DateTimeFormatAssistant.FormatDateTime(this, value, formatName, isEnd);
        }

        /// <summary>
        /// The named format of this set, else the default one of that name, else null.
        /// </summary>
        public DateTimeNamedFormat GetNamedFormat(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            foreach (var format in NamedFormats)
            {
                if (format.Name == name)
                    return format;
            }
            DateTimeNamedFormat result;
            return DEFAULT_NAMED_FORMATS.TryGetValue(name, out result) ? result : null;
        }
    }
}
