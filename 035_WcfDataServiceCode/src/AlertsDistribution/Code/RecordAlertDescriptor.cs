/*
 * Turns record alert documents into alert check messages. The constructor loads the record, builds
 * a grid component with one last-value series per record field, attaches each alert condition as a
 * filter on its field's series and pre-formats the condition text. GetObjects queries rows for the
 * window from GetFromDateTime to the given time and builds one message per row, taking Moment from
 * the record's time dimension cell. RecordKey identifies a message by the IDs of the fields listed
 * in SameFields, so rows with equal key values are deduplicated when HasCheck is set, and stored
 * messages are matched the same way.
 */
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Code
{
	internal class RecordAlertDescriptor : BaseObjectAlertDescriptor
	{
		private readonly RecordDocument _record;
		private readonly string _alertCondition;
		private readonly Component _component;
		readonly int _maxMessagesCount;

		internal RecordAlertDescriptor(RecordAlertDocument aDocument, DateTime aLastModificationTime, Guid projectId, AutoSession session)
			: base(aDocument, aLastModificationTime, projectId, session)
		{
			_record = Project.Work.LoadDocument<RecordDocument>(aDocument.RecordId);
			// Conditions with operator None are left out; each remaining one becomes the field
			// path, the operator's enum description and its values joined by commas, and
			// conditions are separated by ", ".
			_alertCondition = String.Join(", ", RecordAlertDocument.Conditions.Where(condition => condition.OperatorType != IxbeDor.Insight.Common.TypeUtils.EFilterType.None)
				.Select(condition => string.Format("{0} {1} {2}", condition.FieldPath, IxbeDor.Insight.DataDefs.AuthenticationCore.EnumHelper
																				.GetEnumDescription(condition.OperatorType), string.Join(",", condition.Values)))
			);
			_component = new Component { Appearances = new BaseComponentAppearance[] { new RecordGridAppearance() } };

			// A missing or non-numeric MaxMessagesCount falls back to 100, while zero or negative
			// values are kept.
			if (!int.TryParse(ConfigurationManager.AppSettings["MaxMessagesCount"], out _maxMessagesCount))
			{
				_maxMessagesCount = 100;
			}

			_component.DataDefinition.DisplayAllRecordsOnLatestLevel = true;

			_component.DataDefinition.Series.AddRange(_record.Items.Select(field => new RecordSeries
																					{
																						RollUpMethod = new RecordRollUpMethod(IxbeDor.Insight.DataDefs.KPITypeData.EStatementType.Last),
																						Record = new DocumentReference<RecordDocument>(RecordAlertDocument.RecordId),
																						FieldPath = field.Id,
																						DataDefinition =
																						{
																							IsMandatory = false
																						}
																					}));

			foreach (FieldCondition condition in RecordAlertDocument.Conditions)
			{
				// A condition whose field has no series is skipped; if several conditions name the
				// same field, the last one's filter replaces the earlier ones.
				var series = _component.DataDefinition.Series.FirstOrDefault(candidate => ((RecordSeries) candidate).FieldPath == condition.FieldPath);
				if (series != null)
				{
					series.DataDefinition.FilterItem = new FilterItem(condition.OperatorType, condition.Values);
				}
			}
			_component.DataDefinition.TimeSettings.ChartDateType = IxbeDor.Insight.DataDefs.Components.EChartDateType.Custom;
		}

		public override string AlertMessageText
		{
			get
			{
				// The condition text is appended only when at least one condition had an operator
				// other than None.
				if (!string.IsNullOrEmpty(_alertCondition))
				{
					return string.Format("{0} (Alert condition: {1})", base.AlertMessageText, _alertCondition);
				}
				return base.AlertMessageText;
			}
		}

		#region Properties

		private RecordAlertDocument RecordAlertDocument
		{
			get { return (RecordAlertDocument) Document; }
		}

		#endregion

		#region Implementation of BaseObjectAlertDescriptor

		public override List<object> GetObjects()
		{
			return GetObjects(DateTime.Now);
		}

		/// <summary>
		/// The window end comes in as a parameter so callers can fix it; it is also each message's
		/// Moment unless the row has a time dimension cell.
		/// </summary>
		public List<object> GetObjects(DateTime nowTime)
		{
			var res = new List<object>();

			DateTime fromDateTime = GetFromDateTime(nowTime);

			if (nowTime < fromDateTime)
			{
				return res;
			}

			_component.DataDefinition.TimeSettings.Interval = new IxbeDor.Insight.Common.TypeUtils.DateTimeInterval(fromDateTime, nowTime);

			var request = new DataRequestConfiguration();
			request.SeriesFilters.AddRange(_component.DataDefinition.Series.Select(series => new SeriesFilter(series.SeriesId)));
			request.DisplayRecords = true;
			// A non-positive max count sends a null start index together with that page size.
			request.StartResultIndex = _maxMessagesCount <= 0 ? null : (int?)0;
			request.PageSize = _maxMessagesCount;

			ComponentData componentData = CommonDataProvider.GetData(Session, Project, request, _component, Document.UserProperties);
			var hashKeys = new HashSet<RecordKey>();
			foreach (RowData rowData in componentData.DataRows)
			{
				var message = new RecordFilteredByAlertCheck {Moment = nowTime};
				for (int j = 0; j < _component.DataDefinition.Series.Count; j++)
				{
					var key = ((RecordSeries)_component.DataDefinition.Series[j]).FieldPath;
					DimensionItem field;
					_record.Items.TryGetItem(key, out field);
					// Cells are read by series position, so the returned row must list cells in
					// series order.
					CellData cell = rowData.Cells[j];

					message.RecordFields.Add(new AlertMessageField()
					{
						Key = key,
						ID = cell.Id,
						Name = field != null ? field.DisplayName : key,
						Value = cell.RawResult,
						FilterId = field != null ? RepositoryDocumentHelper.Id(field.Filter) : Guid.Empty,
						IsKeyField = RecordAlertDocument.SameFields.Contains(key)
					});

					// The cast unboxes the raw result, so the time dimension cell must hold a
					// DateTime.
					if (key == _record.TimeDimensionId)
					{
						message.Moment = (DateTime) cell.RawResult;
					}

				}

				var key2 = new RecordKey(message.RecordFields, RecordAlertDocument.SameFields);
				// Without HasCheck every row is kept; with it, a row whose key matches an earlier
				// row in this call is dropped, so the first row for each key wins.
				if (!HasCheck || !hashKeys.Contains(key2))
				{
					hashKeys.Add(key2);
					res.Add(message);
				}
			}

			return res;
		}

		public override object GetAlertMessageKey(BaseAlertMessage alertMessage)
		{
			return new RecordKey(((RecordAlertMessage)alertMessage).Fields, RecordAlertDocument.SameFields);
		}

		#endregion
	}

	/// <summary>
	/// Compares messages by the ID values of their key fields only; other fields and their values
	/// play no part.
	/// </summary>
	public class RecordKey
	{
		private readonly Dictionary<string, string> _keys;

		public RecordKey(IEnumerable<AlertMessageField> fields, IEnumerable<string> keyFields)
		{
			// ToDictionary throws if two fields with the same key name are both key fields.
			_keys = fields.Where(pair => keyFields.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.ID);
		}

		public bool Equals(RecordKey other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// Checks that every key of this instance exists in other with an equal ID; keys
			// present only in other are not examined, so an empty RecordKey equals any RecordKey.
			foreach (var key in _keys)
			{
				if (!other._keys.ContainsKey(key.Key))
				{
					return false;
				}

				if (!Equals(key.Value, other._keys[key.Key]))
				{
					return false;
				}
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj.GetType() != typeof(RecordKey))
			{
				return false;
			}
			return Equals((RecordKey)obj);
		}

		public override int GetHashCode()
		{
			// XOR over the ID hash codes ignores field names and order, so IDs "a" and "b" hash
			// the same whichever key field holds each.
			return _keys.Values.Aggregate(0, (current, value) => current ^ value.GetHashCode());
		}
	}
}
