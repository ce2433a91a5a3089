/*
 * Turns one component into a report document. CreateComponentReportDocument writes the component
 * type, then picks a type-specific converter: data components go through
 * FillComponentReportDocument, and view holders, images and labels go to their own converters.
 * Anything else gets only incoming actions. FillComponentReportDocument adds one section per
 * translation-table and metric series, a record reference with its field list, and a process
 * reference. For top-level components it also adds the actions and time settings. Exceptions
 * during conversion are recorded on the document instead of propagating.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using System;
using System.Linq;

using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class ComponentConverter
    {
        /// <summary>
        /// Row order in the report follows the order of these steps: translation-table series,
        /// metric series, record, process, then actions and time settings.
        /// </summary>
        private static void FillComponentReportDocument(ReportInsightDocument document, 
                                                        Component component, 
                                                        Session session, 
                                                        ProjectStorageHolder project)
        {
            foreach (var series in component.DataDefinition.Series.OfType<TTSeries>())
            {
                TTSeriesConverter.FillTTSeriesReport(document, series, session, project);
            }

            foreach (var series in component.DataDefinition.Series.OfType<MetricSeries>())
            {
                MetricSeriesConverter.FillMetricSeriesReport(document, series, session, project);
            }

            // Only the first record series decides which record document is referenced. The field
            // list below still walks every record series.
            var recordSeries = component.DataDefinition.Series.OfType<RecordSeries>().FirstOrDefault();

            if (recordSeries != null)
            {
                RecordDocument record;
                // The boolean result is ignored, so the "Record" reference is added whether or not
                // the load succeeded.
                project.Work.TryLoadDocument(recordSeries.Record, out record);

                document.AddReference("Record", record);

                // "Fields" is a heading item with an empty value; each field becomes a child of
                // it.
                var fields = document.Add("Fields", "");

                foreach (var series in component.DataDefinition.Series.OfType<RecordSeries>())
                {
                    // Series that are neither in use nor requesting data are left out of the field
                    // list.
                    if (series.InUse || series.RequestData)
                    {
                        // Aggregated fields show their roll-up type in parentheses. For example, a
                        // caption "Sales" becomes "Sales (D)", where D is the roll-up type's
                        // description.
                        if (series.HasAggregation)
                        {
                            fields.AddChild(new ReportDocumentItem(
                                $"{series.Appearance.Caption} ({series.RollUpMethod.RollUpType.GetEnumDescription()})", "", null, null));
                            continue;
                        }

                        fields.AddChild(new ReportDocumentItem(
                            series.Appearance.Caption, "", null, null));
                    }
                }
            }

            if (component is ProcessComponent)
            {
                IxbeDor.Insight.DataDefs.Process.Process process;
                // As with the record, the reference is added regardless of whether TryLoadDocument
                // found the process.
                project.Work.TryLoadDocument(((ProcessComponent)component).Process, out process);

                document.AddReference("Process", process);
            }

            // Actions and time settings are written only for components without a parent metric
            // component. This also covers record components filled through this method from
            // CreateComponentReportDocument.
            if (component.ParentMetricComponent == null)
            {
                ActionsConverter.FillOutgoingActionsReport(document, component, session, project);
                ActionsConverter.FillIncomingActionsReport(document, component, session, project);
                TimeSettingsConverter.FillTimeSettings(document, component.DataDefinition.TimeSettings, session, project);
            }
        }

        public static ReportInsightDocument CreateComponentReportDocument(BaseComponent baseComponent, Session session, ProjectStorageHolder project)
        {
            var document = ReportInsightDocument.CreateReportDocument(baseComponent.Id, baseComponent.Name);

            // This row is written before the try block, so it stays on the document even when
            // conversion fails.
            document.Add("Component type", baseComponent.ComponentAppearance.ComponentType.GetEnumDisplayName());

            try
            {
                // A Component is tested first, ahead of the other kinds. The last branch handles
                // any other BaseComponent with incoming actions alone.
                if (baseComponent is Component)
                {
                    var component = baseComponent as Component;
                    FillComponentReportDocument(document, component, session, project);
                   
                    if (component.RecordComponent != null)
                    {
                        // The record component gets its own child section with its own type row.
                        // It is filled by FillComponentReportDocument directly, so its own record
                        // component, if any, is not expanded.
                        var recordDocument = document.AddChildDocument("Record component", false);
                        recordDocument.Add("Component type", component.RecordComponent.ComponentAppearance.ComponentType.GetEnumDisplayName());

                        FillComponentReportDocument(recordDocument, component.RecordComponent, session, project);
                    }
                }
                else if (baseComponent is ViewHolder)
                {
                    var viewHolder = baseComponent as ViewHolder;
                    ViewHolderConverter.FillViewHolderReportDocument(document, viewHolder, session, project);
                }
                else if (baseComponent is ImageComponent)
                {
                    var imageComponent = baseComponent as ImageComponent;
                    ImageConverter.FillImageReportDocument(document, imageComponent, session, project);
                }
                else if (baseComponent is LabelComponent)
                {
                    var labelComponent = baseComponent as LabelComponent;
                    LabelConverter.FillLabelReportDocument(document, labelComponent, session, project);
                }
                else
                {
                    ActionsConverter.FillIncomingActionsReport(document, baseComponent, session, project);
                }
            }
            catch (Exception exception)
            {
                // The error is added after whatever rows were written before the failure. One
                // broken component thus leaves a partial section instead of aborting the caller's
                // whole report.
                document.AddError(exception);
            }

            return document;
        }
    }
}
