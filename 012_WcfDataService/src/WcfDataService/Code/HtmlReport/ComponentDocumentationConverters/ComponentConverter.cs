/*
 * Builds the report document for one component, choosing what to write by the component's runtime
 * type. CreateComponentReportDocument first writes the component type. For a Component it then
 * fills series, record, process, action and time details, plus a nested section for its record
 * component. View holders, images and labels are handed to their own converters. Any other kind
 * gets only its incoming actions. An exception during filling is recorded as an error entry on the
 * document, so a partly filled document is still returned.
 */
using System;
using System.Linq;

using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class ComponentConverter
    {
        /// <summary>
        /// Series are written in a fixed order: all TT series, then all metric series, then one
        /// record section built from the record series.
        /// </summary>
        private static void FillComponentReportDocument(ReportInsightDocument document, Component component, Session session, ProjectStorageHolder project)
        {
            foreach (var series in component.DataDefinition.Series.OfType<TTSeries>())
            {
                TTSeriesConverter.FillTTSeriesReport(document, series, session, project);
            }
            foreach (var series in component.DataDefinition.Series.OfType<MetricSeries>())
            {
                MetricSeriesConverter.FillMetricSeriesReport(document, series, session, project);
            }
            // Only the first record series decides which record is referenced. The field list
            // below still walks every record series.
            var recordSeries = component.DataDefinition.Series.OfType<RecordSeries>().FirstOrDefault();
            if (recordSeries != null)
            {
                RecordDocument record;
                // If the load leaves record null, AddReference writes an "Undefined" error entry
                // under "components.record" instead of a reference.
                project.Work.TryLoadDocument(recordSeries.Record, out record);
                document.AddReference("components.record", record);
                var fieldsItem = document.AddFormatText("components.fields", "");
                foreach (var series in component.DataDefinition.Series.OfType<RecordSeries>())
                {
                    // Series that are neither in use nor requesting data are left out. An
                    // aggregated field with caption Amount and roll-up type X is written as
                    // "Amount (X)"; a plain field as "Amount".
                    if (series.InUse || series.RequestData)
                    {
                        if (series.HasAggregation)
                        {
                            fieldsItem.AddFormatString(string.Empty, "{0} ({1})", series.Appearance.Caption, series.RollUpMethod.RollUpType);
                        }
                        else
                        {
                            fieldsItem.AddFormatString(string.Empty, "{0}", series.Appearance.Caption);
                        }
                    }
                }
            }
            if (component is ProcessComponent)
            {
                Process process;
                // As with the record, a process that fails to load shows up as an "Undefined"
                // error entry under "components.process".
                project.Work.TryLoadDocument(((ProcessComponent)component).Process, out process);
                document.AddReference("components.process", process);
            }
            // Actions and time settings are written only for a component with no parent metric
            // component. A component that has one gets just its series, record and process parts.
            if (component.ParentMetricComponent == null)
            {
                ActionsConverter.FillOutgoingActionsReport(document, component, session, project);
                ActionsConverter.FillIncomingActionsReport(document, component, session, project);
                TimeSettingsConverter.FillTimeSettings(document, component.DataDefinition.TimeSettings, session, project);
            }
        }

        public static ReportInsightDocument CreateComponentReportDocument(
            BaseComponent baseComponent, Session session,
            ProjectStorageHolder project)
        {
            var componentDocument = ReportInsightDocument.CreateReportDocument(
                                                                             baseComponent.Id,
                                                                             baseComponent.Name);
            componentDocument.AddFormatString("components.type", "{0}", baseComponent.ComponentAppearance.ComponentType);
            try
            {
                if (baseComponent is Component)
                {
                    var component = baseComponent as Component;
                    FillComponentReportDocument(componentDocument, component, session, project);
                    // The record component is filled by the same method into a nested child
                    // section. It therefore gets its own series, actions and time settings, under
                    // the same parent-metric rule.
                    if (component.RecordComponent != null)
                    {
                        var recordComponent = componentDocument.AddChildDocument("components.recordComponent");
                        recordComponent.AddFormatString("components.type", "{0}", component.RecordComponent.ComponentAppearance.ComponentType);
                        FillComponentReportDocument(recordComponent, component.RecordComponent, session, project);
                    }
                }
                else if (baseComponent is ViewHolder)
                {
                    var holder = baseComponent as ViewHolder;
                    ViewHolderConverter.FillViewHolderReportDocument(componentDocument, holder, session, project);
                }
                else if (baseComponent is ImageComponent)
                {
                    var image = baseComponent as ImageComponent;
                    ImageConverter.FillImageReportDocument(componentDocument, image, session, project);
                }
                else if (baseComponent is LabelComponent)
                {
                    var label = baseComponent as LabelComponent;
                    LabelConverter.FillLabelReportDocument(componentDocument, label, session, project);
                }
                else
                {
                    // Fallback for every other component kind: only the driver groups that affect
                    // it are reported.
                    ActionsConverter.FillIncomingActionsReport(componentDocument, baseComponent, session, project);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is kept, as an entry named "error". Entries added
                // before the failure stay in the document.
                componentDocument.AddError(e);
            }
            return componentDocument;
        }
    }
}
