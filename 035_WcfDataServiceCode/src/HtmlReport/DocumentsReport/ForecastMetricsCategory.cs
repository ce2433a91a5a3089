/*
 * Builds the "Forecast metric" category of the HTML documents report, producing one
 * ReportInsightDocument per forecast metric in the project. GetDocuments maps each stored metric
 * through CreateDocument, which adds labelled rows in a fixed order: description, base document,
 * format, dimensions, regressors, layers, the three windows, and usages. Shared formatting and
 * usage lookup come from DocumentationHelper. The private Add helpers only write rows into the
 * document passed to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;


namespace WcfDataService.Code.HtmlReport.DocumentsReport {
    internal class ForecastMetricsCategory : IReportCategory {
        public string Category {
            get { return "Forecast metric"; }
        }

        private ReportInsightDocument CreateDocument(ForecastMetric metric, Session session, ProjectStorageHolder project) {
            ReportInsightDocument doc = ReportInsightDocument.CreateReportDocument(metric);
            // Any exception while describing a metric is recorded on that metric's document
            // through AddError. The report keeps the rows added so far, and the remaining metrics
            // are still processed.
            try {
                doc.Add("Description", metric.DocumentDescription);
                doc.AddReference("Based on", metric.BasedOnDocument.Document);
                // The Format row is left out when the metric has no result format.
                if (metric.ResultFormat != null) {
                    doc.Add("Format", metric.ResultFormat.Name);
                }

                DocumentationHelper.AddDimensionItems(doc, session, project, metric, "Dimensions", false);
                doc.AddBooleanValue("Independent dimensions", metric.IndependentDimensions);
                AddRegressors(doc, session, project, metric);
                AddLayers(doc, session, project, metric);
                AddTrainingWindow(doc, session, project, metric.TrainingWindow);
                AddTestWindow(doc, session, project, metric);
                AddForecastWindow(doc, session, project, metric.ForecastWindow);
                DocumentationHelper.AddUsages(doc, session, project, metric);
            } catch (Exception ex) {
                doc.AddError(ex, null);
            }

            return doc;
        }

        private void AddRegressors(ReportInsightDocument document, Session session, ProjectStorageHolder project, ForecastMetric metric) {
            // Regressors become one parent row with an empty value and one child row per
            // regressor, showing type, lag count, lag interval and lag width. With no regressors
            // the section is omitted entirely.
            if (metric.Regressors.Count > 0) {
                ReportDocumentItem item = document.Add("Regressors", string.Empty);
                foreach (Regressor regressor in metric.Regressors) {
                    string msg = string.Format("Regressor: {0}; Lag count: {1}; Lag type: {2}; Lag width: {3}", regressor.Type, regressor.LagIntervalCount, DocumentationHelper.FormatTimeInterval(regressor.LagIntervalType), regressor.LagWidth);
                    item.AddChild(new ReportDocumentItem(msg, string.Empty, null));
                }
            }
        }

        /// <summary>
        /// Always adds the test window row, worded as the last TestIntervalCount intervals; session
        /// and project are not used here.
        /// </summary>
        private static void AddTestWindow(ReportInsightDocument document, Session session, ProjectStorageHolder project, ForecastMetric metric) {
            document.Add("Test window", string.Format("The last {0} intervals", metric.TestIntervalCount));
        }

        private void AddTrainingWindow(ReportInsightDocument document, Session session, ProjectStorageHolder project, TrainingWindow trainingWindow) {
            // The wording depends on the concrete window subtype; a window of any other type, or
            // null, adds no row.
            if (trainingWindow is AllDataTrainingWindow) {
                document.Add("Training window", "All data");
            } else if (trainingWindow is StartingFromTrainingWindow) {
                // The start date is formatted with a default DateTimeFormat using the "Date"
                // format name.
                string date = DateTimeFormatAssistant.FormatDateTime(new DateTimeFormat(), ((StartingFromTrainingWindow)trainingWindow).StartingFrom, "Date", false);
                document.Add("Training window", string.Format("Starting from {0}", date));
            } else if (trainingWindow is LastIntervalsTrainingWindow) {
                document.Add("Training window", string.Format("The last {0} intervals", ((LastIntervalsTrainingWindow)trainingWindow).IntervalsCount));
            }
        }

        private void AddForecastWindow(ReportInsightDocument document, Session session, ProjectStorageHolder project, ForecastWindow forecastWindow) {
            string caption = "Forecast window";
            // Follows the same pattern as the training window: each known subtype gets its own
            // wording, and an unrecognised one adds nothing.
            if (forecastWindow is LastIntervalsForecastWindow) {
                document.Add(caption, string.Format("The last {0} intervals", ((LastIntervalsForecastWindow)forecastWindow).IntervalsCount));
            } else if (forecastWindow is UpToPeriodEndForecastWindow) {
                document.Add(caption, string.Format("Up to the end of {0}", DocumentationHelper.FormatTimeInterval(((UpToPeriodEndForecastWindow)forecastWindow).Period)));
            } else if (forecastWindow is UpToDateForecastWindow) {
                string date = DateTimeFormatAssistant.FormatDateTime(new DateTimeFormat(), ((UpToDateForecastWindow)forecastWindow).EndDate, "Date", false);
                document.Add(caption, string.Format("Up to {0}", date));
            }
        }

        private void AddLayers(ReportInsightDocument document, Session session, ProjectStorageHolder project, ForecastMetric metric) {
            // Hidden layers are listed as one parent row with one child per layer, showing its
            // kind and neuron count. The section is skipped when there are no layers.
            if (metric.HiddenLayers.Count > 0) {
                ReportDocumentItem item = document.Add("Layers", string.Empty);
                foreach (HiddenLayer layer in metric.HiddenLayers) {
                    string msg = string.Format("{0} (Neurons count: {1})", layer.LayerKind, layer.NeuronsCount);
                    item.AddChild(new ReportDocumentItem(msg, string.Empty, null));
                }
            }
        }

        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project) {
            // Select is lazy, so each document, including its usage lookups, is built only when
            // the caller enumerates the result, and rebuilt on every enumeration.
            return project.Work.GetAllDocuments<ForecastMetric>().Select(metric => CreateDocument(metric, session, project));
        }
    }
}
