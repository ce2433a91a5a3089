using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Regression;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;

namespace WcfDataService.Code
{
    /// <summary>
    /// Provides methods to retrieve document instances from InSight project and adapt them to public API.
    /// </summary>
    public static class DocumentDataProvider
    {
        /// <summary>
        /// One logger is shared by every call of this static class.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DocumentDataProvider));

        #region Methods: Public

        /// <summary>
        /// Gets all KPI definitions for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>KPI definitions</returns>
        public static List<KPISettingDefinition> GetKpIs(ProjectStorageHolder project, User user)
        {
            var definitions = new List<KPISettingDefinition>();
            foreach (var metric in DocumentsHelper.Metrics(project.Work))
            {
                // One metric that fails to convert is logged and skipped, so the list still holds
                // every metric that did convert. Callers never see the exception.
                try
                {
                    definitions.Add(CreateKPISettingDefinition(metric, project, user));
                }
                catch (Exception exception)
                {
                    Logger.Error(string.Format("Couldn't load metric '{0}'", metric.Name), exception);
                }
            }
            // The order comes from the comparison KPISettingDefinition defines. Callers get the
            // definitions sorted, not in document order.
            definitions.Sort();
            return definitions;
        }

        /// <summary>
        /// Creates the KPI definition from KPI document instance.
        /// </summary>
        /// <param name="metric">KPI document instance</param>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>KPI definition</returns>
        private static KPISettingDefinition CreateKPISettingDefinition(
            Metric metric, ProjectStorageHolder project, User user)
        {
            var definition = new KPISettingDefinition
            {
                Id = metric.Id.ToString(),
                Name = project.LocalizationTables.GetValue(metric.DisplayName, user),
                KPIType = ETypeKind.eBool,
                SaveIntoDb = metric.StoreDataToDatabase,
                DefaultFormatName = metric.ResultFormat.Name,
                Category = "Metric"
            };
            StandardMetric stdMetric = metric as StandardMetric;
            if (stdMetric != null)
            {
                DBMapping mapping = stdMetric.DBMapping;
                // Only record-on-record mappings expose RecordIds. Only root sources whose
                // document is a RecordDocument are listed. Any other metric leaves RecordIds
                // unset.
                if (mapping.IsRecordOnRecord())
                {
                    definition.RecordIds = mapping.RootSources.Where(
                        source => source.SourceDocument.DocumentType == typeof(RecordDocument))
                        .Select(source => source.SourceDocument.Id).ToList();
                }
            }

            // Default parent, which may be replaced by the grandparent below.
            definition.ParentId = metric.ParentId.ToString();

            DocumentDescriptor dr;
            // Categories that mark a document as a metric. If the metric's parent belongs to one
            // of them, the parent is itself a metric.
            string[] metricCategories = DocumentHandler.GetAccessInfo(typeof(Metric)).GetCategories();
            // In that case the metric is reported under its grandparent, so nested metrics sit
            // beside their parent in the API tree. If the descriptor is missing, ParentId keeps
            // the direct parent set above.
            if (project.Work.TryGetDescriptor(metric.ParentId, out dr) &&
                metricCategories.IndexOf(dr.Category) >= 0)
            {
                definition.ParentId = dr.ParentId.ToString();
            }

            // Only browsable dimensions become scopes. Names are localized for the user while TTId
            // and OrderBy come from the dimension's translation table.
            foreach (DimensionItem ds in metric.BrowsableDimensions)
            {
                var scopeDefinition = new KPIScopeDefinition
                {
                    Id = ds.Id,
                    Name = project.LocalizationTables.GetValue(ds.DisplayName, user),
                    TTId = ds.TranslationTable.Id(),
                    OrderBy = ds.TranslationTable.GetOrderBy(),
                    Url = ds.URLField,
                    Type = ds.Type
                };
                definition.ScopeDefinitions.Add(scopeDefinition);
            }

            return definition;
        }

        /// <summary>
        /// Gets metric documents for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>KPI definitions</returns>
        private static IEnumerable<KPISettingDefinition> GetMetricDocuments(ProjectStorageHolder project, User user)
        {
            return GetKpIs(project, user);
        }

