/*
 * Turns a request record, given as column names mapped to value lists, into typed report-request
 * settings and a report filter. The constructor copies the dictionary and reads each predefined
 * column through methods that take the first value and then remove the column. Whatever columns
 * remain afterwards become the dimension filters. Required columns are read with GetTableValue and
 * throw when absent, while optional ones use TryGetTableValue and fall back to defaults.
 * GetReportFilters then builds a group filter from those remaining columns plus an optional date
 * range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.EventMapper;

namespace IxbeDor.Insight.DataDefs.Reports;

public class RequestRecordsData
{
    #region Constructors

    public RequestRecordsData(Dictionary<string, List<string>> table)
    {
        if (table == null)
        {
            throw new ArgumentNullException();
        }

        // The dictionary is copied so that removals do not touch the caller's dictionary; the
        // value lists themselves are shared with it.
        _table = new Dictionary<string, List<string>>(table);
        Id = GetId();
        ReportName = GetReportName();
        // StartOn must have a value: an empty list yields null, and .Value then throws
        // InvalidOperationException.
        StartOn = GetStartOn()!.Value;
        Interval = GetInterval();
        IntervalType = GetIntervalType();
        FromDate = GetFromDate();
        ToDate = GetToDate();
        DeliveryMethod = GetDeliveryMethod();
        FolderName = GetFolderName();
        FileName = GetFileName();
        // EmailSubject falls back to FileName, so FileName has to be read first; reordering these
        // lines would give a null fallback.
        EmailSubject = GetEmailSubject();
        EmailBody = GetEmailBody();
        DriverGroup = GetDriverGroup();
        // Runs last so that it exposes only the columns that none of the reads above removed; it
        // is the same dictionary as _table, not a copy.
        DimensionFileds = _table;
    }

    #endregion

    #region Properties

    public string Id { get; private set; }
    public string ReportName { get; private set; }
    public DateTime StartOn { get; private set; }
    public long Interval { get; private set; }
    public ETimeInterval IntervalType { get; private set; }
    public DateTime? FromDate { get; private set; }
    public DateTime? ToDate { get; private set; }
    public DistributionTarget DeliveryMethod { get; private set; }
    public string FolderName { get; private set; }
    public string FileName { get; private set; }
    public string EmailSubject { get; private set; }
    public string EmailBody { get; private set; }
    public string DriverGroup { get; private set; }

    public IDictionary<string, List<string>> DimensionFileds { get; set; }

    #endregion

    #region Methods

    private string GetDriverGroup()
    {
        return GetTableValue(PredefinedRecordFields.RequestFields.DriverGroup.ToString());
    }

    private string GetFileName()
    {
        return GetTableValue(PredefinedRecordFields.RequestFields.FileName.ToString());
    }

    private string GetFolderName()
    {
        return GetTableValue(PredefinedRecordFields.RequestFields.FolderName.ToString());
    }

    private string GetEmailSubject()
    {
        return TryGetTableValue(PredefinedRecordFields.RequestFields.EmailSubject.ToString()) ?? FileName;
    }

    private string GetEmailBody()
    {
        return TryGetTableValue(PredefinedRecordFields.RequestFields.EmailBody.ToString()) ?? string.Empty;
    }

    private DistributionTarget GetDeliveryMethod()
    {
        var deliveryMethod = GetTableValue(PredefinedRecordFields.RequestFields.DeliveryMethod.ToString());
        // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
        // DistributionTarget member.
        return (DistributionTarget)Enum.Parse(typeof(DistributionTarget), deliveryMethod);
    }

    private long GetInterval()
    {
        var interval = GetTableValue(PredefinedRecordFields.RequestFields.Interval.ToString());
        // Parsed as int and then widened to long, so a value beyond int range throws
        // OverflowException.
        return int.Parse(interval);
    }

    private ETimeInterval GetIntervalType()
    {
        var columnName = PredefinedRecordFields.RequestFields.IntervalType.ToString();

        if (_table.ContainsKey(columnName))
        {
            var value = GetTableValue(columnName);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // The stored value gets "1" appended before parsing, so "Day" parses as Day1; an
                // absent or blank column defaults to Day1.
                return (ETimeInterval)Enum.Parse(typeof(ETimeInterval), value + "1");
            }
        }

        return ETimeInterval.Day1;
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
        var columnName = PredefinedRecordFields.RequestFields.StartOn.ToString();
        return GetDate(columnName);
    }

    private DateTime? GetFromDate()
    {
        var columnName = PredefinedRecordFields.RequestFields.FromDate.ToString();
        return GetDate(columnName);
    }

    private DateTime? GetToDate()
    {
        var columnName = PredefinedRecordFields.RequestFields.ToDate.ToString();
        return GetDate(columnName);
    }

    private DateTime? GetDate(string columnName)
    {
        var value = GetTableValue(columnName);
        // DateTime.Parse uses the current culture; an empty value list gives null rather than an
        // exception.
        return value == null ? null : DateTime.Parse(value);
    }

    protected string GetTableValue(string columnName)
    {
        string result = null;

        // The indexer throws KeyNotFoundException when the column is missing, which makes every
        // value read through this method required. The column is removed even when its list is
        // empty.
        if (_table[columnName].Count > 0)
        {
            result = _table[columnName][0];
        }

        _table.Remove(columnName);
        return result;
    }

    protected string TryGetTableValue(string columnName)
    {
        string result = null;

        // Absent columns return null without throwing.
        if (_table.ContainsKey(columnName))
        {
            if (_table[columnName].Count > 0)
            {
                result = _table[columnName][0];
            }

            _table.Remove(columnName);
        }

        return result;
    }

    public GroupFilter GetReportFilters()
    {
        var result = new GroupFilter(new DimensionFilter(), DriverGroup);
        // Each remaining column except the time field becomes one filter. Blank entries are
        // dropped and duplicates merged, so A, blank, A, B gives A and B, and a column left with
        // no values adds no filter.
        foreach (var pair in DimensionFileds)
        {
            if (pair.Key == MapperConstants.TimeFieldName)
            {
                continue;
            }

            var distinct = pair.Value.Where(el => !string.IsNullOrWhiteSpace(el)).Distinct().ToList();
            if (distinct.Count <= 0)
            {
                continue;
            }

            var filterValues =
                new DimensionFilterValues(pair.Key,
                    distinct.Select(value => new DimensionFilterValue(value)));
            result.DimensionValues.Add(filterValues);
        }

        // The date range is added only when both FromDate and ToDate are set; either one alone
        // adds nothing.
        if (FromDate != null && ToDate != null)
        {
            var dateTimeInterval = new DateTimeInterval(FromDate.Value, ToDate.Value);
            var key = dateTimeInterval.ToString();
            var value = DateTimeFormatAssistant.FormatDateTimeIntervalFilter(dateTimeInterval);
            var filterValues = new DimensionFilterValues("Global DateTime",
                new DimensionFilterValue(key, value));
            result.DimensionValues.Add(filterValues);
        }

        return result;
    }

    #endregion

    #region Fields

    protected Dictionary<string, List<string>> _table;

    #endregion
}
