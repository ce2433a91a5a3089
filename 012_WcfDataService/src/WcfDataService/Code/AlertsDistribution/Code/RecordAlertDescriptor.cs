/*
 * Turns a record alert document into a record grid query and turns the rows it returns into alert
 * messages. The constructor loads the record, builds a grid component with one series per record
 * field, attaches the alert's conditions to those series as filters, and reads the message cap
 * from settings. GetObjects sets the component's time window to run from GetFromDateTime up to
 * now. It requests at most the capped number of rows and maps each row's cells to message fields
 * in series order. When HasCheck is set, it drops rows whose key fields repeat. GetObjects and
 * GetAlertMessageKey build the same RecordKey, so new rows and stored messages compare alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using AutoSession = WcfDataService.Code.ReportGenerator.AutoSession;

namespace WcfDataService.Code.AlertsDistribution.Code
{
  internal class RecordAlertDescriptor : BaseObjectAlertDescriptor
  {
    private readonly RecordDocument _record;

    private readonly string _alertCondition;

    private readonly Component _component;

    private readonly int _maxMessagesCount;

    internal RecordAlertDescriptor(RecordAlertDocument aDocument, DateTime aLastModificationTime, Guid projectId, AutoSession session)
      : base(aDocument, aLastModificationTime, projectId, session)
    {
      _record = Project.Work.LoadDocument<RecordDocument>(aDocument.RecordId);
      // Conditions with an Unknown operator are skipped. Each remaining one becomes "FieldPath
      // OperatorDescription v1,v2" (values joined by a bare comma), and the conditions are joined
      // with ", ". If every condition is skipped, the string is empty and AlertMessageText adds
      // nothing.
      _alertCondition = String.Join(", ", RecordAlertDocument.Conditions.Where(condition => condition.OperatorType != EFilterType.Unknown).
                                                                         Select(condition => String.Format("{0} {1} {2}", condition.FieldPath, EnumHelper.GetEnumDescription(condition.OperatorType),
                                                                                                                           String.Join(",", condition.Values))));
      _component = new Component();
      _component.Appearances = new BaseComponentAppearance[]
      {
        new RecordGridAppearance()
      };

      // A missing or non-numeric setting falls back to 100. A parsed value is kept as is,
      // including zero or a negative number.
      if (!int.TryParse(SettingsManager.GetSetting("Insight.Alerts.MaxMessagesCount"), out _maxMessagesCount))
      {
        _maxMessagesCount = 100;
      }

      _component.DataDefinition.DisplayAllRecordsOnLatestLevel = true;
      // Series are added in the record's item order, and GetObjects relies on that order to pair
      // row.Cells[i] with Series[i].
      foreach (DimensionItem dimension in _record.Items)
      {
        BaseSeries dimensionAsSeries = ComponentsHelper.GetRecordSeries(dimension, RecordAlertDocument.RecordId);
        dimensionAsSeries.DataDefinition.IsMandatory = false;
        _component.DataDefinition.Series.Add(dimensionAsSeries);
      }

      foreach (FieldCondition condition in RecordAlertDocument.Conditions)
      {
        // Only the first series with a matching FieldPath gets the filter, and a condition whose
        // field is not in the record is ignored. A later condition on the same field replaces an
        // earlier one's filter.
        BaseSeries series = _component.DataDefinition.Series.FirstOrDefault(candidate => ((RecordSeries)candidate).FieldPath == condition.FieldPath);
        if (series != null)
        {
          series.DataDefinition.FilterItem = new FilterItem(condition.OperatorType, condition.Values);
        }
      }

      // Only the date type is fixed here; the interval itself is written on every GetObjects call.
      _component.DataDefinition.TimeSettings.ChartDateType = EChartDateType.LastDays;
    }

    public override string AlertMessageText
    {
      get
      {
        if (!String.IsNullOrEmpty(_alertCondition))
        {
          return String.Format("{0} (Alert condition: {1})", base.AlertMessageText, _alertCondition);
        }
        return base.AlertMessageText;
      }
    }

    private RecordAlertDocument RecordAlertDocument
    {
      get
      {
        return (RecordAlertDocument)Document;
      }
    }

    public override List<Object> GetObjects()
    {
      // Uses the current local time; the overload takes an explicit time instead.
      return GetObjects(DateTime.Now);
    }

    public List<Object> GetObjects(DateTime nowTime)
    {
      var results = new List<Object>();
      DateTime from = GetFromDateTime(nowTime);
      // When the computed start lies after the given time, the result is an empty list and no data
      // request is made.
      if (nowTime < from)
      {
        return results;
      }

      // This mutates the shared component, so it keeps the window of the most recent call.
      _component.DataDefinition.TimeSettings.Interval = new DateTimeInterval(from, nowTime);

      var request = new DataRequestConfiguration
      {
        RequestSource = EDataRequestSource.AlertsDistribution,
        RequestTitle = Document.Name,
      };

      request.SeriesFilters.AddRange(_component.DataDefinition.Series.Select(series => new SeriesFilter(series.SeriesId)));
      // для отображения записей
      request.DisplayRecords = true;
      // With a positive cap, the request starts at index 0 and PageSize limits the rows (for
      // example, 100 rows). With a cap of zero or less, the start index is null while PageSize
      // still carries that value.
      request.StartResultIndex = _maxMessagesCount > 0 ? 0 : (int?)null;
      request.PageSize = _maxMessagesCount;

      ComponentData componentData = CommonDataProvider.GetData(Session, Project, request, _component, Document.UserProperties);

      var messagesUniqueSet = new HashSet<RecordKey>();
      foreach (RowData row in componentData.DataRows)
      {
        var message = new RecordFilteredByAlertCheck
        {
          Moment = nowTime,
        };

        for (int i = 0; i < _component.DataDefinition.Series.Count; i++)
        {
          string fieldPath = ((RecordSeries)_component.DataDefinition.Series[i]).FieldPath;
          // If the path is not a record item, field stays null, so the message falls back to the
          // path for Name and to Guid.Empty for FilterId.
          _record.Items.TryGetItem(fieldPath, out DimensionItem field);
          CellData cell = row.Cells[i];

          message.RecordFields.Add(new AlertMessageField
          {
            Key = fieldPath,
            ID = cell.Id,
            Name = field != null ? field.DisplayName : fieldPath,
            Value = cell.RawValue ?? cell.RawResult,
            Representation = cell.Value,
            FilterId = field != null ? field.Filter.Id() : Guid.Empty,
            IsKeyField = RecordAlertDocument.SameFields.Contains(fieldPath),
          });

          // The time dimension's cell replaces the default Moment (nowTime) with the record's own
          // timestamp, cast from RawResult.
          if (fieldPath == _record.TimeDimensionId)
          {
            message.Moment = (DateTime)cell.RawResult;
          }
        }

        var messageUniqueKey = new RecordKey(message.RecordFields, RecordAlertDocument.SameFields);
        // Without HasCheck, every row is kept. With it, only the first row for each key built from
        // SameFields is kept.
        if (!HasCheck || !messagesUniqueSet.Contains(messageUniqueKey))
        {
          messagesUniqueSet.Add(messageUniqueKey);
          results.Add(message);
        }
      }

      return results;
    }

    public override object GetAlertMessageKey(BaseAlertMessage alertMessage)
    {
      // Builds the key from the stored message's fields with the same SameFields, so it matches
      // keys produced in GetObjects.
      return new RecordKey(((RecordAlertMessage)alertMessage).Fields, RecordAlertDocument.SameFields);
    }
  }
}
