/*
 * Reconciles a component's series with the record its first record series points to, then fills in
 * missing axis series for scatter and bar charts. Validate rebuilds DataDefinition.Series in place
 * before fixing the axes, so axis defaults come from the rebuilt list. Changes are logged to
 * _messages, which are returned only when addMessages is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Components.Validation
{
	internal class RecordComponentValidator
	{
		private readonly Component _component;
		private readonly IDocumentStorage _storage;
		private readonly bool _addMessages;

		private readonly List<string> _messages = new List<string>();

		public RecordComponentValidator(Component component, IDocumentStorage storage, bool addMessages)
		{
			_component = component;
			_storage = storage;
			_addMessages = addMessages;
		}

		public IEnumerable<string> Validate()
		{
			RecordDocument record = GetRecord();

			if (record != null)
			{
				ValidateSeries(record);
			}

			ValidateSeriesAxis();

			if (_addMessages)
			{
				return _messages;
			}
			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// Returns null when there is no record series or storage cannot load the record, and then
		/// the series are left unchanged.
		/// </summary>
		private RecordDocument GetRecord()
		{
			RecordSeries series = _component.DataDefinition.Series.OfType<RecordSeries>().FirstOrDefault();

			if (series != null)
			{
				if (_storage.TryLoadDocument(series.Record, out RecordDocument document))
				{
					return document;
				}
			}
			return null;
		}

		private void ValidateSeriesAxis()
		{
			EComponentType type = _component.ComponentAppearance.ComponentType;
			BaseDataDefinition definition = _component.DataDefinition;
			Guid id = definition.Series.FirstOrDefault()?.SeriesId ?? Guid.Empty;

			// Bar needs only an X axis and Scatter needs both X and Y; a missing axis falls back
			// to the first series, or to Guid.Empty when there are none.
			if (type == EComponentType.Scatter || type == EComponentType.Bar)
			{
				if (definition.FindXAxisSeries() == null)
				{
					definition.XAxisSeriesId = id;
				}
			}

			if (type == EComponentType.Scatter)
			{
				if (definition.FindYAxisSeries() == null)
				{
					definition.YAxisSeriesId = id;
				}
			}
		}

		private void ValidateSeries(RecordDocument record)
		{
			// ToDictionary throws if two record items share an Id.
			Dictionary<string, DimensionItem> fields = record.Items.ToDictionary(field => field.Id);
			HashSet<string> seriesFields = new HashSet<string>();
			RecordSeries emptyFieldSeries = null;
			List<BaseSeries> baseSeries = new List<BaseSeries>();

			// Only record series reach baseSeries, so series of other kinds are dropped when the
			// list is replaced at the end.
			foreach (BaseSeries series in _component.DataDefinition.Series)
			{
				if (series is RecordSeries recordSeries)
				{
					if (ValidateRecordSeria(recordSeries, fields))
					{
						seriesFields.Add(recordSeries.FieldPath);
						baseSeries.Add(recordSeries);

						if (String.IsNullOrEmpty(recordSeries.FieldPath) == true)
						{
							// Remembers a field-less series, such as the Count series, so that a
							// Map does not get a second one.
							emptyFieldSeries = recordSeries;
						}
					}
					else
					{
						WriteMessageRemove(recordSeries.FieldPath);
					}
				}
			}

			// Fields left after this are the ones no kept series uses. Example: fields A, B and C
			// with series on A and D give "Deleted record series D", keep A, then add series for B
			// and C.
			foreach (string fieldName in seriesFields)
			{
				fields.Remove(fieldName);
			}

			// AddRange enumerates the lazy sequence at once, so the Added messages are written
			// here.
			baseSeries.AddRange(GetNewFieldSeries(record, fields.Values));

			if (_component.ComponentAppearance.ComponentType == EComponentType.Map && emptyFieldSeries == null)
			{
				baseSeries.Add(CreatreDefaultPseudoSeries(record));
			}

			_component.DataDefinition.Series = baseSeries;
		}

		private BaseSeries CreatreDefaultPseudoSeries(RecordDocument record)
		{
			// A Count series with an empty field path, rolled up by NumberFunctionForEvent and
			// marked as not in use and not requesting data.
			RecordSeries series = ComponentsHelper.GetRecordSeries("Count", String.Empty, record.Id, ETypeKind.Int);
			series.RollUpMethod.RollUpType = KPITypeData.EStatementType.NumberFunctionForEvent;
			series.InUse = false;
			series.RequestData = false;
			return series;
		}

		private IEnumerable<BaseSeries> GetNewFieldSeries(RecordDocument record, IEnumerable<DimensionItem> newFields)
		{
			foreach (DimensionItem field in newFields)
			{
				BaseSeries series = ComponentsHelper.GetRecordSeries(field, record.Id);
				series.InUse = false;
				series.RequestData = false;
				WriteMessageAdd(field.Id);
				yield return series;
			}
		}

		private void WriteMessageRemove(string fieldPath)
		{
			if (_addMessages)
			{
				_messages.Add($"Deleted record series {fieldPath}");
			}
		}

		private void WriteMessageAdd(string fieldPath)
		{
			if (_addMessages)
			{
				_messages.Add($"Added record series {fieldPath}");
			}
		}

		private bool ValidateRecordSeria(RecordSeries recordSeria, IReadOnlyDictionary<string, DimensionItem> recordFields)
		{
			string fieldPath = recordSeria.FieldPath;
			// An empty path is accepted as it is, as the Count series has one.
			if (string.IsNullOrEmpty(fieldPath))
			{
				return true;
			}

			if (recordFields.TryGetValue(fieldPath, out DimensionItem recordField))
			{
				// A translated series survives only if the field uses the same translation table
				// and ComponentValidator accepts it; its format is not updated.
				if (recordSeria is ITTSeries series)
				{
					return recordField.TranslationTable?.Id == series.TranslationTable.Id && ComponentValidator.ValidateTTSeries(_storage, series);
				}

				UpdateRecordSeries(recordSeria, recordField);

				return true;
			}

			//Record field was not found
			return false;
		}

		private static void UpdateRecordSeries(RecordSeries series, DimensionItem recordField)
		{
			// Copies the field's format name only when the series has no custom format and the
			// field defines one.
			bool useDocumentFormat = series.Appearance.UseCustomFormat == false
				&& recordField.ResultFormat != null;

			if (useDocumentFormat)
			{
				series.Appearance.FormatName = recordField.ResultFormat.Name;
			}
		}
	}
}
