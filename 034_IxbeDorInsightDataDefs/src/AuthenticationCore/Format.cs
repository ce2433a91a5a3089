using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A named number format: a .NET numeric format string, or, for an interval format, a value
    /// in seconds written as a duration.
    /// </summary>
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "Format")]
    [DataContract]
    [Serializable]
    public class Format : InsightObject
    {
        public Format()
        {
        }

        public Format(Guid id, string name, string stringFormat, bool intervalFormat = false)
            : base(id, name)
        {
            StringFormat = stringFormat;
            IntervalFormat = intervalFormat;
        }

        [DataMember]
        public string StringFormat { get; set; }

        /// <summary>
        /// True when the value is a duration in seconds.
        /// </summary>
        [DataMember]
        public bool IntervalFormat { get; set; }

        /// <summary>
        /// Writes the value in the user's culture (invariant without one).
        /// </summary>
        public string FormatValue(double value, User user)
        {
            var culture = user?.UserCultureInfo?.GetCulture() ?? CultureInfo.InvariantCulture;
            if (IntervalFormat)
            {
                var span = TimeSpan.FromSeconds(value);
                return span.ToString(span.Days != 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss", culture);
            }
            return value.ToString(StringFormat, culture);
        }

        /// <summary>
        /// The built-in formats (fixed ids: the admin database stores them as FORMATS rows); "Number" is the one used when a name is not found.
        /// </summary>
        public static List<Format> GetDefaultFormats()
        {
            return new List<Format>
            {
                new Format(new Guid("b52c8a0a-9889-44f1-af4e-4063be389fdd"), EFormatType.Number.ToString(), "#,##0.##"),
                new Format(new Guid("5fe21420-70f9-403c-911d-a1e84f2e762c"), "Integer", "#,##0"),
                new Format(new Guid("870dfd3f-eae7-4fa2-997e-60ef68ab2026"), "Percent", "0.##%"),
                new Format(new Guid("3830fa51-92d5-482d-9b22-6a1b040e96bb"), "Duration", null, true)
            };
        }
    }
}
