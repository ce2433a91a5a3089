/*
 * Gives callers a client for the data file processor service, whose job, batch, task,
 * template-preview and sheet-name calls all go over one long-operation channel built with the
 * timeout settled in the base class. Outside code gets instances only through Create, which reads
 * settings to decide whether the service is used at all. Each call passes through the base Do
 * wrapper, which reruns a call only when ProcessException reports the fault handled; this class
 * does not override ProcessException.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;

namespace Ixbedor.Insight.DocumentServiceClient 
{
    public class DataFileProcessorClient : ClientBase
    {
        readonly IDataFileProcessorService _longOperationChanel;

        /// <summary>
        /// Create passes no timeout here, so the configured one, or 300 seconds, applies.
        /// </summary>
        DataFileProcessorClient(string url, int longTimeOperationsTimeoutInSeconds = 0)
            : base(longTimeOperationsTimeoutInSeconds)
        {
            _longOperationChanel =
                ProxyFactory.CreateClientLongOperationChannel<IDataFileProcessorService>(url, Timeout);
        }

        public void RunJob(ComponentToken token, long jobId)
        {
            Do(() => _longOperationChanel.RunJob(token, jobId));
        }

        public IEnumerable<long> RunBatch(ComponentToken token, Guid batchId)
        {
            return Do(() => _longOperationChanel.RunBatch(token, batchId));
        }

        public PreviewTemplateDS PreviewTemplateFile(ComponentToken token, ParsingTemplateDS templateDs)
        {
            return Do(() => _longOperationChanel.PreviewTemplateFile(token, templateDs));
        }

        public IEnumerable<string> GetSheetNames(ComponentToken token, string fileName)
        {
            return Do(() => _longOperationChanel.GetSheetNames(token, fileName));
        }

        public static DataFileProcessorClient Create()
        {
            bool useDataFileService;
            // TryParse fails on a missing or non-boolean setting, so anything but a parsable true
            // yields null and callers must check for it.
            if (bool.TryParse(SettingsManager.GetSetting("Insight.DataFileProcessor.UseDataFileProcessorService"), out useDataFileService) && useDataFileService)
            {
                string url = SettingsManager.GetSetting("Insight.DataFileProcessor.DataFileProcessorServiceUrl");
                // Once the service is switched on, a missing URL stops creation with an exception
                // instead of returning null.
                if(string.IsNullOrEmpty(url))
                    throw new InvalidOperationException("The 'DataFileProcessorServiceUrl' attribute not defined");
                return new DataFileProcessorClient(url);
            }
            return null;
        }
        public void RunTask(ComponentToken token, Guid taskId)
        {
            Do(() => _longOperationChanel.RunTask(token, taskId));
        }
    }
}
