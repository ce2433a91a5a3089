/*
 * Holds the timing figures of a calculation, a log text, a request text and an error flag as a
 * data contract. Zero times, false and empty texts are left out when serialized. Append merges
 * another instance into this one by summing the times, joining the texts and OR-ing the flag.
 * CopyFrom and the copy constructor overwrite all seven values, and Clone builds on the copy
 * constructor.
 */
namespace IxbeDor.Insight.DataDefs.DataService
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public sealed class CalculationStatistics
    {
        /// <summary>
        /// The backing fields are the serialized members. The setters store empty text as null, so
        /// EmitDefaultValue omits it, and the getters turn a null back into an empty string.
        /// </summary>
        [DataMember(Name = "Request", EmitDefaultValue = false)]
        private string request;
        
        [DataMember(Name = "Log", EmitDefaultValue = false)]
        private string log;

        public CalculationStatistics()
        {
        }

        public CalculationStatistics(CalculationStatistics other)
        {
            CopyFrom(other);
        }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan QueryExecutionTime { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan QueryReadingTime { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan DataProcessingTime { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan TotalCalculationTime { get; set; }
    
        public string Log
        {
            get => log ?? string.Empty; 
            set => log = !string.IsNullOrEmpty(value) ? value : null;
        }

        public string Request
        {
            get => request ?? string.Empty;
            set => request = !string.IsNullOrEmpty(value) ? value : null;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool IsErrorOccurred { get; set; }

        public void Append(CalculationStatistics other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            QueryExecutionTime += other.QueryExecutionTime;
            QueryReadingTime += other.QueryReadingTime;
            DataProcessingTime += other.DataProcessingTime;
            TotalCalculationTime += other.TotalCalculationTime;
            Log = AppendText(Log, other.Log);
            Request = AppendText(Request, other.Request);
            // Once either side reports an error, the merged result keeps it.
            IsErrorOccurred |= other.IsErrorOccurred;

            static string AppendText(string left, string right)
            {
                if (string.IsNullOrEmpty(left))
                {
                    // The getters never return null, but the helper still maps a null right side
                    // to an empty string.
                    return right ?? string.Empty;
                }
                if (string.IsNullOrEmpty(right))
                {
                    return left;
                }
                // Trims trailing whitespace on the left and leading whitespace on the right, then
                // joins them with one blank line. For example, "a " and " b" become "a", two
                // newlines, then "b".
                return left.TrimEnd() + Environment.NewLine + Environment.NewLine + right.TrimStart();
            }
        }        

        public CalculationStatistics Clone()
        {
            return new CalculationStatistics(this);
        }

        public void CopyFrom(CalculationStatistics other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            QueryExecutionTime = other.QueryExecutionTime;
            QueryReadingTime = other.QueryReadingTime;
            DataProcessingTime = other.DataProcessingTime;
            TotalCalculationTime = other.TotalCalculationTime;
            // Log and Request go through the setters, so an empty text from the source is stored
            // as null here too.
            Log = other.Log;
            Request = other.Request;
            IsErrorOccurred = other.IsErrorOccurred;
        }
    }
}
