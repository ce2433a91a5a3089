/*
 * Builds one report document for each execution plan in the project's work storage, with its
 * description, scheduling settings, ordered step list and usages. GetDocuments drives the flow:
 * AddScheduling (with AddScheduleInfo) writes the schedule, then AddSteps routes each step by its
 * runtime type to a per-kind method. Every per-kind method starts from AddBaseStepDocumentation
 * and then adds its own fields. The list helpers create their group item only when the first entry
 * arrives, so an empty or fully unresolved list leaves no heading. An exception while filling one
 * plan is recorded on that plan's document and does not stop the remaining plans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    class ExecutionPlanCategory : IReportCategory
    {
        public string Category => "strings.searchItems.executionPlans";

        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            var documents = new List<ReportInsightDocument>();
            foreach (var executionPlan in project.Work.GetAllDocuments<ExecutionPlan>())
            {
                var rep = ReportInsightDocument.CreateReportDocument(executionPlan);

                // The document is added before the try block, so a plan that throws part way still
                // appears in the result with whatever was filled in before the failure.
                documents.Add(rep);

                try
                {
                    rep.Add("description", executionPlan.DocumentDescription);

                    AddScheduling(rep, session, project, executionPlan);
                    AddSteps(rep, session, project, executionPlan);
                    DocumentationHelper.AddUsages(rep, session, project, executionPlan);
                }
                catch (Exception e)
                {
                    // The error goes onto the same document, after any items already added for
                    // this plan, and the loop moves on to the next plan.
                    rep.AddError(e, null);
                }
            }

            // The list is built eagerly, so all plans are read and every exception is caught
            // before the caller receives anything.
            return documents.AsEnumerable();
        }

        private void AddSteps(ReportInsightDocument document, Session session, ProjectStorageHolder project, ExecutionPlan executionPlan)
        {
            // A plan without steps gets no steps group at all, not an empty one.
            if (executionPlan.Steps.Count == 0)
                return;

            var stepsDocument = document.AddChildDocument("executionPlan.steps", false);

            foreach (var step in executionPlan.Steps)
            {
                // The checks run in this order and the first match wins, so a step that is an
                // instance of more than one listed type takes the earlier branch. A step matching
                // none of them is skipped and produces no output.
                if (step is CodeExecutionStep)
                    AddCodeExecutionStepDocumentation(stepsDocument, session, project, (CodeExecutionStep)step);
                else if (step is EventExecutionStep)
                    AddRecordExecutionStepDocumentation(stepsDocument, session, project, (EventExecutionStep)step);
                else if (step is MetricExecutionStep)
                    AddMetricExecutionStepDocumentation(stepsDocument, session, project, (MetricExecutionStep)step);
                else if (step is ProcessExecutionStep)
                    AddProcessExecutionStepDocumentation(stepsDocument, session, project, (ProcessExecutionStep)step);
                else if (step is QueryExecutionStep)
                    AddQueryExecutionStepDocumentation(stepsDocument, session, project, (QueryExecutionStep)step);
                else if (step is RunExternalProgramStep)
                    AddExternalProgramStepDocumentation(stepsDocument, session, project, (RunExternalProgramStep)step);
                else if (step is RunFileParserJobStep)
                    AddFileParserJobStepDocumentation(stepsDocument, session, project, (RunFileParserJobStep)step);
                else if (step is RunFtpDownloaderTaskStep)
                    AddFtpDownloaderTaskStepDocumentation(stepsDocument, session, project, (RunFtpDownloaderTaskStep)step);
                else if (step is TranslationTableExecutionStep)
                    AddTranslationTableExecutionStepDocumentation(stepsDocument, session, project, (TranslationTableExecutionStep)step);
                else if (step is ExecutionPlanStep)
                    AddExecutionPlanStepDocumentation(stepsDocument, session, project, (ExecutionPlanStep)step);
            }
        }

        /// <summary>
        /// Creates the step's child document under the steps group, named by step.Name, and writes
        /// the type label as the key "executionPlan.stepTypes." plus type. For example, "sleep"
        /// gives "executionPlan.stepTypes.sleep". Callers add their kind-specific fields to the
        /// returned document.
        /// </summary>
        private ReportInsightDocument AddBaseStepDocumentation(
            ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, ExecutionStep step, string type)
        {
            var stepDocument = stepsDocument.AddChildDocument(step.Name, true);

            stepDocument.AddFormatText("executionPlan.stepType", @"executionPlan.stepTypes." + type);
            stepDocument.AddBooleanValue("executionPlan.stepActive", step.Active);

            return stepDocument;
        }

        private void AddCodeExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, CodeExecutionStep step)
        {
            // A CodeExecutionStep is labelled with the sleep type, and its SleepTime is written in
            // its ToString form.
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, @"sleep");

            stepDocument.Add("strings.sleepStepControl.sleepFor", step.SleepTime.ToString());
        }

        private void AddRecordExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, EventExecutionStep step)
        {
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, @"recordGroup");

            AddStepDocumentReferences(stepDocument, session, project, "strings.searchItems.records", step.Events);

        }

        private void AddMetricExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, MetricExecutionStep step)
        {
            // A PostAggregateStep reaching this method is labelled "postAgregate"; any other
            // metric step is labelled "metricGroup". Both list their metrics the same way.
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, step is PostAggregateStep ? @"postAgregate" : @"metricGroup");

            AddStepDocumentReferences(stepDocument, session, project, "strings.searchItems.metrics", step.Metrics);
        }

        private void AddProcessExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, ProcessExecutionStep step)
        {
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "processGroup");

            AddStepDocumentReferences(stepDocument, session, project, "strings.searchItems.processes", step.Processes);
        }

        private void AddQueryExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, QueryExecutionStep step)
        {
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "sqlQuery");

            // A ConnectionId that does not load leaves dataSource explicitly null, so AddReference
            // receives null here instead of the lookup throwing.
            if (!project.Work.TryLoadDocument(step.ConnectionId, out DataSource dataSource))
                dataSource = null;

            stepDocument.AddReference("strings.sqlQueryStepControl.dataSource", dataSource);
            stepDocument.AddQueryValue("query", step.Query);
            stepDocument.AddBooleanValue("strings.propertyGridProxy.executionPlanControl.failedIfReturnsEmptyRecordset", step.FailedIfNull);
            // The notification type is written through the "{0}" format, which means its ToString
            // text.
            stepDocument.AddFormatString("strings.propertyGridProxy.executionPlanControl.notificationType", "{0}", step.NotificationType);
        }

        private void AddExternalProgramStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, RunExternalProgramStep step)
        {
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, @"externalProgram");

            // The null-conditional gives an empty name when Program is null, so only a leading
            // space and the arguments remain. For example, Name "run.exe" with Arguments "-x"
            // gives "run.exe -x".
            stepDocument.Add(@"strings.externalStepControl.file", $"{step.Program?.Name} {step.Arguments}");
            stepDocument.AddBooleanValue(@"strings.externalStepControl.waitForExit", step.Sync);
        }

        private void AddFileParserJobStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, RunFileParserJobStep step)
        {
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "fileParserJob");

            AddStepDocuments(stepDocument, session, project, "strings.fileProcessor.batches", step.Batches);
        }

        private void AddFtpDownloaderTaskStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, RunFtpDownloaderTaskStep step)
        {
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "ftpTask");

            AddStepDocuments(stepDocument, session, project, "strings.fileProcessor.ftpTasks", step.Tasks);
        }

        private void AddTranslationTableExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, TranslationTableExecutionStep step)
        {
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "ttGroup");

            AddStepDocumentReferences(stepDocument, session, project, "strings.searchItems.translationTables", step.TranslationTables);
        }

        private void AddExecutionPlanStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, ExecutionPlanStep step)
        {
            var stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "execPlanGroup");

            // The lookup goes by plan name with Guid.Empty as the id. A found plan becomes a
            // reference, while a missing one still shows its stored name as plain text.
            if (project.Work.TryLoadDocument<ExecutionPlan>(Guid.Empty, step.PlanName, out var plan))
            {
                stepDocument.AddReference("executionPlan.executionPlan", plan);
            }
            else
            {
                stepDocument.Add("executionPlan.executionPlan", step.PlanName);
            }
        }

       /// <summary>
       /// The group item is created on the first entry, so an empty sequence adds nothing. Each
       /// entry becomes a child showing the tuple's string part with an empty value.
       /// </summary>
       private void AddStepDocuments(ReportInsightDocument stepDocument, Session session, ProjectStorageHolder project,string name, IEnumerable<Tuple<Guid, string>> documents)
        {
            ReportDocumentItem root=null;
            foreach (var document in documents)
            {
                if (root == null)
                    root = stepDocument.Add(name, string.Empty);

                root.AddChild(new ReportDocumentItem(document.Item2, string.Empty, null));
            }
        }

        /// <summary>
        /// Only items that load by Id and Name are listed, and unresolved ones are dropped
        /// silently. If none resolve, no group is added. A loaded element that is not a
        /// DocumentBase throws InvalidCastException, which surfaces in the catch of GetDocuments.
        /// </summary>
        private void AddStepDocumentReferences(ReportInsightDocument stepDocument, Session session, ProjectStorageHolder project,string name, IEnumerable<ExecutionStepItem> documents)
        {
            ReportInsightDocument root=null;
            foreach (var document in documents)
            {
                if (project.Work.TryLoadDocument(document.Id, document.Name, out IIdentifiable element))
                {
                    if (root == null)
                        root = stepDocument.AddReferences(name);

                    root.AddChildReference((DocumentBase)element);
                }
            }
        }

        private void AddScheduling(ReportInsightDocument document, Session session, ProjectStorageHolder project, ExecutionPlan executionPlan)
        {
            // An unscheduled plan gets a single text entry and no scheduling group.
            if (!executionPlan.Scheduled)
            {
                document.AddFormatText("strings.dataLoadManager.schedulingOptions", "executionPlan.noScheduled");
                return;
            }
            var schedulingDocument = document.AddChildDocument("strings.dataLoadManager.schedulingOptions", false);

            var scheduling = executionPlan.Scheduling;
            AddScheduleInfo(schedulingDocument, session, project, scheduling);

            // The from-date is either the last successful load date or the to-date shifted back by
            // ShiftToDateValue in ShiftToDateType units.
            if (scheduling.UseFromDateAsUsual)
                schedulingDocument.AddFormatText("strings.dataLoadManager.fromDate", "strings.dataLoadManager.lastSuccessfulLoadDate");
            else
            {
                schedulingDocument.AddFormatText("strings.dataLoadManager.fromDate", "executionPlan.toDateMinus",
                    scheduling.ShiftToDateValue, scheduling.ShiftToDateType);
            }

            // The two checks are independent; a ToDateOption other than CurrentTime or RoundToDate
            // adds no to-date entry.
            if (scheduling.ToDateOption == EToDateOption.CurrentTime)
                schedulingDocument.AddFormatText("strings.dataLoadManager.toDate", "strings.dataLoadManager.currentTime");

            if (scheduling.ToDateOption == EToDateOption.RoundToDate)
                schedulingDocument.AddFormatText("strings.dataLoadManager.toDate","executionPlan.roundToDate");

            schedulingDocument.AddBooleanValue("strings.dataLoadManager.stopIfFails", scheduling.CancelExecutionIfAnyStepFails);

            schedulingDocument.AddBooleanValue("strings.dataLoadManager.keepOld", scheduling.KeepDate);
        }

        void AddScheduleInfo(ReportInsightDocument schedulingDocument, Session session, ProjectStorageHolder project, Scheduling scheduling)
        {
            // Schedule types not named in this switch add nothing to the scheduling group.
            switch (scheduling.SheduleType)
            {
                case SchedulingType.Manual:
                    schedulingDocument.AddFormatText("strings.dataLoadManager.schedule", "strings.dataLoadManager.manual");
                    break;
                case SchedulingType.Interval:
                    // The interval is written as value then unit. For example, IntervalValue 15
                    // gives "15 " followed by the unit enum's name.
                    schedulingDocument.AddFormatString(@"strings.dataLoadManager.every", "{0} {1}", scheduling.IntervalValue, scheduling.IntervalType);
                    // Interval units shorter than a day repeat within a window, so only the
                    // window's times of day are shown; from a day on, the full start date and time
                    // is shown instead.
                    if ((int)scheduling.IntervalType < (int)IxbeDor.Insight.Common.TypeUtils.ETimeInterval.Day1)
                    {
                        // TimeOfDay uses TimeSpan's default text, so 08:30 shows as "08:30:00".
                        schedulingDocument.Add("strings.dataLoadManager.from", scheduling.SchedulingInterval.From.TimeOfDay.ToString());
                        schedulingDocument.Add("strings.dataLoadManager.to", scheduling.SchedulingInterval.To.TimeOfDay.ToString());
                    }
                    else
                        schedulingDocument.Add("excutionPlan.startTime", scheduling.SchedulingInterval.From.ToString());
                    break;
                case SchedulingType.TimesADay:
                    schedulingDocument.AddFormatText("strings.dataLoadManager.schedule", "strings.dataLoadManager.everyDay");
                    // An unlabeled item acts as the parent, and the daily run times are placed
                    // under it as children.
                    var timeRoot = schedulingDocument.Add(new ReportDocumentItem("", "", null));
                    // Times holds tick counts. For example, 324000000000 ticks is 9 hours and
                    // shows as "09:00". The hh format drops whole days, so 25 hours would show as
                    // "01:00".
                    foreach (long time in scheduling.Times)
                        timeRoot.AddChild(new ReportDocumentItem(new TimeSpan(time).ToString(@"hh\:mm"), String.Empty, null));
                    break;
            }
        }
    }
}