        #endregion

        #region Methods: Public (2)

        /// <summary>
        /// Gets metric group definitions for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Metric group definitions</returns>
        public static IEnumerable<MgSettingDefinition> GetMetricGroups(ProjectStorageHolder project, User user)
        {
            // The metric definitions are built once and shared by every group. Metrics that failed
            // to load are absent from them.
            var md = GetMetricDocuments(project, user);
            var result = new List<MgSettingDefinition>();
            foreach (var metricGroup in DocumentsHelper.MetricGroups(project.Work))
            {
                result.Add(CreateMgDefinition(metricGroup, md, project, user));
            }
            return result;
        }

        /// <summary>
        /// Creates the metric group definition from metric group document instance.
        /// </summary>
        /// <param name="mg">Metric group document instance</param>
        /// <param name="metricDefs">Metric definitions</param>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Metric group definition</returns>
        private static MgSettingDefinition CreateMgDefinition(MetricGroupDocument mg,
            IEnumerable<KPISettingDefinition> metricDefs, ProjectStorageHolder project, User user)
        {
            var result = new MgSettingDefinition
            {
                Id = mg.Id.ToString(),
                Name = project.LocalizationTables.GetValue(mg.Name, user),
                Category = "MetricGroup"
            };
            result.Metrics.AddRange(mg.Metrics);

            // Matches group members to metric definitions by parsing each definition's Id back
            // into a Guid. A member with no loaded definition drops out of the interval and scope
            // steps below. It still stays in result.Metrics.
            var metricsFromGroup = mg.Metrics.Join(
                metricDefs, md => md.Metric.Id, def => new Guid(def.Id), (md, mdef) => mdef);

            // Starts from a day and keeps the interval with the smallest IntervalType among the
            // member metrics. For example, if one member's IntervalType compares below eDay, that
            // interval replaces the day. An empty group keeps the day.
            var ci = new DateTimeDuration(ETimeInterval.eDay);
            foreach (var def in metricsFromGroup.Select(m => m.CalculationInterval))
            {
                if (ci.IntervalType > def.IntervalType)
                {
                    ci = def;
                }
            }
            // Assigned once after the scan, so an empty group still gets the day interval.
            result.CalculationInterval = ci;

            // metricsFromGroup is lazy, so this enumerates the join a second time. Distinct
            // removes repeated scopes by KPIScopeDefinition equality, since several metrics often
            // share a dimension.
            var scopes = metricsFromGroup.SelectMany(m => m.ScopeDefinitions).Distinct();
            result.ScopeDefinitions.AddRange(scopes);

            // The synthetic "Metric Name" scope is added only when no member metric already
            // supplies one. This way the group never lists it twice.
            if (result.ScopeDefinitions.All(sd => sd.Id != "Metric Name"))
            { //Default metric element needed by applications
                var defaultMetricElement = new KPIScopeDefinition
                {
                    Id = "Metric Name",
                    Name = project.LocalizationTables.GetValue("Metric Name", user)
                };
                result.ScopeDefinitions.Add(defaultMetricElement);
            }

            return result;
        }

        #endregion

        #region Methods: Public (3)

        /// <summary>
        /// Gets record definitions for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Record definitions</returns>
        public static IEnumerable<RecordDefinition> GetRecords(ProjectStorageHolder project, User user)
        {
            var result = new List<RecordDefinition>();
            foreach (var record in DocumentsHelper.Records(project.Work))
            {
                // Records whose events are never saved to the repository have no data to query, so
                // they are left out.
                if (record.SaveEventToRepository != EEventSavingMode.eNone)
                {
                    result.Add(GetRecordDefinition(record, project, user));
                }
            }
            // Sorted by RecordDefinition's own comparison.
            result.Sort();
            return result;
        }

