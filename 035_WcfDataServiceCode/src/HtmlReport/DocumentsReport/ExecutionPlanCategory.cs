/*
 * Builds the "Execution plan" section of the documents report: GetDocuments loads every
 * ExecutionPlan in the project's work storage and turns each into a ReportInsightDocument. For
 * each plan it adds the description, then scheduling (AddScheduling, which hands the schedule type
 * to AddScheduleInfo), then a Steps child (AddSteps, which sends each step to a method for its
 * type), then usages. Every per-type method starts from AddBaseStepDocumentation and may list
 * linked documents through AddStepDocuments or AddStepDocumentReferences. The class keeps no state
 * of its own; each call works on the document it is given and the project's stored documents.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal class ExecutionPlanCategory : IReportCategory
    {
        public string CategoryName
        {
            get { return "Execution plan"; }
        }


        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            List<ReportInsightDocument> documents = new List<ReportInsightDocument>();
            foreach (ExecutionPlan executionPlan in project.Work.GetAllDocuments<ExecutionPlan>())
            {
                // The document is added to the list before any section is filled, so a plan whose
                // sections throw still appears in the report, carrying the error.
                ReportInsightDocument document = ReportInsightDocument.CreateReportDocument(executionPlan);
                documents.Add(document);
                // Sections are filled in a fixed order; an exception in one skips every later
                // section of that plan only, and the loop goes on with the next plan.
                try
                {
                    document.Add("Description", executionPlan.DocumentDescription);
                    AddScheduling(document, session, project, executionPlan);
                    AddSteps(document, session, project, executionPlan);
                    DocumentationHelper.AddUsages(document, session, project, executionPlan);
                }
                catch (System.Exception e)
                {
                    document.AddError(e);
                }
            }
            return documents.AsEnumerable();
        }

        /// <summary>
        /// Adds a Steps child under the plan document and one child per step, in the plan's own
        /// step order.
        /// </summary>
        private void AddSteps(ReportInsightDocument document, Session session, ProjectStorageHolder project, ExecutionPlan executionPlan)
        {
            // A plan with no steps gets no Steps child at all, rather than an empty one.
            if (executionPlan.Steps.Count == 0)
            {
                return;
            }
            ReportInsightDocument stepsDocument = document.AddChildDocument("Steps",false);
            foreach (ExecutionStep step in executionPlan.Steps)
            {
                // The first matching type wins, so a step type that derives from another listed
                // type must be tested before it.
                if (step is CodeExecutionStep)
                {
                    AddCodeExecutionStepDocumentation(stepsDocument, session, project, (CodeExecutionStep)step);
                }
                else if (step is EventExecutionStep)
                {
                    AddRecordExecutionStepDocumentation(stepsDocument, session, project, (EventExecutionStep)step);
                }
                else if (step is MetricExecutionStep)
                {
                    AddMetricExecutionStepDocumentation(stepsDocument, session, project, (MetricExecutionStep)step);
                }
                else if (step is ProcessExecutionStep)
                {
                    AddProcessExecutionStepDocumentation(stepsDocument, session, project, (ProcessExecutionStep)step);
                }
                else if (step is QueryExecutionStep)
                {
                    AddQueryExecutionStepDocumentation(stepsDocument, session, project, (QueryExecutionStep)step);
                }
                else if (step is RunExternalProgramStep)
                {
                    AddExternalProgramStepDocumentation(stepsDocument, session, project, (RunExternalProgramStep)step);
                }
                else if (step is RunFileParserJobStep)
                {
                    AddFileParserJobStepDocumentation(stepsDocument, session, project, (RunFileParserJobStep)step);
                }
                else if (step is RunFtpDownloaderTaskStep)
                {
                    AddFtpDownloaderTaskStepDocumentation(stepsDocument, session, project, (RunFtpDownloaderTaskStep)step);
                }
                else if (step is TranslationTableExecutionStep)
                {
                    AddTranslationTableExecutionStepDocumentation(stepsDocument, session, project, (TranslationTableExecutionStep)step);
                }
                else if (step is ExecutionPlanStep)
                {
                    AddExecutionPlanStepDocumentation(stepsDocument, session, project, (ExecutionPlanStep)step);
                }
                else
                {
                    // A step of any other type gets no child; instead an error naming the step is
                    // added to the plan document itself, not to the Steps child.
                    document.AddError("Unknown step", step.Name);
                }
            }
        }

        /// <summary>
        /// Creates the child shared by all step kinds, named after the step, with the given type
        /// label and the step's Active flag; the caller adds its type-specific entries to the
        /// returned document.
        /// </summary>
        private ReportInsightDocument AddBaseStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, ExecutionStep step, string type)
        {
            ReportInsightDocument stepDocument = stepsDocument.AddChildDocument(step.Name, true);
            stepDocument.Add("Type", type);
            stepDocument.AddBooleanValue("Active", step.Active);
            return stepDocument;
        }

        private void AddCodeExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, CodeExecutionStep step)
        {
            ReportInsightDocument stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "Sleep");
            // A null or empty Code is written as a single space instead of being passed on as is.
            stepDocument.Add("Code", string.IsNullOrEmpty(step.Code) ? " " : step.Code);
            // SleepTime is written with its default ToString, with no unit added.
            stepDocument.Add("Sleep time", step.SleepTime.ToString());
        }

        private void AddRecordExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session,
            ProjectStorageHolder project, EventExecutionStep step)
        {
            ReportInsightDocument stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "Record group");
            // The referenced records are the keys of the step's Events dictionary; its values are
            // not shown.
            AddStepDocumentReferences(stepDocument, session, project, "Records", step.Events.Keys.ToList());
        }

        private void AddMetricExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, MetricExecutionStep step)
        {
            // A PostAggregateStep arrives here as a MetricExecutionStep and is told apart only by
            // its label; its metrics are listed the same way.
            ReportInsightDocument stepDocument =
                AddBaseStepDocumentation(stepsDocument, session, project, step, 
                step is PostAggregateStep ? "Post aggregate" : "Metric group");
            AddStepDocumentReferences(stepDocument, session, project, "Metrics", step.Metrics);
        }

        private void AddProcessExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, ProcessExecutionStep step)
        {
            ReportInsightDocument stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "Process group");
            // Process ids come from the keys of the Processes dictionary.
            AddStepDocumentReferences(stepDocument, session, project, "Processes", step.Processes.Keys.ToList());
        }

        private void AddQueryExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, QueryExecutionStep step)
        {
            ReportInsightDocument stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "SQL query");
            DataSource dataSource;
            // If the connection id can't be loaded, dataSource is set to null explicitly and
            // AddReference receives null.
            if (!project.Work.TryLoadDocument<DataSource>(step.ConnectionId, out dataSource))
            {
                dataSource = null;
            }
            stepDocument.AddReference("Connection", dataSource);
            stepDocument.AddQueryValue("Query", step.Query);
            // FailedIfNull is the flag shown to readers as failing on an empty record set.
            stepDocument.AddBooleanValue("Failed if returns empty record set", step.FailedIfNull);
            stepDocument.Add("Notification type", step.NotificationType.ToString());
        }

        private void AddExternalProgramStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, RunExternalProgramStep step)
        {
            ReportInsightDocument stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "External program");
            stepDocument.Add("File", step.Path);
            // Sync is shown as whether the step waits for the external program to exit.
            stepDocument.AddBooleanValue("Wait for exit external program", step.Sync);
        }

        private void AddFileParserJobStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, RunFileParserJobStep step)
        {
            ReportInsightDocument stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "File parser job");
            // Batches are listed by name only, as plain items, not as links.
            AddStepDocuments(stepDocument, session, project, "Batches", step.Batches);
        }

        private void AddFtpDownloaderTaskStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, RunFtpDownloaderTaskStep step)
        {
            ReportInsightDocument stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "Ftp task");
            // Tasks, like batches, are listed by name only.
            AddStepDocuments(stepDocument, session, project, "Tasks", step.Tasks);
        }

        private void AddTranslationTableExecutionStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, TranslationTableExecutionStep step)
        {
            ReportInsightDocument stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "Translation table group");
            // Translation table ids are the keys of TranslationTableList.
            AddStepDocumentReferences(stepDocument, session, project, "Translation tables", step.TranslationTableList.Keys.ToList());
        }

        private void AddExecutionPlanStepDocumentation(ReportInsightDocument stepsDocument, Session session, ProjectStorageHolder project, ExecutionPlanStep step)
        {
            ReportInsightDocument stepDocument = AddBaseStepDocumentation(stepsDocument, session, project, step, "Execution plan");
            ExecutionPlan document;
            // The nested plan is looked up by name with an empty Guid; when found it becomes a
            // link to that plan, otherwise the bare name is written so the entry is still shown.
            if (project.Work.TryLoadDocument<ExecutionPlan>(System.Guid.Empty, step.PlanName, out document))
            {
                stepDocument.AddReference("Execution plan", document);
            }
            else
            {
                stepDocument.Add("Execution plan", step.PlanName);
            }
        }

        /// <summary>
        /// Lists the second element (the name) of each tuple as a child of one entry whose own
        /// value is empty; the Guid part is not used here. Nothing is added for an empty array.
        /// </summary>
        private void AddStepDocuments(ReportInsightDocument stepDocument, Session session, ProjectStorageHolder project, string name, System.Tuple<System.Guid, string>[] documents)
        {
            if (documents.Length > 0)
            {
                ReportDocumentItem filesItem = stepDocument.Add(name,string.Empty);
                foreach (System.Tuple<System.Guid, string> document in documents)
                {
                    filesItem.AddChild(new ReportDocumentItem(document.Item2));
                }
            }
        }

        /// <summary>
        /// Adds a references child under the given label and one link per id that loads; ids that
        /// fail to load are skipped without an error, so the list can be shorter than ids. Nothing
        /// is added for an empty list, not even the heading.
        /// </summary>
        private void AddStepDocumentReferences(ReportInsightDocument stepDocument, Session session, ProjectStorageHolder project, string name, List<System.Guid> ids)
        {
            if (ids.Count > 0)
            {
                ReportInsightDocument recordsItem = stepDocument.AddReferences(name);
                IIdentifiable document;
                foreach (System.Guid id in ids)
                {
                    // The loaded document is cast to DocumentBase for the link, so a loaded object
                    // of another type would throw InvalidCastException, which GetDocuments records
                    // on the plan.
                    if (project.Work.TryLoadDocument(id, string.Empty, out document))
                    {
                        recordsItem.AddChildReference((DocumentBase)document);
                    }
                }
            }
        }

        /// <summary>
        /// Describes when the plan runs and over what data range.
        /// </summary>
        private void AddScheduling(ReportInsightDocument document, Session session, ProjectStorageHolder project, ExecutionPlan executionPlan)
        {
            // An unscheduled plan gets a single text entry and no Scheduling child.
            if (!executionPlan.Scheduled)
            {
                document.Add("Scheduling", "No scheduled");
                return;
            }

            ReportInsightDocument schedulingDocument = document.AddChildDocument("Scheduling",false);
            Scheduling scheduling = executionPlan.Scheduling;
            AddScheduleInfo(schedulingDocument, session, project, scheduling);
            // With UseFromDateAsUsual the range starts at the last successful load date; otherwise
            // it is the end of the range shifted back by ShiftToDateValue units of
            // ShiftToDateType, e.g. a value of 2 with a day unit gives 'To date minus ' followed
            // by FormatDateTimeDuration's text for that two-day span.
            schedulingDocument.Add("From data", scheduling.UseFromDateAsUsual ?
                "Last successfull load date" : 
                string.Format("To date minus {0}", DocumentationHelper.FormatDateTimeDuration(new DateTimeDuration(scheduling.ShiftToDateValue, scheduling.ShiftToDateType))));
            // The range ends at the current time, or, when UseToDateAsUsual is false, at the
            // current time rounded to the start of the RoundToDate interval.
            schedulingDocument.Add("To data", scheduling.UseToDateAsUsual ?
                "Current time" :
                string.Format("Current time, round to the beginning of {0}", DocumentationHelper.FormatTimeInterval(scheduling.RoundToDate)));
            schedulingDocument.AddBooleanValue("Stop execution if a step fails", scheduling.CancelExecutionIfAnyStepFails);
            schedulingDocument.AddBooleanValue("Keep old from date if no record loaded", scheduling.KeepDate);
        }

        /// <summary>
        /// Adds the entry or child that says how often the plan runs, chosen by SheduleType.
        /// </summary>
        private void AddScheduleInfo(ReportInsightDocument schedulingDocument, Session session, ProjectStorageHolder project, Scheduling scheduling)
        {
            switch (scheduling.SheduleType)
            {
                case SchedulingType.Manual:
                        // Manual schedules get a plain text entry; returning here has the same
                        // effect as the break used by the other cases.
                        schedulingDocument.Add("Scheduling","Manual");
                        return;
                case SchedulingType.Interval:
                        ReportInsightDocument intervalItem =schedulingDocument.AddChildDocument("Scheduling",false);
                        intervalItem.Add("Interval", DocumentationHelper.FormatDateTimeDuration(
                            new DateTimeDuration(scheduling.IntervalValue, scheduling.IntervalType)));
                        // This compares the enum's numeric values, so it relies on the duration
                        // units being ordered from shortest to longest: shorter intervals show the
                        // daily time window (time of day of From and To), longer ones show the
                        // full start date and time.
                        if (scheduling.IntervalType < DateTimeDurationType.Day)
                        {
                            intervalItem.Add("From", scheduling.SchedulingInterval.From.TimeOfDay.ToString());
                            intervalItem.Add("To", scheduling.SchedulingInterval.To.TimeOfDay.ToString());
                        }
                        else
                        {
                            intervalItem.Add("Start time", scheduling.SchedulingInterval.From.ToString());
                        }
                        break;
                case SchedulingType.ManyTimes:
                        ReportDocumentItem daysItem = schedulingDocument.Add("Scheduling", "Every day at specific times:");
                        // Each entry of Times is read as a tick count, so 36,000,000,000 ticks
                        // (one hour) is shown as '01:00'; only hours and minutes are shown, so
                        // seconds and whole days are dropped from the text.
                        foreach (long time in scheduling.Times)
                        {
                            daysItem.AddChild(new ReportDocumentItem(new System.TimeSpan(time).ToString("hh\\:mm")));
                        }
                        break;
                default:
                        // Any other type value adds an error with no value text.
                        schedulingDocument.AddError("Unknown scheduling type", (string)null);
                        break;

            }
        }
    }
}
