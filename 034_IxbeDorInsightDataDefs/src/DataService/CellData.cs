/*
 * Holds one cell of a data-service result as a serializable contract: a key, the formatted text
 * value, the raw result object, an interval, a metric id, painting info and drill-down details.
 * The two constructors differ only in whether the key, value and raw result are filled in at once.
 * ToString returns the text value, so a cell prints as its display string.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// KnownType registers DateTimeInterval with the data contract serializer, so it can appear
    /// where a member is typed loosely, such as the object-typed RawResult.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DateTimeInterval))]
    public class CellData
    {
        #region Private Members

        private bool _fake;
        private object _rawResult;
        /// <summary>
        /// Starts as an empty string rather than null, so ToString on a cell built with the
        /// parameterless constructor returns "".
        /// </summary>
        private string _value = string.Empty;
        private string _id;
        private DateTimeInterval _interval;
        private Guid _metricId;
        private CellPaintingItem _cellPaintingItem;
        #endregion

        #region Constructors

        public CellData()
        {
        }

        public CellData(string id, string value, object rawResult)
        {
            Id = id;
            Value = value;
            RawResult = rawResult;
        }

        #endregion

        #region Public Properties
        [DataMember]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        [DataMember]
        [JsonProperty(PropertyName = "rawData")]
        public object RawResult
        {

            get { return _rawResult; }
            set { _rawResult = value; }
        }

        /// <summary>
        /// DefaultValue only marks false as the default for serializers that honor it, which may
        /// then skip writing it; it does not set the field.
        /// </summary>
        [DefaultValue(false)]
        [DataMember]
        public bool Fake
        {
            get { return _fake; }
            set { _fake = value; }
        }

        [DataMember]
        public DateTimeInterval Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        [DataMember]
        [JsonProperty(PropertyName = "key")]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public Guid MetricId
        {
            get { return _metricId; }
            set { _metricId = value; }
        }

        [DataMember]
        public CellPaintingItem CellPaintingItem
        {
            get { return _cellPaintingItem; }
            set { _cellPaintingItem = value; }
        }

        /// <summary>
        /// The translated (display) value the source gave for the cell, if any.
        /// </summary>
        [DataMember]
        public object RawValue { get; set; }

        /// <summary>
        /// Drill-down key of a scope cell, formatted; null for value cells.
        /// </summary>
        [DataMember]
        public string DrillId { get; set; }
        #endregion

        /// <summary>
        /// Returns only the display text, and null if Value was set to null.
        /// </summary>
        public override string ToString()
        {
            return _value;
        }
    }
}