        /// <summary>
        /// Creates the record definition from record document instance.
        /// </summary>
        /// <param name="record">Record document instance</param>
        /// <param name="project">Project storage</param>
        /// <param name="user">User object</param>
        /// <returns>Record definition</returns>
        public static RecordDefinition GetRecordDefinition(RecordDocument record,
            ProjectStorageHolder project, User user)
        {
            var definition = new RecordDefinition
            {
                Id = record.Id.ToString(),
                Name = project.LocalizationTables.GetValue(record.Name, user),
                ParentId = record.ParentId.ToString(),
                TimeFieldId = record.TimeDimensionId
            };

            foreach (DimensionItem ds in record.Items)
            {
                var definitionField = new RecordFieldDefinition
                {
                    Id = ds.Id,
                    ParentId = definition.Id,
                    Type = ds.Type,
                    TTId = ds.TranslationTable.Id(),
                    OrderBy = ds.TranslationTable.GetOrderBy(),
                    Name = project.LocalizationTables.GetValue(ds.DisplayName, user),
                    KeyField = ds.KeyField,
                    DisplayField = ds.DisplayField,
                    CategoryField = ds.CategoryField,
                    IsEditable = ds.IsEditable,
                    UrlField = ds.URLField,
                    HtmlEncode = ds.HtmlEncode
                };
                // FormatName stays unset for items without a result format.
                if (ds.ResultFormat != null)
                {
                    definitionField.FormatName = ds.ResultFormat.Name;
                }
                definition.Fields.Add(definitionField);
            }
            // Fields are sorted after all are added, using RecordFieldDefinition's comparison, so
            // item order in the document does not reach the API.
            definition.Fields.Sort();

            return definition;
        }

        #endregion

        #region Methods: Public (4)

        /// <summary>
        /// Gets process definitions for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Process definitions</returns>
        public static IEnumerable<ProcessDefinition> GetProcesses(ProjectStorageHolder project, User user)
        {
            var result = new List<ProcessDefinition>();
            foreach (var process in DocumentsHelper.Processes(project.Work))
            {
                var definition = CreateProcessDefinition(process, project, user);
                result.Add(definition);
            }

            // Processes keep document order; unlike the other lists, they are not sorted.
            return result;
        }

        /// <summary>
        /// Creates the process definition from process document instance.
        /// </summary>
        /// <param name="process">Process document instance</param>
        /// <param name="project">Project storage</param>
        /// <param name="user">User object</param>
        /// <returns>Process definition</returns>
        private static ProcessDefinition CreateProcessDefinition(Process process, ProjectStorageHolder project, User user)
        {
            var result = new ProcessDefinition
            {
                Id = process.Id.ToString(),
                Name = project.LocalizationTables.GetValue(process.Name, user)
            };

            // Collects each process property that any step reads (input or in-out). Each id is
            // kept once, however many steps map it. Output-only mappings are not collected.
            var ids = new HashSet<string>();
            foreach (var processAttribute in process.Items)
            {
                result.ProcessAttributes.Add(GetProcessAttributeDefinition(processAttribute, project, user));
            }
            foreach (var processStep in process.Steps)
            {
                foreach (var variableMapping in processStep.VariableMapping)
                {
                    if (variableMapping.Direction == ELinkDirection.eInput ||
                        variableMapping.Direction == ELinkDirection.eInOut)
                    {
                        if (!ids.Contains(variableMapping.ProcessPropertyId))
                        {
                            ids.Add(variableMapping.ProcessPropertyId);
                        }
                    }
                }
                var stepDefinition = ConvertSteps(processStep, project, user);
                // Steps are keyed by step number. The transition loop below looks steps up by that
                // number, so every step must be added before any transition is processed.
                result.Steps.Add(stepDefinition.Index, stepDefinition);
            }
            result.ProcessIds = ids.ToList();
            // Each transition is recorded three times: forward on its start step, backward on its
            // end step, and as a drawable arrow. Both endpoint numbers must name steps added
            // above, or the lookup fails.
            foreach (var transition in process.Transitions)
            {
                // An orientation outside the four sides throws here, which aborts conversion of
                // the whole process.
                var stepArrow = ConvertTransition(transition);
                result.Steps[stepArrow.StartPoint.StepIndex].Transitions.Add(stepArrow.EndPoint.StepIndex);
                result.Steps[stepArrow.EndPoint.StepIndex].IncomingTransitions.Add(stepArrow.StartPoint.StepIndex);
                result.StepArrows.Add(stepArrow);
            }
            return result;
        }

