/*
 * Prepares an OLAP document for storage and keeps its child metrics in step with its measures.
 * Before save, the date format is resolved from the cube's time fields, each stored metric
 * reference is loaded, and then metrics are matched to measures by measure id, which creates,
 * updates or drops references. After save, stored child metrics that are no longer referenced are
 * deleted and the loaded or new ones are saved. The cube and connection are reported as the
 * document's references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.Olap;
using log4net;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
	internal class OlapDocumentBuilder : DocumentBuilderBase<OlapDocument>
	{
		protected override void InternalBeforeSave(OlapDocument document, IDocumentStorage storage, User user)
		{
			base.InternalBeforeSave(document, storage, user);
			applyFormat(document);
			// Metrics must be loaded before updateOlapMetrics, which matches only references with
			// a loaded Document; an unloaded reference is not matched, so its measure would get a
			// second, new metric.
			preloadMetrics(document, storage);
			updateOlapMetrics(document);
		}

		private void preloadMetrics(OlapDocument document, IDocumentStorage storage)
		{
			// A null Metrics becomes an empty list, which updateOlapMetrics and InternalAfterSave
			// then use without a null check.
			document.Metrics = document.Metrics ?? new List<OlapReference>();

			document.Metrics.ForEach(refer =>
			{
				OlapMetric metric;
				// A reference that fails to load keeps a null Document and is only logged, so
				// later steps neither match it to a measure nor save it.
				if (storage.TryLoadDocument(refer, out metric))
					refer.Document = metric;
				else
					LogManager.GetLogger(typeof(OlapDocumentBuilder))
						.WarnFormat("Metric {0} ({1}) for MDX metric {2} could not be loaded.", refer.Name, refer.Id, document.Name);
			});
		}

		private static void applyFormat(OlapDocument document)
		{
			try
			{
				// If any of the three date settings is null or empty, control goes to the catch
				// below, and the document is saved with an empty format collection instead of
				// failing.
				var hasEmptyField = new[]
				{
					document.DateTimeField,
					document.DateLevelName,
					document.DateFormatName
				}.Any(string.IsNullOrEmpty);
				if (hasEmptyField)
					throw new ArgumentException("Some fields is empty (DateTimeField, DateLevelName, DateFormatName)");
				var olapDataType = document.OlapCube.Document;
				var timeFields = olapDataType.GetTimeFields(document.DateTimeField, document.DateLevelName);
				var formatReader = new OlapTimeFormatReader();
				var timeFormats = formatReader.Read();
				// Cube date values are keyed by each pair's First; a duplicate key makes
				// ToDictionary throw ArgumentException, which the same catch handles.
				var datesDictionary = olapDataType.DateValues.ToDictionary(pair => pair.First, pair => pair.Second);
				document.ApplyedDateFormat = timeFormats.ApplyFormats(document.DateFormatName, timeFields, datesDictionary);
			}
			catch (ArgumentException e)
			{
				LogManager.GetLogger(typeof(OlapDocumentBuilder)).Error(e);
				document.ApplyedDateFormat = new OlapDrillDownTimeFormatCollection();
			}
		}

		protected override void InternalAfterSave(OlapDocument document, IDocumentStorage storage, User user)
		{
			base.InternalAfterSave(document, storage, user);
			// Stored metrics recorded as children of this document; any whose Id is no longer
			// among Metrics, such as those dropped by updateOlapMetrics, is deleted.
			var descriptors = storage.FindChildDocuments<OlapMetric>(document.Id, document.Name);
			var existsMetrric = document.Metrics.Select(reference => reference.Id).ToHashSet();
			descriptors.Where(m => !existsMetrric.Contains(m.Id)).ForEach(descriptor => storage.UnsafeDelete(descriptor.Id, descriptor.Category, user));

			// Only metrics that were loaded or newly created are saved; references whose Document
			// is null are left as they are.
			IEnumerable<OlapMetric> metricsToSave = document.Metrics.Where(r => r.Document != null).Select(reference => reference.Document);
			storage.SaveDocuments(metricsToSave, user);
		}

		protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(OlapDocument document, IDocumentStorage storage)
		{
			yield return new DocumentReferenceInfo(document.OlapCube);
			yield return new DocumentReferenceInfo(document.OlapConnection);
		}

		/// <summary>
		/// Create new metric or update exist
		/// </summary>
		/// <param name="document"></param>
		private void updateOlapMetrics(OlapDocument document)
		{
			// Example: Metrics hold loaded metrics for measures A and B, and Measures lists B and
			// C. B is found, reused and taken out of the dictionary; C is missing, so a metric is
			// created and added; A is left over and its reference removed. Two loaded metrics with
			// the same Measure make ToDictionary throw.
			var metrics = document.Metrics.Where(reference => reference.Document != null).ToDictionary(reference => reference.Document.Measure, reference => reference);
			foreach (var measure in document.Measures)
			{
				OlapReference refer;
				OlapMetric metric;

				if (metrics.TryGetValue(measure.MeasureId, out refer))
				{
					metric = refer.Document;
					metrics.Remove(measure.MeasureId);
				}
				else
				{
					// The new metric gets a fresh Guid and the measure id as its name; because it
					// is not in the dictionary, the cleanup loop below never removes it.
					metric = createMetric(document, measure);
					document.Metrics.Add(new OlapReference(metric));
				}

				updateMetric(document, metric, measure);

			}

			//remove not used measure 
			foreach (var measure in metrics)
				document.Metrics.Remove(measure.Value);
		}

		/// <summary>
		/// When creating metric, sets metric parameters constant during its creation, like parent id, olap connection. 
		/// </summary>
		/// <param name="document"></param>
		/// <param name="measure"></param>
		private static OlapMetric createMetric(OlapDocument document, OlapMeasure measure)
		{
			return new OlapMetric(Guid.NewGuid(), measure.MeasureId)
			{
				ParentId = document.Id,
				OlapConnection = document.OlapConnection,
				OlapCube = document.OlapCube,
				Measure = measure.MeasureId,
			};
		}

		/// <summary>
		/// When updating, sets metric parameters, which may varies from time to time (like formatting)
		/// </summary>
		/// <param name="document"></param>
		/// <param name="metric"></param>
		/// <param name="measure"></param>
		private static void updateMetric(OlapDocument document, OlapMetric metric, OlapMeasure measure)
		{
			metric.ResultFormat = measure.Format;
			metric.DateFormatName = document.DateFormatName;
			metric.DateLevelName = document.DateLevelName;
			metric.DateTimeField = document.DateTimeField;
			// Dimensions are cleared and rebuilt from the document on each save, so they do not
			// pile up across saves and each item carries this metric's Id.
			metric.Dimensions.Clear();

			foreach (var dimension in document.Dimensions)
			{
				var data = new MetricDimensionItem(dimension)
				{
					MetricId = metric.Id
				};
				metric.Dimensions.Add(data);
			}
		}
	}
}
