/*
 * WCF contract for running file-processing jobs, batches and tasks, previewing a parsing template
 * and listing a file's sheet names; each operation takes a ComponentToken first.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using System.ServiceModel;

namespace Ixbedor.Insight.DocumentServiceClient
{
    /// <summary>
    /// No Namespace is given here, so WCF applies its default contract namespace.
    /// </summary>
    [ServiceContract]
    public interface IDataFileProcessorService
    {
        [OperationContract]
        void RunJob(ComponentToken token, long jobId);

        [OperationContract]
        IEnumerable<long> RunBatch(ComponentToken token, Guid batchId);

        [OperationContract]
        PreviewTemplateDS PreviewTemplateFile(ComponentToken token, ParsingTemplateDS templateDs);

        [OperationContract]
        IEnumerable<string> GetSheetNames(ComponentToken token, string fileName);

        [OperationContract]
        void RunTask(ComponentToken token, Guid taskId);
    }
}