        /// <summary>
        /// Gets the process attribute definition from process entity instance.
        /// </summary>
        /// <param name="processEntity">Process entity instance</param>
        /// <param name="project">Project storage</param>
        /// <param name="user">User object</param>
        /// <returns>Process attribute definition</returns>
        public static ProcessAttributeDefinition GetProcessAttributeDefinition(DimensionItem processEntity,
            ProjectStorageHolder project, User user)
        {
            var result = new ProcessAttributeDefinition
            {
                Id = processEntity.Id,
                Name = project.LocalizationTables.GetValue(processEntity.DisplayName, user),
                Type = processEntity.Id == "CurrentStep" ? ETypeKind.eString : processEntity.Type,
                TTId = processEntity.TranslationTable.Id(),
                OrderBy = processEntity.TranslationTable.GetOrderBy(),
            };
            return result;
        }

        /// <summary>
        /// Converts the process step instance to step definition.
        /// </summary>
        /// <param name="step">Process step</param>
        /// <param name="project">Project storage</param>
        /// <param name="user">User object</param>
        /// <returns>Process step definition</returns>
        private static ProcessStepDefinition ConvertSteps(ProcessStep step, ProjectStorageHolder project, User user)
        {
            var definition = new ProcessStepDefinition
            {
                Name = project.LocalizationTables.GetValue(step.TitleOrEvent, user),
                Index = step.Number,
                Coordinates = step.Coordinates,
                Icon = step.Image,
                IsAsynchronous = step.IsAsynchronous,
                IsFinishStep = step.IsFinishStep,
                IsRepeated = step.IsRepeated,
                IsStartStep = step.IsStartStep
            };
            return definition;
        }

        /// <summary>
        /// Converts the transition instance to transition definition.
        /// </summary>
        /// <param name="transition">Process step transition</param>
        /// <returns>Process step arrow</returns>
        private static ProcessStepArrow ConvertTransition(ProcessStepTransition transition)
        {
            return new ProcessStepArrow
            {
                StartPoint = new ProcessStepArrowPoint
                {
                    StepSide = ConvertSide(transition.SourceOrientation),
                    StepIndex = transition.SourceNumber
                },
                EndPoint = new ProcessStepArrowPoint
                {
                    StepSide = ConvertSide(transition.SinkOrientation),
                    StepIndex = transition.SinkNumber
                }
            };
        }

        /// <summary>
        /// Converts the TransitionOrientation object to ProcessStepDefinition.ERectSide object.
        /// </summary>
        /// <param name="transitionOrientation">Transition orientation</param>
        /// <returns>Rectangle side</returns>
        private static ERectSide ConvertSide(TransitionOrientation transitionOrientation)
        {
            // Maps each compass side one-to-one. Any other value is rejected rather than guessed.
            switch (transitionOrientation)
            {
                case TransitionOrientation.eNorth:
                    return ERectSide.eNorth;
                case TransitionOrientation.eSouth:
                    return ERectSide.eSouth;
                case TransitionOrientation.eEast:
                    return ERectSide.eEast;
                case TransitionOrientation.eWest:
                    return ERectSide.eWest;
                default:
                    throw new ArgumentOutOfRangeException("transitionOrientation");
            }
        }

        #endregion

        #region Methods: Public (5)

        /// <summary>
        /// Gets translation tables for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>TT definitions</returns>
        public static IEnumerable<TTDefinition> GetTranslationTables(ProjectStorageHolder project, User user)
        {
            var result = new List<TTDefinition>();
            foreach (var trTable in DocumentsHelper.TranslationTables(project.Work))
            {
                var definition = CreateTTDefinition(trTable, project, user);
                result.Add(definition);
            }

            // Sorted by TTDefinition's comparison.
            result.Sort();
            return result;
        }

