/*
 * Pairs one interval type and one frequency format with a long and a short date pattern; a plain
 * record for data-contract or binary serialization, holding no logic.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Long and short pattern of a date for one interval length and one frequency.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DateTimeIntervalFrequencyFormat
    {
        /// <summary>
        /// Leaves both patterns null and both enum properties at their zero value until they are
        /// set.
        /// </summary>
        public DateTimeIntervalFrequencyFormat()
        {
        }

        /// <summary>
        /// Stores the patterns as given, with no check for null or empty strings.
        /// </summary>
        public DateTimeIntervalFrequencyFormat(EIntervalType interval, EFrequencyFormat frequency, string longFormat, string shortFormat)
        {
            Interval = interval;
            Frequency = frequency;
            LongFormat = longFormat;
            ShortFormat = shortFormat;
        }

        [DataMember]
        public EIntervalType Interval { get; set; }

        [DataMember]
        public EFrequencyFormat Frequency { get; set; }

        [DataMember]
        public string LongFormat { get; set; }

        [DataMember]
        public string ShortFormat { get; set; }
    }
}
