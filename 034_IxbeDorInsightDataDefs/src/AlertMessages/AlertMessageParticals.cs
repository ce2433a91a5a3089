/*
 * Defines alert message payloads: two wrapper types that each carry one BaseAlertMessage, and
 * three concrete alert kinds (metric, process, record) registered for WCF document serialization,
 * each reporting a fixed EAlertType. MetricAlertMessage turns its metric name, dimension value,
 * margin, comparison operator, benchmark and time interval into one readable sentence, and Details
 * renders that sentence with default formats. GetFilter maps filter ids to field ids so the
 * alert's data can be narrowed. A metric alert yields an entry only for a non-total dimension that
 * has a filter id. A record alert yields one for every field that has both a filter id and a
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using DateTimeFormat = IxbeDor.Insight.DataDefs.AuthenticationCore.DateTimeFormat;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    /// <summary>
    /// Serializable holder for an alert message with no logic of its own.
    /// </summary>
    [DataContractAttribute]
    public class NotResolvedAlertMessage:InsightObject
    {
        [DataMember]
        public BaseAlertMessage AlertMessage
        {
            get { return _alertMessage; }
            set { _alertMessage = value; }
        }
        private BaseAlertMessage _alertMessage;
    }

    /// <summary>
    /// Same shape as NotResolvedAlertMessage; the two differ only by their type.
    /// </summary>
    [DataContractAttribute]
    public class EscalationAlertMessage : InsightObject
    {
        [DataMember]
        public BaseAlertMessage AlertMessage
        {
            get { return _alertMessage; }
            set { _alertMessage = value; }
        }
        private BaseAlertMessage _alertMessage;
    }

    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "MetricAlertMessage")]
    [DataContract]
    public class MetricAlertMessage : BaseAlertMessage
    {
        private bool _isTotal;
        private DateTime _intervalStartTime;
        private DateTime _intervalEndTime;
        private string _metricName;
        /// <summary>
        /// Starts as an empty AlertMessageField so GetFormatDetails and GetFilter can read
        /// Dimension members on a fresh instance; the setter still accepts null.
        /// </summary>
        private AlertMessageField _dimension = new AlertMessageField();
        /// <summary>
        /// Margin and benchmark are stored as strings and printed verbatim, unlike the dimension
        /// value, which is formatted as a number.
        /// </summary>
        private string _marginValue;
        private EFilterType _operator;
        private string _baseValue;

        public override EAlertType AlertType
        {
            get { return EAlertType.Metric; }
        }

        public override string Details
        {
            get
            {   // Use default date time format.
                return GetFormatDetails(new List<Format>(), new DateTimeFormat());
            }
        }

        [DataMember]
        public bool IsTotal
        {
            get { return _isTotal; }
            set { _isTotal = value; }
        }

        /// <summary>
        /// The user properties the alert's data was read with (its filters).
        /// </summary>
        [DataMember]
        public LoginDataMap UserProperties { get; set; } = new LoginDataMap();

        [DataMember]
        public DateTime IntervalStartTime
        {
            get { return _intervalStartTime;}
            set { _intervalStartTime = value; }
        }

        [DataMember]
        public DateTime IntervalEndTime
        {
            get { return _intervalEndTime; }
            set { _intervalEndTime = value;}
        }

        [DataMember]
        public string MetricName
        {
            get { return _metricName; }
            set { _metricName = value; }
        }

        [DataMember]
        public AlertMessageField Dimension
        {
            get { return _dimension; }
            set { _dimension = value; }
        }

        [DataMember]
        public string MarginValue
        {
            get { return _marginValue; }
            set { _marginValue = value; }
        }

        [DataMember]
        public EFilterType Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }

        [DataMember]
        public string BaseValue
        {
            get { return _baseValue; }
            set { _baseValue = value; }
        }

        /// <summary>
        /// Maps the operator to the verb phrase used in the details sentence. Only the six
        /// comparison values are handled; any other EFilterType throws ArgumentOutOfRangeException,
        /// so GetFormatDetails throws as well when Operator holds one.
        /// </summary>
        private static string GetConditionString(EFilterType condition)
        {
            switch (condition)
            {
                case EFilterType.Equal:
                    return "equals";
                case EFilterType.NotEqual:
                    return "does not equal";
                case EFilterType.Less:
                    return "is less";
                case EFilterType.LessOrEqual:
                    return "is less or equals";
                case EFilterType.Greater:
                    return "is greater";
                case EFilterType.GreaterOrEqual:
                    return "is greater or equals";
                default:
                    throw new ArgumentOutOfRangeException("condition");
            }
        }

        /// <summary>
        /// Formats the dimension value as a Number through the given formats, then fills the
        /// template, with the interval rendered in Full style. Example: MetricName "Sales", a value
        /// formatting as 120, margin "20%", Operator Greater, base "100", dimension "East" gives
        /// "\"Sales\" value is 120 which 20% is greater the benchmark value of 100 for \"East\",
        /// interval is …". With IsTotal set, "Total" replaces the dimension name.
        /// </summary>
        public override string GetFormatDetails(IEnumerable<Format> formats, DateTimeFormat dateTimeFormat)
        {
            var value = ValueFormatAssistant.FormatObjectValue(formats, Dimension.Value, EFormatType.Number.ToString(), null);
            return string.Format("\"{0}\" value is {1} which {2} {3} the benchmark value of {4} for \"{5}\", interval is {6}",
                                 _metricName,
                                 value,
                                 _marginValue,
                                 GetConditionString(_operator),
                                 _baseValue,
                                 IsTotal
                                     ? "Total"
                                     : Dimension.Name,
                                 DateTimeFormatAssistant.FormatDateTimeInterval(dateTimeFormat,
                                                                                new DateTimeInterval(_intervalStartTime,
                                                                                                     _intervalEndTime),
                                                                                EDateTimeFormat.Full.ToString()));
        }

        /// <summary>
        /// Returns at most one entry, mapping the dimension's FilterId to its ID. Total alerts and
        /// a dimension whose FilterId is Guid.Empty give an empty dictionary.
        /// </summary>
        public override Dictionary<Guid, string> GetFilter()
        {
            var result = new Dictionary<Guid, string>();
            if (!IsTotal && Dimension.FilterId != Guid.Empty)
            {
                result.Add(Dimension.FilterId, Dimension.ID);
            }
            return result;
        }
    }

    /// <summary>
    /// Fields come from AlertMessageWithFields; this type only adds the process and instance ids,
    /// both Guid.Empty until set.
    /// </summary>
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "ProcessAlertMessage")]
    [DataContractAttribute]
    public class ProcessAlertMessage:AlertMessageWithFields
    {
        public override EAlertType AlertType
        {
            get { return EAlertType.Process; }
        }

        [DataMember]
        public Guid ProcessInstanceId
        {
            get { return _processInstanceId; }
            set { _processInstanceId = value; }
        }

        [DataMember]
        public Guid ProcessId
        {
            get { return _processId; }
            set { _processId = value; }
        }
        private Guid _processInstanceId;
        private Guid _processId;
    }

    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "RecordAlertMessage")]
    [DataContractAttribute]
    public class RecordAlertMessage : AlertMessageWithFields
    {
        public override EAlertType AlertType
        {
            get { return EAlertType.Record; }
        }

        [DataMember]
        public DateTime RecordTime
        {
            get { return _recordTime; }
            set { _recordTime = value; }
        }
        DateTime _recordTime;

        /// <summary>
        /// Keeps fields with a non-empty FilterId and a non-null Value and maps FilterId to ID;
        /// fields with null values add no filter. ToDictionary throws ArgumentException if two kept
        /// fields share a FilterId.
        /// </summary>
        public override Dictionary<Guid, string> GetFilter()
        {
            return Fields.Where(@field => @field.FilterId!=Guid.Empty&&@field.Value!=null)
                .ToDictionary(@field => @field.FilterId, @field => @field.ID);
        }
    }


}