        /// <summary>
        /// Creates the TT definition from TT document instance.
        /// </summary>
        /// <param name="definition">TT document instance</param>
        /// <param name="project">Project storage</param>
        /// <param name="user">User object</param>
        /// <returns>TT definition</returns>
        private static TTDefinition CreateTTDefinition(TranslationTable definition,
            ProjectStorageHolder project, User user)
        {
            var resultDef = new TTDefinition
            {
                Id = definition.Id.ToString(),
                Name = project.LocalizationTables.GetValue(definition.Name, user),
                SortById = definition.OrderByField == "Item Id"
            };
            foreach (DimensionItem ttField in definition.Items)
            {
                var ttf = new TTItemDefinition
                {
                    Id = ttField.Id,
                    Name = project.LocalizationTables.GetValue(ttField.Id, user),
                    ParentId = resultDef.Id,
                    TtId = ttField.TranslationTable.Id(),
                    Url = ttField.URLField,
                    Type = ttField.Type
                };
                resultDef.TtFields.Add(ttf);
            }
            return resultDef;
        }

        #endregion

        #region Methods: Public (6)

        /// <summary>
        /// Gets all parameter definitions for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Parameter definitions</returns>
        public static IEnumerable<ParameterDefinition> GetParameters(ProjectStorageHolder project, User user)
        {
            // The query is lazy. Documents are read and names localized each time the result is
            // enumerated, not when this method returns.
            return DocumentsHelper.Parameters(project.Work).Select(parameter => new ParameterDefinition
            {
                Id = parameter.Id.ToString(),
                Name = project.LocalizationTables.GetValue(parameter.Name, user),
                DefaultValue = parameter.DefaultValue ?? 0,
                FormatName = parameter.Type
            });
        }

        #endregion

        #region Methods: Public (7)

        /// <summary>
        /// Gets alerts instances for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Alert documents</returns>
        public static IEnumerable<BaseAlertDocument> GetAlertsDocuments(ProjectStorageHolder project, User user)
        {
            var result = new List<BaseAlertDocument>();
            foreach (var alert in DocumentsHelper.Alerts(project.Work))
            {
                // An alert is visible to admins, to its owner, or when the user's properties pass
                // the alert's filters. The true argument is passed for alerts; peer groups pass
                // false.
                if (user.IsAdmin || alert.OwnerId == user.ID ||
                    user.UserProperties.CheckFilters(alert.UserProperties, true))
                {
                    // A deep clone is returned, so writing the localized name never changes the
                    // project's own document.
                    var clone = CloneUtils.DeepClone<BaseAlertDocument>(alert);
                    clone.Name = project.LocalizationTables.GetValue(alert.Name, user);
                    result.Add(clone);
                }
            }
            return result;
        }

        #endregion

        #region Methods: Public (8)

