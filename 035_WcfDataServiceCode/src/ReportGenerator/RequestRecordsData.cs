/*
 * Parses a request record, given as a map from column name to value list, into typed settings and
 * dimension filters. The constructor copies the table, and each getter reads the first value of
 * its column and then removes the column. Once construction ends, DimensionFileds therefore holds
 * only the columns that were not settings. GetReportFilters turns those leftover columns, plus the
 * from and to dates, into one GroupFilter named after the driver group. AdvancedCacheReport and
 * AdvancedReportHelper.PrepareFilters consume that filter.
 */
namespace WcfDataService.Code.ReportGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.EventMapper;
    using IxbeDor.Insight.DataDefs.Reports;

    internal class RequestRecordsData
    {
        #region Fields

        protected Dictionary<string, List<string>> _table;

        #endregion

        #region Constructors

        internal RequestRecordsData(Dictionary<string, List<string>> table)
        {
            if (table == null)
            {
                throw new ArgumentNullException();
            }

            // The copy keeps the caller's dictionary intact while columns are removed, though the
            // value lists themselves are shared with the caller.
            _table = new Dictionary<string, List<string>>(table);

            // Order matters here: FileName is read before EmailSubject, which falls back to it.
            // All settings columns must also be consumed before DimensionFileds is set. Every
            // column read through GetTableValue must exist, or the dictionary throws
            // KeyNotFoundException.
            Id = GetId();
            ReportName = GetReportName();
            // StartOn is required: an empty StartOn column yields null, and .Value then throws
            // InvalidOperationException.
            StartOn = GetStartOn().Value;
            Interval = GetInterval();
            FromDate = GetFromDate();
            ToDate = GetToDate();
            DeliveryMethod = GetDeliveryMethod();
            FolderName = GetFolderName();
            FileName = GetFileName();
            EmailSubject = GetEmailSubject();
            DriverGroup = GetDriverGroup();

            DimensionFileds = _table;
        }

        private string GetDriverGroup()
        {
            string value = GetTableValue(PredefinedRecordFields.RequestFields.DriverGroup.ToString());
            return value;
        }

        private string GetFileName()
        {
            string value = GetTableValue(PredefinedRecordFields.RequestFields.FileName.ToString());
            return value;
        }

        private string GetFolderName()
        {
            string value = GetTableValue(PredefinedRecordFields.RequestFields.FolderName.ToString());
            return value;
        }

        private string GetEmailSubject()
        {
            // EmailSubject is optional: a missing or empty column falls back to FileName.
            var value = TryGetTableValue(PredefinedRecordFields.RequestFields.EmailSubject.ToString()) ?? FileName;
            return value;
        }

        private DistributionTarget GetDeliveryMethod()
        {
            string value = GetTableValue(PredefinedRecordFields.RequestFields.DeliveryMethod.ToString());
            return (DistributionTarget)Enum.Parse(typeof(DistributionTarget), value);
        }

        private long GetInterval()
        {
            var value = GetTableValue(PredefinedRecordFields.RequestFields.Interval.ToString());
            // Parsed with int.Parse, so the text must be an integer that fits in an int, such as
            // "60".
            return int.Parse(value);
        }

        private string GetReportName()
        {
            return GetTableValue(PredefinedRecordFields.RequestFields.ReportName.ToString());
        }

        private string GetId()
        {
            return GetTableValue(PredefinedRecordFields.SharedFields.ID.ToString());
        }

        private DateTime? GetStartOn()
        {
            var fieldName = PredefinedRecordFields.RequestFields.StartOn.ToString();
            return GetDate(fieldName);
        }

        private DateTime? GetFromDate()
        {
            var fieldName = PredefinedRecordFields.RequestFields.FromDate.ToString();
            return GetDate(fieldName);
        }

        private DateTime? GetToDate()
        {
            var fieldName = PredefinedRecordFields.RequestFields.ToDate.ToString();
            return GetDate(fieldName);
        }

        /// <summary>
        /// Returns null for an empty column. Otherwise DateTime.Parse uses the current culture and
        /// throws on text it cannot read.
        /// </summary>
        private DateTime? GetDate(string columnName)
        {
            var valueStr = GetTableValue(columnName);
            if (valueStr == null)
            {
                return null;
            }
            return DateTime.Parse(valueStr);
        }
        #endregion

        /// <summary>
        /// Returns the first value, or null for an empty list, and removes the column either way. A
        /// missing column throws KeyNotFoundException, so reading the same column twice fails.
        /// </summary>
        protected string GetTableValue(string columnName)
        {
            string value = null;
            if (_table[columnName].Count != 0)
            {
                value = _table[columnName][0];
            }
            _table.Remove(columnName);
            return value;
        }

        /// <summary>
        /// Works like GetTableValue, except that a missing column gives null instead of throwing.
        /// </summary>
        protected string TryGetTableValue(string columnName)
        {
            String value = null;
            if (_table.ContainsKey(columnName))
            {
                if (_table[columnName].Count != 0)
                {
                    value = _table[columnName][0];
                }
                _table.Remove(columnName);
            }
            return value;
        }

        #region Properties

        internal string Id { get; private set; }
        internal string ReportName { get; private set; }
        internal DateTime StartOn { get; private set; }
        internal long Interval { get; private set; }
        internal DateTime? FromDate { get; private set; }
        internal DateTime? ToDate { get; private set; }
        internal DistributionTarget DeliveryMethod { get; private set; }
        internal string FolderName { get; private set; }
        internal string FileName { get; private set; }
        internal string EmailSubject { get; private set; }
        internal string DriverGroup { get; private set; }
        /// <summary>
        /// This property is settable from outside, and GetReportFilters reads whatever dictionary
        /// it holds at call time.
        /// </summary>
        internal IDictionary<string, List<string>> DimensionFileds { get; set; }

        #endregion

        /// <summary>
        /// Example: leftover columns Region ["East", " ", "East"] and an empty Product give one
        /// filter, Region with the single value East. Product is skipped because no non-blank value
        /// remains.
        /// </summary>
        public GroupFilter GetReportFilters()
        {
            var reportFilters = new GroupFilter(new DimensionFilter(), DriverGroup);

            foreach (var dimensionField in DimensionFileds)
            {
                // A little bit of code because its only possible to have global datetime in this search
                if (dimensionField.Key != MapperConstants.TimeFieldName)
                {
                    // Exclude empty strings
                    var list = dimensionField.Value.Where(el => !string.IsNullOrWhiteSpace(el)).Distinct().ToList();

                    if (list.Count > 0)
                    {
                        var values = new DimensionFilterValues(dimensionField.Key,
                            list.Select(value => new DimensionFilterValue(value)));
                        reportFilters.DimensionValues.Add(values);
                    }
                }
            }

            DateTime? fromDate = FromDate;
            DateTime? toDate = ToDate;

            // The date range is added only when both FromDate and ToDate are set. Its dimension id
            // "Global DateTime" is the one AdvancedCacheReport looks for. The value is the
            // interval string, and its caption is the range formatted with "Full".
            if (fromDate.HasValue && toDate.HasValue)
            {
                var interval = new DateTimeInterval(FromDate.Value, ToDate.Value);
                var internalValue = interval.ToString();
                var values = new DimensionFilterValues("Global DateTime",
                                                       new DimensionFilterValue(internalValue,
                                                                                DateTimeFormatAssistant.
                                                                                    FormatDateTimeInterval(
                                                                                        new DateTimeFormat(), interval,
                                                                                        "Full")));
                reportFilters.DimensionValues.Add(values);
            }

            return reportFilters;
        }
    }
}
