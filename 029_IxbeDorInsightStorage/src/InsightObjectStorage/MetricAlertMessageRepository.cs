/*
 * Adds metric-specific storage to the shared alert-message repository. The base class handles the
 * common alert row, and this class handles the METRICALERTMESSAGES row with the same id. SaveNew
 * first calls base.SaveNew and then inserts the metric columns plus the alert id. Create calls
 * base.Create and then reads ISTOTAL through USERPROPERTIES by position. So base.Create must leave
 * the reader's column cursor at ISTOTAL. The metric value is stored as invariant-culture text, and
 * user properties are stored as a binary blob or NULL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.Common.TypeUtils;
using System.Globalization;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    class MetricAlertMessageRepository : BaseAlertMessageRepository<MetricAlertMessage>
    {
        #region Constants

        public const string METRIC_ALERT_MESSAGES_TABLE = "METRICALERTMESSAGES";
        /// <summary>
        /// SaveNew's insert values and Create's sequential reads both follow this order. Moving a
        /// column means changing both.
        /// </summary>
        private static readonly string[] METRIC_ALERT_MESSAGES_TABLE_COLUMNS = { "ALERTMESSAGEID", "ISTOTAL", "SCOPEID", "SCOPE", "FILTERID", "INTERVALSTARTTIME", "INTERVALENDTIME", "METRICNAME", "METRICVALUE", "MARGINVALUE", "OPERATOR", "BASEVALUE", "USERPROPERTIES"};
        private const string IS_TOTAL_COLUMN = "ISTOTAL";
        private const string INTERVAL_START_TIME_COLUMN = "INTERVALSTARTTIME";
        private const string INTERVAL_END_TIME_COLUMN = "INTERVALENDTIME";
        private const string METRIC_NAME_COLUMN = "METRICNAME";
        private const string SCOPE_ID_COLUMN = "SCOPEID";
        private const string SCOPE_COLUMN = "SCOPE";
        private const string FILTER_ID_COLUMN = "FILTERID";
        private const string METRIC_VALUE_COLUMN = "METRICVALUE";
        private const string OPERATOR_COLUMN = "OPERATOR";
        private const string MARGIN_VALUE_COLUMN = "MARGINVALUE";
        private const string BASE_VALUE_COLUMN = "BASEVALUE";
        private const string USER_PROPERTIES_COLUMN = "USERPROPERTIES";

        /// <summary>
        /// The base repository uses these two overrides to address the metric table.
        /// </summary>
        protected override string AlertMessageTable
        {
            get { return METRIC_ALERT_MESSAGES_TABLE; }
        }

        protected override IEnumerable<string> AlertMessageTableColumns
        {
            get { return METRIC_ALERT_MESSAGES_TABLE_COLUMNS; }
        }
        #endregion

        protected override void SaveNew(IxbeDor.Insight.DBCore.ConnectionInformation connectionInfo, BaseAlertMessage alertMessage, IDbTransaction transaction)
        {
            base.SaveNew(connectionInfo, alertMessage, transaction);

            // Throws InvalidCastException if a different alert type is passed in.
            MetricAlertMessage metricAlertMessage = (MetricAlertMessage)(object)alertMessage;

            Insert insert = new Insert(METRIC_ALERT_MESSAGES_TABLE, METRIC_ALERT_MESSAGES_TABLE_COLUMNS);
            insert.Values.Add(new SQLConstant(metricAlertMessage.Id));
            insert.Values.Add(new SQLConstant(metricAlertMessage.IsTotal));
            // Dimension must be non-null. Its ID, Name and FilterId go to SCOPEID, SCOPE and
            // FILTERID.
            insert.Values.Add(new SQLConstant(metricAlertMessage.Dimension.ID));
            insert.Values.Add(new SQLConstant(metricAlertMessage.Dimension.Name));
            insert.Values.Add(new SQLConstant(metricAlertMessage.Dimension.FilterId));
            insert.Values.Add(new SQLConstant(metricAlertMessage.IntervalStartTime));
            insert.Values.Add(new SQLConstant(metricAlertMessage.IntervalEndTime));
            insert.Values.Add(new SQLConstant(metricAlertMessage.MetricName));
            // The metric value is saved as text with the invariant culture.
            // Create parses it with the invariant culture, so the round trip does not depend on
            // the current culture.
            insert.Values.Add(new SQLConstant(Convert.ToString(metricAlertMessage.Dimension.Value, CultureInfo.InvariantCulture)));
            // MarginValue and BaseValue are written as they are, and Create reads both back as
            // strings.
            insert.Values.Add(new SQLConstant(metricAlertMessage.MarginValue));
            insert.Values.Add(new SQLConstant((int)(metricAlertMessage.Operator)));
            insert.Values.Add(new SQLConstant(metricAlertMessage.BaseValue));
            // An empty map is stored as DB NULL, and a map with entries is serialized to bytes.
            // For example, 0 entries becomes NULL and 2 entries becomes a blob. It is sent as a
            // Binary parameter so the byte array is not treated as text.
            object userProperties = metricAlertMessage.UserProperties.Map.Count > 0 ? (object)TypeConversion.Serialize(metricAlertMessage.UserProperties, true) : DBNull.Value;
            insert.Values.Add(new SQLParameter(DbType.Binary, userProperties));
            // The alert id column is appended after the thirteen listed columns, so the inserted
            // row has fourteen values.
            insert.AddColumnAndValue(ALERT_ID_COLUMN, new SQLConstant(alertMessage.AlertId));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
        }

        /// <summary>
        /// Continues reading after the common columns, in the same order SaveNew wrote them.
        /// </summary>
        protected override MetricAlertMessage Create(ReaderWrapper rdr)
        {
            MetricAlertMessage metricAlertMessage = base.Create(rdr);
            
            bool total = false;
            rdr.GetNextColumnValue(ref total);
            metricAlertMessage.IsTotal = total;

            string dimensionId = string.Empty;
            rdr.GetNextColumnValue(ref dimensionId);
            metricAlertMessage.Dimension.ID = dimensionId;

            string dimensionName = string.Empty;
            rdr.GetNextColumnValue(ref dimensionName);
            metricAlertMessage.Dimension.Name = dimensionName;

            Guid dimensionValue = Guid.Empty;
            rdr.GetNextColumnValue(ref dimensionValue);
            metricAlertMessage.Dimension.FilterId = dimensionValue;
            
            // DateTime.Now remains only if the reader leaves the ref unchanged.
            DateTime intervalStartTime = DateTime.Now;
            rdr.GetNextColumnValue(ref intervalStartTime);
            metricAlertMessage.IntervalStartTime = intervalStartTime;
            
            DateTime intervalEndTime = DateTime.Now;
            rdr.GetNextColumnValue(ref intervalEndTime);
            metricAlertMessage.IntervalEndTime = intervalEndTime;

            string _metricName = string.Empty;
            rdr.GetNextColumnValue(ref _metricName);
            metricAlertMessage.MetricName = _metricName;
            
            string metricValue = string.Empty;
            rdr.GetNextColumnValue(ref metricValue);
            metricAlertMessage.Dimension.Value = Convert.ToDouble(metricValue, CultureInfo.InvariantCulture);
            
            string marginValue = string.Empty;
            rdr.GetNextColumnValue(ref marginValue);
            metricAlertMessage.MarginValue = marginValue;
            
            object op = EFilterType.Equal;
            rdr.GetNextColumnValue(ref op);
            // The operator was stored as its int value. Enum.ToObject maps it back without
            // checking that a matching member exists.
            metricAlertMessage.Operator = (EFilterType)Enum.ToObject(typeof(EFilterType), Convert.ToInt32(op));
            
            string baseValue = string.Empty;
            rdr.GetNextColumnValue(ref baseValue);
            metricAlertMessage.BaseValue = baseValue;

            byte[] userProperties = new byte[0];
            // Deserialization happens only when GetNextColumnValue returns true. Otherwise
            // UserProperties keeps whatever base.Create set, which fits SaveNew writing NULL for
            // an empty map.
            if (rdr.GetNextColumnValue(ref userProperties))
            {
                metricAlertMessage.UserProperties = TypeConversion.Deserialize<LoginDataMap>(userProperties);
            }

            return metricAlertMessage;
        }
    }
}
