using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.MetricGroup;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Builds series for record fields and process attributes and answers what a component's
    /// series and drill-downs refer to.
    /// </summary>
    public static class ComponentsHelper
    {
        /// <summary>
        /// The series shows a metric group.
        /// </summary>
        public static bool IsMetricGroupSeries(this BaseSeries series)
        {
            return (series as MetricSeries)?.Metric is DocumentReference<MetricGroupDocument>;
        }

        /// <summary>
        /// The series shows an auto metric (a rolled-up record field).
        /// </summary>
        public static bool IsAutoMetric(this MetricSeries series)
        {
            return series?.Metric is AutoMetricReference;
        }

        /// <summary>
        /// Ids of the drill-downs in use, those of the first chart dimension first.
        /// </summary>
        public static List<string> GetDrillDownIds(Component component)
        {
            return component.DataDefinition.DrillDowns
                .Where(drillDown => drillDown.InUse)
                .OrderBy(drillDown => string.IsNullOrEmpty(drillDown.ChartDimensionId) ? 1 : 0)
                .ThenBy(drillDown => drillDown.ChartDimensionId, StringComparer.Ordinal)
                .Select(drillDown => drillDown.Id)
                .ToList();
        }

        /// <summary>
        /// The dimensions all metric series of the component have in common (a component can only
        /// drill down by a dimension each of its metrics has). Series whose metric can't be loaded
        /// and metric group series are left out; auto metrics offer the category fields of their
        /// record.
        /// </summary>
        public static DimensionItemCollection GetMetricsDimension(this Component component, IDocumentStorage storage)
        {
            DimensionItemCollection result = null;
            foreach (var series in component.DataDefinition.Series.OfType<MetricSeries>())
            {
                IEnumerable<DimensionItem> dimensions = null;
                if (series.IsAutoMetric())
                {
                    RecordDocument record;
                    if (storage.TryLoadDocument(series.Metric.Id, out record))
                        dimensions = record.Items.Where(item => item.CategoryField);
                }
                else if (!series.IsMetricGroupSeries() && series.Metric != null)
                {
                    Metric metric;
                    if (storage.TryLoadDocument(series.Metric.Id, out metric))
                        dimensions = metric.Dimensions;
                }

                if (dimensions == null)
                    continue;

                if (result == null)
                {
                    result = new DimensionItemCollection();
                    foreach (var dimension in dimensions)
                    {
                        if (!result.Contains(dimension.Id))
                            result.Add(dimension);
                    }
                }
                else
                {
                    var ids = new HashSet<string>(dimensions.Select(dimension => dimension.Id));
                    foreach (var dimension in result.ToList())
                    {
                        if (!ids.Contains(dimension.Id))
                            result.Remove(dimension.Id);
                    }
                }
            }
            return result ?? new DimensionItemCollection();
        }

        /// <summary>
        /// A series showing a record field (a translation-table series when the field has a
        /// translation table).
        /// </summary>
        public static RecordSeries GetRecordSeries(DimensionItem field, Guid recordId)
        {
            var series = GetRecordSeries(string.IsNullOrEmpty(field.DisplayName) ? field.Id : field.DisplayName,
                field.Id, recordId, field.Type, field.ResultFormat, field.TranslationTable);
            return series;
        }

        /// <summary>
        /// A series showing the field at fieldPath of the record; numbers take the result format
        /// given (else "Number").
        /// </summary>
        public static RecordSeries GetRecordSeries(string caption, string fieldPath, Guid recordId, ETypeKind type,
            InsightObjectReference<Format> resultFormat = null, DocumentReference<TranslationTable> translationTable = null)
        {
            RecordSeries series = translationTable != null && translationTable.Id != Guid.Empty
                ? new TTRecordSeries { TranslationTable = translationTable }
                : new RecordSeries();
            series.Record = new DocumentReference<RecordDocument>(recordId);
            series.FieldPath = fieldPath;
            series.Appearance.Caption = caption;
            if (resultFormat != null && !string.IsNullOrEmpty(resultFormat.Name))
            {
                series.Appearance.FormatName = resultFormat.Name;
            }
            else if (type == ETypeKind.Int || type == ETypeKind.Float)
            {
                series.Appearance.FormatName = EFormatType.Number.ToString();
            }
            return series;
        }

        /// <summary>
        /// A series showing a process attribute.
        /// </summary>
        public static ProcessAttributeSeries GetProcessAttributeSeries(DimensionItem attribute)
        {
            var series = new ProcessAttributeSeries { AttributePath = attribute.Id };
            series.Appearance.Caption = string.IsNullOrEmpty(attribute.DisplayName) ? attribute.Id : attribute.DisplayName;
            if (attribute.ResultFormat != null && !string.IsNullOrEmpty(attribute.ResultFormat.Name))
                series.Appearance.FormatName = attribute.ResultFormat.Name;
            return series;
        }

        /// <summary>
        /// The columns of a process grid: the component's own series, or, when it has none, one
        /// attribute series per item of its process (as the process alerts build their grid).
        /// </summary>
        public static IEnumerable<BaseSeries> GetProcessGridSeries(this ProcessComponent component, Project.ProjectStorageHolder project)
        {
            if (component.DataDefinition.Series.Count > 0)
                return component.DataDefinition.Series;

            DataDefs.Process.Process process;
            if (component.Process == null || !project.Work.TryLoadDocument(component.Process, out process))
                return new List<BaseSeries>();

            return process.Items.Select(item => (BaseSeries)GetProcessAttributeSeries(item)).ToList();
        }

        /// <summary>
        /// Copies the values of the properties the target's type has in common with the source's
        /// (those declared on a type both derive from), e.g. the base appearance settings into a
        /// grid appearance.
        /// </summary>
        public static void CopyBaseProperties(object source, object target)
        {
            if (source == null || target == null)
                return;

            var sourceType = source.GetType();
            foreach (var property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length != 0)
                    continue;
                if (!property.DeclaringType.IsAssignableFrom(sourceType))
                    continue;
                var setter = property.GetSetMethod();
                if (setter == null)
                    continue;
                property.SetValue(target, property.GetValue(source, null), null);
            }
        }
    }
}
