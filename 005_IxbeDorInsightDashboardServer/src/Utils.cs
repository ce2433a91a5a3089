using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DashboardServer
{
    /// <summary>
    /// Static helpers for load history and record selection. The FillData calls serialise history
    /// writes through one shared lock.
    /// </summary>
    public class Utils
    {
        private static readonly object _lockObject = new object();

        /// <summary>
        /// The history date saved is the previous run's last event time only when that mode is set
        /// and a time exists. In every other case it is endDate.
        /// </summary>
        public static void FillData(SQLConfig config, Pair<Guid, DateTime?> states, DateTime endDate, string connectionId, LastEventTime saveLastEventTimeAsFrom)
        {
            lock (_lockObject)
            {
                // Throws if states.First isn't in config.Documents.
                var documentName = config.Documents[states.First].Name;
                if (saveLastEventTimeAsFrom == LastEventTime.LastRecordTime)
                {
                    if (states.Second.HasValue)
                    {
                        config.SaveHistoryData(states.First, documentName, states.Second.Value, connectionId);
                        return;
                    }
                }

                config.SaveHistoryData(states.First, documentName, endDate, connectionId);
            }
        }

        public static void FillData(SQLConfig config, Guid id, string name, DateTime date, DateTime endDate, LastEventTime saveLastEventTimeAsFrom)
        {
            // Saves under the connection id "Default".
            FillData(config, id, name, date, endDate, "Default", saveLastEventTimeAsFrom);
        }

        public static void FillData(SQLConfig config, Guid id, string name, DateTime date, DateTime endDate, string connectionId, LastEventTime saveLastEventTimeAsFrom)
        {
            lock (_lockObject)
            {
                if (saveLastEventTimeAsFrom == LastEventTime.LastRecordTime)
                {
                    config.SaveHistoryData(id, name, date, connectionId);
                    return;
                }

                config.SaveHistoryData(id, name, endDate, connectionId);
            }
        }

        public static RowDataMappers CreateMapper(IDBMappingDocument[] documents, IReadDocumentStorage storage, JobSettings settings, ProjectDefinition projectDefinition)
        {
            var mapperBuilder = new RowDataMappersBuilder(storage);

            // Documents that use R functions are replaced by their modified copies. All others
            // pass through unchanged.
            var localDocuments = documents.ToList().Select(document =>
            {
                return RExtensions.HasRFunctions(document) ?
                    RProvider.GetModifiedDocument(new Project(projectDefinition, storage), document).Document
                    : document;
            }).ToArray();

            return mapperBuilder.GetOrGenerateMapper(localDocuments);
        }

        /// <summary>
        /// Returns the Record and TranslationTable ids to process, taken from all documents or from
        /// the job's listed events. Listed plans are expanded to the ids of their active steps.
        /// </summary>
        public static List<Guid> GetProcessedRecord(IReadOnlyDictionary<Guid, DocumentDescriptor> documents, IReadDocumentStorage storage, JobSettings settings, SQLConfig config)
        {
            var result = new List<Guid>();
            if (settings.ProcessAllEvents)
            {
                result.AddRange(documents.Where(pair => pair.Value.Category == "Record" || pair.Value.Category == "TranslationTable")
                    .Select(pair => pair.Key));
            }
            else
            {
                var eventIds = settings.EventIds;
                // Names are used only when no ids are given. The lookup is by lowercase name, and
                // the ids found are added straight into settings.EventIds.
                if (settings.EventIds.Count == 0 && settings.EventNames.Count > 0)
                {
                    foreach (var name in settings.EventNames.Where(name => config.DocumentsByName.ContainsKey(name.ToLower())))
                    {
                        eventIds.AddRange(config.DocumentsByName[name.ToLower()].Select(descriptor => descriptor.Id));
                    }
                }

                foreach (var id in eventIds)
                {
                    DocumentDescriptor descriptor;
                    // Ids missing from the documents are skipped without error.
                    if (!documents.TryGetValue(id, out descriptor))
                        continue;
                    if (descriptor.Category == "Record" || descriptor.Category == "TranslationTable")
                    {
                        result.Add(id);
                    }
                    else if (descriptor.Category == "ExecutionPlan")
                    {
                        result.AddRange(ProcessPlan(storage.LoadDocument<ExecutionPlan>(id), documents, storage));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects ids from active steps and recurses into nested plans. It adds no dedup and no
        /// cycle guard, and ids from plans are added without a category check.
        /// </summary>
        private static IEnumerable<Guid> ProcessPlan(ExecutionPlan executionPlan, IReadOnlyDictionary<Guid, DocumentDescriptor> documents, IReadDocumentStorage storage)
        {
            var result = new List<Guid>();
            foreach (var step in executionPlan.Steps)
            {
                if (step.Active)
                {
                    if (step is EventExecutionStep)
                        result.AddRange(
                            (step as EventExecutionStep)
                                .Events.Select(reference => reference.Id));
                    if (step is TranslationTableExecutionStep)
                        result.AddRange(
                            (step as TranslationTableExecutionStep)
                                .TranslationTables.Select(reference => reference.Id));
                    else if (step is ExecutionPlanStep)
                    {
                        result.AddRange(ProcessPlan(storage.LoadDocument<ExecutionPlan>((step as ExecutionPlanStep).PlanId), documents, storage));
                    }
                }
            }

            return result;
        }
    }
}
