/*
 * Lists the documents an execution plan points to. It walks the plan's steps and looks up each
 * referenced id among descriptors loaded from storage. Each step kind uses its own table: event
 * steps use record documents, metric steps use metrics, FTP downloader steps use tasks and file
 * parser steps use batches. Ids without a matching descriptor are skipped. Each match yields an
 * entry marked easy, whose document part is "Step " followed by the step name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    class ExecutionPlanBuilder : DocumentBuilderBase<ExecutionPlan>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(ExecutionPlan document, IDocumentStorage storage)
        {
            // Each descriptor table loads only on first use, so a plan that never reaches a given
            // step kind never loads that kind. ToDictionary throws if storage returns two
            // descriptors with the same id.
            var metrics = new Lazy<Dictionary<Guid, DocumentDescriptor>>(() => storage.LoadDescriptors<Metric>().ToDictionary(d => d.Id));
            var recordDocuments = new Lazy<Dictionary<Guid, DocumentDescriptor>>(() => storage.LoadDescriptors<RecordDocument>().ToDictionary(d => d.Id));
            var batches = new Lazy<Dictionary<Guid, DocumentDescriptor>>(() => storage.LoadDescriptors<BatchDS>().ToDictionary(d => d.Id));
            var tasks = new Lazy<Dictionary<Guid, DocumentDescriptor>>(() => storage.LoadDescriptors<TaskDS>().ToDictionary(d => d.Id));

            // The method is an iterator, so storage is read only while the caller enumerates the
            // results, and storage must still be usable at that point.
            foreach (ExecutionStep step in document.Steps)
            {
                // A step of any type other than these four adds no entries.
                if (step is EventExecutionStep)
                {
                    foreach (Guid eventGUid in (step as EventExecutionStep).Events.Select(e => e.Id))
                    {
                        if (recordDocuments.Value.ContainsKey(eventGUid))
                        {
                            DocumentDescriptor recordDocumentDescriptor = recordDocuments.Value[eventGUid];
                            DocumentReference<RecordDocument> recordReference = new DocumentReference<RecordDocument>(recordDocumentDescriptor);
                            // Example: a step named Load that lists two event ids, only one of
                            // them known, yields a single entry with the part "Step Load".
                            yield return new DocumentReferenceInfo(recordReference) { DocumentPart = string.Format("Step {0}", step.Name), IsEasy = true };
                        }
                    }
                }
                else if (step is MetricExecutionStep)
                {
                    foreach (Guid metricGUid in (step as MetricExecutionStep).Metrics.Select(m => m.Id))
                    {
                        if (metrics.Value.ContainsKey(metricGUid))
                        {
                            DocumentDescriptor metric = metrics.Value[metricGUid];
                            DocumentReference<Metric> metricReference = new DocumentReference<Metric>(metric);
                            yield return new DocumentReferenceInfo(metricReference) { DocumentPart = string.Format("Step {0}", step.Name), IsEasy = true };
                        }
                    }
                }
                else if (step is RunFtpDownloaderTaskStep)
                {
                    // Only Item1, the id, is used for the lookup; the string in each pair is
                    // ignored.
                    foreach (Tuple<Guid, string> pair in (step as RunFtpDownloaderTaskStep).Tasks)
                    {
                        if (tasks.Value.ContainsKey(pair.Item1))
                        {
                            DocumentDescriptor metric = tasks.Value[pair.Item1];
                            DocumentReference<TaskDS> metricReference = new DocumentReference<TaskDS>(metric);
                            yield return new DocumentReferenceInfo(metricReference) { DocumentPart = string.Format("Step {0}", step.Name), IsEasy = true };
                        }
                    }
                }
                else if (step is RunFileParserJobStep)
                {
                    foreach (Tuple<Guid, string> pair in (step as RunFileParserJobStep).Batches)
                    {
                        if (batches.Value.ContainsKey(pair.Item1))
                        {
                            DocumentDescriptor metric = batches.Value[pair.Item1];
                            DocumentReference<BatchDS> metricReference = new DocumentReference<BatchDS>(metric);
                            yield return new DocumentReferenceInfo(metricReference) { DocumentPart = string.Format("Step {0}", step.Name), IsEasy = true };
                        }
                    }
                }
            }
        }
    }
}
