/*
 * Points a cloned chart component at the metric or record chosen by driver filters before it is
 * rendered. PreProcessEntityDriverChanges first folds the filters of the affected driver groups
 * into one EntityFilter. A record component keeps only the series whose field paths exist in the
 * chosen record. A metric component gets a per-series filter map, then its series are moved to the
 * new metrics and its drill-downs are reconciled with the dimensions the new metrics offer. The
 * return value tells the caller whether a record or metric rewrite was attempted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Helpers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace WcfDataService.Code.PdfHelpers
{
    public static class EntityDriverProvider
    {
        /*==============================================================================================*/
        public static bool PreProcessEntityDriverChanges(this Component component,
            ProjectStorageHolder project,
            List<GroupFilter> allDimensionFilters, List<FilterGroup> affectedDriverGroups, List<Guid> parentIds, IEnumerable<IDriverGroup> groups)
        {
            // A component that has no initial state yet gets a deep clone of itself saved as that
            // state, and its data definition is taken from that clone, so later edits here do not
            // touch the original definition.
            if (component.InitialComponent == null)
            {
                component.InitialComponent = CloneUtils.DeepClone<BaseComponent>(component);
                if (component.InitialComponent is Component)
                {
                    component.DataDefinition = ((Component)component.InitialComponent).DataDefinition;
                }
            }

            // The merged filter supplies both the record id for record components and the base
            // metric id for metric components.
            var entityFilter = GetEntityFilter(allDimensionFilters, affectedDriverGroups);

            if (ComponentDescriptor.IsRecordComponent(component))
            {
                // This branch returns true even when the record cannot be loaded and the component
                // is left unchanged.
                PreProcessRecordComponent(component, project, entityFilter.RecordId);
                return true;
            }

            if (ComponentDescriptor.IsMetricComponent(component.ComponentAppearance.ComponentType))
            {
                // An empty map means no series has a usable metric filter, so the component is
                // reported as untouched.
                var entityFilters = GetEntityFilters(component, entityFilter, allDimensionFilters, parentIds, groups);
                if (entityFilters.Count > 0)
                {
                    PreProcessMetricComponent(component, project, entityFilters);
                    return true;
                }
            }

            return false;
        }
        /*==============================================================================================*/
        private static Dictionary<Guid, EntityFilter> GetEntityFilters(Component component, EntityFilter entityFilter, List<GroupFilter> allDimensionFilters, List<Guid> parentIds, IEnumerable<IDriverGroup> groups)
        {
            // Keyed by series id, holding the filter that the metric series will be switched to.
            var entityFilters = new Dictionary<Guid, EntityFilter>();
            foreach (BaseSeries baseSeries in component.DataDefinition.Series)
            {
                var metricSeries = baseSeries as MetricSeries;
                if (metricSeries != null)
                {
                    // Inside this loop a later write to the same series id replaces an earlier
                    // one, so the entry holds whatever the last matching filter wrote.
                    foreach (var groupFilter in allDimensionFilters)
                    {
                        // Copies the merged filter onto the series only when it names a real
                        // metric and is not the NoFilterSeriesId marker; when allDimensionFilters
                        // is empty, no entry is written at all.
                        if (entityFilter.MetricId != Guid.Empty && entityFilter.MetricId != Constants.NoFilterSeriesId)
                        {
                            entityFilters[metricSeries.SeriesId] = entityFilter;
                        }
                        List<string> affectedGroupNames = new List<string>();
                        foreach (var parentId in parentIds)
                        {
                            affectedGroupNames.AddRange(metricSeries.GetAffectedDriverGroups(parentId, groups));
                        }
                        // A group filter of a driver group that affects this series, through any
                        // of the parent ids, is merged on top of the base filter, provided the
                        // group filter names a metric.
                        if (affectedGroupNames.Contains(groupFilter.GroupName) && groupFilter.EntityFilter.MetricId != Guid.Empty && entityFilter.MetricId != Constants.NoFilterSeriesId)
                        {
                            entityFilters[metricSeries.SeriesId] = EntityFilter.Merge(entityFilter, groupFilter.EntityFilter);
                        }
                    }
                }
            }

            return entityFilters;
        }
        /*==============================================================================================*/
        private static void PreProcessMetricComponent(Component component, ProjectStorageHolder project, Dictionary<Guid, EntityFilter> entityFilters)
        {
            // Builds one id-to-document lookup over both plain metrics and metric groups, so a
            // filter id can refer to either kind.
            var allDocuments = project.Work.GetAllDocuments<Metric>()
                .ToDictionary(metric => metric.Id, metric => (DocumentBase)metric);
            allDocuments.AddRange(project.Work.GetAllDocuments<MetricGroupDocument>()
                .ToDictionary(metric => metric.Id, metric => (DocumentBase)metric));

            foreach (BaseSeries baseSeries in new List<BaseSeries>(component.DataDefinition.Series))
            {
                if (baseSeries is MetricSeries)
                {
                    var metricSeries = (MetricSeries)baseSeries;
                    EntityFilter entityFilter;
                    if (entityFilters.TryGetValue(metricSeries.SeriesId, out entityFilter))
                    {
                        // A filter whose metric id matches no document in the project leaves the
                        // series as it is.
                        var filterMetric = allDocuments.GetValueOrDefault(entityFilter.MetricId, null);
                        if (filterMetric == null)
                        {
                            continue;
                        }

                        var oldMetric = allDocuments.GetValueOrDefault(metricSeries.Metric.Id, null);
                        // A series is never switched between a metric and a metric group. For
                        // example, a series on a Metric whose filter points at a
                        // MetricGroupDocument is skipped.
                        if (oldMetric != null && oldMetric.GetType() !=  filterMetric.GetType())
                        {
                            continue;
                        }

                        metricSeries.Metric.Id = filterMetric.Id;
                        // Percentage display keeps its own format. Otherwise the new metric's
                        // result format is used, and only Metric documents carry one.
                        if (!baseSeries.DataDefinition.DisplayHistoricDataAsPercentage)
                        {
                            var metric = filterMetric as Metric;
                            if (metric != null && metric.ResultFormat != null)
                            {
                                baseSeries.Appearance.FormatName = metric.ResultFormat.Name;
                            }
                        }

                        if (oldMetric != null)
                        {
                            // A caption is renamed only if it still equals the old metric name, so
                            // a caption the user changed is kept.
                            if (oldMetric.Name == baseSeries.Appearance.Caption)
                            {
                                baseSeries.Appearance.Caption = filterMetric.Name;
                            }

                            if (oldMetric.Name == TextDataProvider.GetTitleText(component.ComponentAppearance) && !component.ComponentAppearance.UseCustomTitle)
                            {
                                component.ComponentAppearance.TitleHtml = TextDataProvider.GetHtmlText(
                                    string.Join(", ", component.DataDefinition.Series.Select(series => series.Appearance.Caption)));
                            }
                        }
                    }
                }
            }

            var metricsDimension = ComponentsHelper.GetMetricsDimension(component, project.Work);
            // Iterates over a copy because drill-downs are removed from the live list inside the
            // loop.
            foreach (var drillDown in new List<BaseDrillDown>(component.DataDefinition.DrillDowns))
            {
                // Dimension drill-downs that the new metrics no longer provide are dropped. Other
                // drill-down types are kept.
                if (drillDown is DimensionDrillDown && metricsDimension.FirstOrDefault(item => item.Id == drillDown.Id) == null)
                {
                    component.DataDefinition.DrillDowns.Remove(drillDown);
                }
            }


            /*Add chart drill downs*/
            var chartDimensionIds = ComponentDescriptor.GetComponentAvailableDimensions(component);
            foreach (var dimensionId in chartDimensionIds)
            {
                // Each chart dimension without a drill-down takes the first in-use drill-down
                // whose ChartDimensionId is still empty. Once that drill-down is assigned, the
                // next dimension takes the next free one.
                if (component.DataDefinition.FindFirstDrillDown(dimensionId, ECombineChart.None) == null)
                {
                    var drillDownFromDefinition =
                        component.DataDefinition
                            .DrillDowns.FirstOrDefault(item => item.InUse && string.IsNullOrEmpty(item.ChartDimensionId));
                    if (drillDownFromDefinition != null)
                    {
                        drillDownFromDefinition.ChartDimensionId = dimensionId;
                    }
                }
            }
        }
        /*==============================================================================================*/
        private static void PreProcessRecordComponent(Component component, ProjectStorageHolder project, Guid recordId)
        {
            RecordDocument record;
            // If the record does not load, the series and title stay as they were.
            if (project.Work.TryLoadDocument(recordId, out record))
            {
                // The foreach casts every series to RecordSeries, so a record component whose
                // series are of another type raises InvalidCastException. It iterates over a copy
                // because unmatched series are removed during the loop.
                foreach (RecordSeries series in new List<BaseSeries>(component.DataDefinition.Series))
                {
                    // Series whose field path exists in the new record are repointed to it. The
                    // others are removed, because the record cannot supply their data.
                    if (record.Items.Contains(series.FieldPath))
                    {
                        series.Record = new DocumentReference<RecordDocument>(recordId);
                    }
                    else
                    {
                        component.DataDefinition.Series.Remove(series);
                    }
                }

                // A custom title is kept. Otherwise the title becomes the record's name.
                if (!component.ComponentAppearance.UseCustomTitle)
                {
                    component.ComponentAppearance.TitleHtml = TextDataProvider.GetHtmlText(record.Name);
                }
            }
        }
        /*==============================================================================================*/
        private static EntityFilter GetEntityFilter(List<GroupFilter> allDimensionFilters, List<FilterGroup> affectedDriverGroups)
        {
            // Starts from a default EntityFilter, which is returned unchanged when no group
            // matches.
            var entityFilter = new EntityFilter();
            foreach (var groupFilter in allDimensionFilters)
            {
                // Matching builds a FilterGroup from the group name and relies on how FilterGroup
                // compares for equality. Every matching group's filter is merged into the running
                // result in list order.
                if (affectedDriverGroups.Contains(new FilterGroup(groupFilter.GroupName)))
                {
                    entityFilter = EntityFilter.Merge(entityFilter, groupFilter.EntityFilter);
                }
            }

            return entityFilter;
        }
    }
}
