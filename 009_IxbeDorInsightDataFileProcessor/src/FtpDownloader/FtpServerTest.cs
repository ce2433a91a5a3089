/*
 * Tests an FTP server by wrapping it in a minimal task and creating a client for it, which is then
 * disposed. The result's message is empty when creating the client threw nothing; otherwise it
 * holds the exception's message.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Ftp;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader
{
    [DataContract]
    public class FtpServerTestResult
    {
        [DataMember]
        public string Message { get; set; }
    }
    public static class FtpServerTest
    {
        public static FtpServerTestResult CheckServer(ServerDS server)
        {
            string resultMessage = string.Empty;
            TaskDS task = new TaskDS() { Server= server };
            FtpClient client = null;
            try
            {
                // No data access manager is passed here, unlike the download path in TaskRunner,
                // which passes its own.
                client = FtpClient.Create(new DownloadTask(task), new Cancellation(), null);
            }
            catch (Exception ex)
            {
                resultMessage = ex.Message;
            }
            finally
            {
                client?.Dispose();
            }

            return new FtpServerTestResult() {Message = resultMessage};
        }
    }
}
