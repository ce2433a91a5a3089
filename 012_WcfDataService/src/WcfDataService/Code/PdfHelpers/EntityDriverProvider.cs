/*
 * Retargets a component in place to the entity chosen by driver filters. The public extension
 * method first keeps a deep clone of the component as its initial state, once only. It then merges
 * the filters of the affected driver groups into one entity filter. A record component is pointed
 * at that filter's record, while each metric series of a metric component is pointed at the metric
 * or metric group picked for it. For metric components the drill-downs are then aligned with the
 * new metrics' dimensions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataProcessing;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;



namespace WcfDataService.Code.PdfHelpers
{
    public static class EntityDriverProvider
    {
        public static bool PreProcessEntityDriverChanges(this Component component, ProjectStorageHolder project, List<GroupFilter> allDimensionFilters, List<FilterGroup> affectedDriverGroups, 
            List<Guid> parentIds, IEnumerable<IDriverGroup> groups)
        {
            if (component.InitialComponent == null)
            {
                // Only when no InitialComponent exists yet is it set to a deep clone of the
                // component's current state, so the changes below are applied after that
                // snapshot is taken.
                component.InitialComponent = CloneUtils.DeepClone<BaseComponent>(component);
                if(component.InitialComponent is Component)
                {
                    // After this the component and its InitialComponent hold the same
                    // DataDefinition instance.
                    component.DataDefinition = (component.InitialComponent as Component).DataDefinition;
                }
            }
            
            var entityFilter = GetEntityFilter(allDimensionFilters, affectedDriverGroups);
            // Record components always return true here, even when the record fails to load and
            // nothing is changed.
            if (ComponentDescriptor.IsRecordComponent(component))
            {
                PreProcessRecordComponent(component, project, entityFilter.RecordId);

                return true;
            }

            // Metric components report a change only when at least one series received a filter;
            // any other component type falls through to false.
            if (ComponentDescriptor.IsMetricComponent(component.ComponentAppearance.ComponentType))
            {
                var entityFiltersForSeries = GetEntityFilters(component, entityFilter, allDimensionFilters, parentIds, groups );

                if (entityFiltersForSeries.Count > 0)
                {
                    PreProcessMetricComponent(component, project, entityFiltersForSeries);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each metric series the result ends as the combined filter, or as the combined filter
        /// merged with a matching group filter. A later matching group filter overwrites an earlier
        /// merge: if groups A and B both match, the entry becomes Merge(combined, B).
        /// </summary>
        private static Dictionary<Guid, EntityFilter> GetEntityFilters(Component component, EntityFilter entityFilter, List<GroupFilter> allDimensionFilters, List<Guid> parentIds, IEnumerable<IDriverGroup> groups )
        {
            Dictionary<Guid, EntityFilter> entityFilters = new Dictionary<Guid, EntityFilter>();
            
            foreach (BaseSeries baseSeries in component.DataDefinition.Series)
            {
                MetricSeries metricSeries = baseSeries as MetricSeries;
                if (metricSeries != null)
                {
                    foreach (GroupFilter groupFilter in allDimensionFilters)
                    {
                        // A series gets the combined driver filter only when that filter names a
                        // real metric, either non-empty or not the no-filter series id. It is set
                        // only when the series has no entry yet, so a merged filter is kept.
                        if (entityFilter.MetricId != Guid.Empty && entityFilter.MetricId != Constants.NoFilterSeriesId && !entityFilters.ContainsKey(metricSeries.SeriesId))
                        {
                            entityFilters[metricSeries.SeriesId] = entityFilter;
                        }

                        // The series' affected group names are rebuilt for every group filter,
                        // collected across all parent ids, so a name may appear more than once.
                        List<string> affectedDriverGroups = new List<string>();
                        foreach (var parentId in parentIds)
                        {
                            affectedDriverGroups.AddRange(metricSeries.GetAffectedDriverGroups(parentId, groups));

                        }

                        // The no-filter check here tests the combined filter's metric id, not the
                        // group filter's.
                        if (affectedDriverGroups.Contains(groupFilter.GroupName) && groupFilter.EntityFilter.MetricId != Guid.Empty && entityFilter.MetricId != Constants.NoFilterSeriesId)

                        {
                            entityFilters[metricSeries.SeriesId] = EntityFilter.Merge(entityFilter, groupFilter.EntityFilter);
                        }
                    }
                }
            }

            return entityFilters;
        }

        /// <summary>
        /// Series with no entry in the filter map keep their current metric.
        /// </summary>
        private static void PreProcessMetricComponent(Component component, ProjectStorageHolder project, Dictionary<Guid, EntityFilter> entityFilters)
        {
            // Metrics and metric group documents of the project's working set are put in one
            // lookup by id, so a filter may target either kind.
            Dictionary<Guid, DocumentBase> metricSnapshots = project.Work.GetAllDocuments<Metric>().ToDictionary(metric => metric.Id, metric => (DocumentBase)metric);
            metricSnapshots.AddRange(project.Work.GetAllDocuments<MetricGroupDocument>().ToDictionary(metric => metric.Id, metric => (DocumentBase)metric));

            // Iterates over a copy of the series list.
            foreach (BaseSeries baseSeries in component.DataDefinition.Series.ToList())
            {
                if (baseSeries is MetricSeries)
                {
                    MetricSeries metricSeries = (MetricSeries)baseSeries;

                    if (entityFilters.TryGetValue(metricSeries.SeriesId, out EntityFilter entityFilter))
                    {
                        // A target id that matches no document in the working set leaves the
                        // series unchanged.
                        DocumentBase metricSnapshot = metricSnapshots.GetValueOrDefault(entityFilter.MetricId, null);
                        if (metricSnapshot != null)
                        {
                            DocumentBase existingMetricSnapshot = metricSnapshots.GetValueOrDefault(metricSeries.Metric.Id, null);
                            // The swap happens only when the current metric is unknown or is the
                            // same document type as the target, so a series on a Metric is never
                            // moved to a MetricGroupDocument.
                            if (existingMetricSnapshot == null || existingMetricSnapshot.GetType() == metricSnapshot.GetType())
                            {
                                metricSeries.Metric.Id = metricSnapshot.Id;

                                // The format name is copied only when the target is a Metric with
                                // a result format and the series is not shown as a percentage.
                                if (!metricSeries.DataDefinition.DisplayHistoricDataAsPercentage)
                                {
                                    Metric metric = metricSnapshot as Metric;
                                    if (metric != null && metric.ResultFormat != null)
                                    {
                                        metricSeries.Appearance.FormatName = metric.ResultFormat.Name;
                                    }
                                }

                                if (existingMetricSnapshot != null)
                                {
                                    // A caption is replaced only while it still equals the old
                                    // metric's name, so a hand-edited caption survives.
                                    if (existingMetricSnapshot.Name == metricSeries.Appearance.Caption)
                                    {
                                        metricSeries.Appearance.Caption = metricSnapshot.Name;
                                    }

                                    if (existingMetricSnapshot.Name == TextDataProvider.GetTitleText(component.ComponentAppearance) && !component.ComponentAppearance.UseCustomTitle)
                                    {
                                        // The title becomes all series captions joined with ", ",
                                        // for example "Sales, Cost". Series later in the loop
                                        // still carry their old captions at this point.
                                        component.ComponentAppearance.TitleHtml = TextDataProvider.GetHtmlText(string.Join(", ", component.DataDefinition.Series.Select(series => series.Appearance.Caption)));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var allDimensions = ComponentsHelper.GetMetricsDimension(component, project.Work);
            // Iterates over a copy so drill-downs can be removed from the live list.
            foreach (var drillDown in new List<BaseDrillDown>(component.DataDefinition.DrillDowns))
            {
                // Only dimension drill-downs whose id is not among the component's current metric
                // dimensions are dropped.
                if (drillDown is DimensionDrillDown && allDimensions.FirstOrDefault(item => item.Id == drillDown.Id) == null)
                {
                    component.DataDefinition.DrillDowns.Remove(drillDown);
                }
            }

            // Each available dimension without a drill-down is given to the first in-use
            // drill-down with no chart dimension. Filling that drill-down's ChartDimensionId takes
            // it out of the pool, and a dimension stays unassigned once the pool is empty.
            foreach (var dimensionId in ComponentDescriptor.GetComponentAvailableDimensions(component))
            {
                if (component.DataDefinition.FindFirstDrillDown(dimensionId) == null)
                {
                    var drillDown = component.DataDefinition.DrillDowns.FirstOrDefault(item => item.InUse && string.IsNullOrEmpty(item.ChartDimensionId));
                    if (drillDown != null)
                    {
                        drillDown.ChartDimensionId = dimensionId;
                    }
                }
            }
        }

        /// <summary>
        /// If the record cannot be loaded from the working set, the component is left as it is.
        /// </summary>
        private static void PreProcessRecordComponent(Component component, ProjectStorageHolder project, Guid recordId)
        {
            RecordDocument record;
            if (project.Work.TryLoadDocument<RecordDocument>(recordId, out record))
            {
                // Every series is treated as a RecordSeries, and a copy of the list is iterated so
                // series can be removed.
                foreach (RecordSeries recordSeries in component.DataDefinition.Series.ToList())
                {
                    // A series whose field path is not in the record is removed; every other
                    // series is repointed to the record.
                    if (record.Items.Contains(recordSeries.FieldPath))
                    {
                        recordSeries.Record = new DocumentReference<RecordDocument>(recordId);
                    }
                    else
                    {
                        component.DataDefinition.Series.Remove(recordSeries);
                    }
                }

                // The title is replaced by the record's name unless the component uses a custom
                // title.
                if (!component.ComponentAppearance.UseCustomTitle)
                {
                    component.ComponentAppearance.TitleHtml = TextDataProvider.GetHtmlText(record.Name);
                }
            }
        }

        /// <summary>
        /// Starts from a new EntityFilter and merges, in list order, each dimension filter whose
        /// group appears in the affected list. With no match the fresh filter is returned
        /// unchanged.
        /// </summary>
        private static EntityFilter GetEntityFilter(List<GroupFilter> allDimensionFilters, List<FilterGroup> affectedDriverGroups)
        {
            EntityFilter entityFilter = new EntityFilter();
            foreach (GroupFilter dimensionFilter in allDimensionFilters)
            {
                // Membership is tested by wrapping the group name in a new FilterGroup, so it
                // depends on FilterGroup's equality.
                if (affectedDriverGroups.Contains(new FilterGroup(dimensionFilter.GroupName)))
                {
                    entityFilter = EntityFilter.Merge(entityFilter, dimensionFilter.EntityFilter);
                }
            }
            return entityFilter;
        }
    }

}