        /// <summary>
        /// Gets report subscriptions for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Instances of report subscriptions</returns>
        public static List<ReportSubscription> GetReports(ProjectStorageHolder project, User user)
        {
            var result = new List<ReportSubscription>();
            foreach (var report in DocumentsHelper.Reports(project.Work))
            {
                // Visibility depends on the user's right for this project, report and owner,
                // checked with false as the second argument.
                if (AccessRightsHelper.CheckRight(
                    user.GetRight(project.Project.ProjectId, report.Id, report.OwnerId), false))
                {
                    var definition = CreateReportScheduleDefinition(report, project, user);
                    result.Add(definition);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the report subscription instance from report schedule instance.
        /// </summary>
        /// <param name="report">Report schedule</param>
        /// <param name="project">Project storage</param>
        /// <param name="user">User object</param>
        /// <returns>Report subscription</returns>
        private static ReportSubscription CreateReportScheduleDefinition(ReportSchedule report,
            ProjectStorageHolder project, User user)
        {
            var result = new ReportSubscription
            {
                ReportType = report.ReportType,
                IsEnabled = report.Enabled,
                Id = report.Id,
                Name = project.LocalizationTables.GetValue(report.Name, user),
                RecipientEmails = report.RecipientEMails ?? new List<string>(),
                UserEmailsSubscription = report.UsersEmailSubscription ?? new List<string>(),
                StartTime = report.StartTime,
                Interval = report.Interval,
                WeekendScheduleType = report.WeekendScheduleType
            };
            return result;
        }

        #endregion

        #region Methods: Public (9)

        /// <summary>
        /// Gets filter peer groups for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Instances of FilterPeerGroupDocument</returns>
        public static IEnumerable<FilterPeerGroupDocument> GetFilterPeerGroups(ProjectStorageHolder project, User user)
        {
            var result = new List<FilterPeerGroupDocument>();
            foreach (var pg in DocumentsHelper.FilterPeerGroups(project.Work))
            {
                // Non-admins who do not own a peer group see it only if it is public and their
                // properties pass its filters.
                if (user.IsAdmin || pg.OwnerId == user.ID ||
                    (pg.IsPublic && user.UserProperties.CheckFilters(pg.UserProperties, false)))
                {
                    // Cloned for the same reason as alerts: the localized name goes on the copy
                    // only.
                    var definition = CloneUtils.DeepClone<FilterPeerGroupDocument>(pg);
                    definition.Name = project.LocalizationTables.GetValue(pg.Name, user);
                    result.Add(definition);
                }
            }
            return result;
        }

        #endregion

        #region Methods: Public (10)

        /// <summary>
        /// Gets regressions for specified project and user.
        /// </summary>
        /// <param name="project">Project storage</param>
        /// <param name="user">User</param>
        /// <returns>Instances of RegressionDocument</returns>
        public static IEnumerable<RegressionDocument> GetRegressions(ProjectStorageHolder project, User user)
        {
            var result = new List<RegressionDocument>();
            foreach (var prr in DocumentsHelper.Regressions(project.Work))
            {
                // Regressions are filtered by the user's document rights and then cloned before
                // renaming.
                if (user.CheckDocumentRights(prr))
                {
                    var definition = CloneUtils.DeepClone<RegressionDocument>(prr);
                    definition.Name = project.LocalizationTables.GetValue(prr.Name, user);
                    result.Add(definition);
                }
            }
            return result;
        }

        #endregion

        #region Methods: Public (11)

        /// <summary>
        /// Gets the definition from specified instance if it is supported type.
        /// </summary>
        /// <param name="doc">Document instance</param>
        /// <param name="holder">Project holder</param>
        /// <param name="user">User</param>
        /// <returns>Instance of a supported type</returns>
        public static List<BaseDefinition> GetDefinition(IIdentifiable doc, ProjectStorageHolder holder, User user)
        {
            // A document is tested against the types in the order below, so the first match
            // decides the result. A metric pool expands into one definition per generated metric.
            // An empty pool returns an empty list.
            var record = doc as RecordDocument;
            var metricPool = doc as MetricPool;
            var metric = doc as Metric;
            var translationTable = doc as TranslationTable;
            var process = doc as Process;
            if (record != null)
            {
                return new[] { (BaseDefinition)GetRecordDefinition(record, holder, user) }.ToList();
            }
            if (metricPool != null)
            {
                var list = new List<BaseDefinition>();
                foreach (var gm in metricPool.GeneratedMetrics)
                {
                    // Unlike GetKpIs, a failing metric here is not caught, so one bad generated
                    // metric fails the whole call.
                    list.Add(CreateKPISettingDefinition(gm.Document, holder, user));
                }
                return list;
            }
            if (metric != null)
            {
                return new[] { (BaseDefinition)CreateKPISettingDefinition(metric, holder, user) }.ToList();
            }
            if (translationTable != null)
            {
                return new[] { (BaseDefinition)CreateTTDefinition(translationTable, holder, user) }.ToList();
            }
            if (process != null)
            {
                return new[] { (BaseDefinition)CreateProcessDefinition(process, holder, user) }.ToList();
            }
            // Unsupported type
            return new List<BaseDefinition>();
        }

        #endregion
    }
}
