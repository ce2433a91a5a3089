/*
 * Declares the contract a document service client uses to reach the data service: project
 * selection, sign-in, job control, history, named properties, server logging, database version
 * checks, mail settings, load completion and license updates.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage;

namespace Ixbedor.Insight.DocumentServiceClient
{
    public interface IDataServiceClient
    {
        void SetProjectId(Guid projectId);

        Guid GetProjectId();

        /// <summary>
        /// Two results reach the caller, a Guid as the return value and the signed-in user through
        /// the out parameter.
        /// </summary>
        Guid Login(ParametersDictionary parameters, out User user);

        void Logout();

        void SetJobStatus(long jobId, ExecutionStatus status);

        void RunJob(long jobId);

        string GetJobErrors(long jobId, int count);

        List<HistoryItem> LoadHistory(HistoryItemsFilter filter);

        void SaveHistory(List<HistoryItem> historyItems);

        /// <summary>
        /// The connection information defaults to null, so callers may leave it out.
        /// </summary>
        string GetProperty(string propertyName, ConnectionInformation connectionInfo = null);

        void SetProperty(string propertyName, string value, ConnectionInformation connectionInfo = null);

        void AddServerLog(Guid id, LogItem item, Guid sessionId);

        void ClearServerLog(int indays, Guid sessionId);

        void CheckDbVersion();

        EMailNotificationsSettings GetMailNotificationsSettings();

        void DataLoadComplete(InfoContainer[] infos);

        /// <summary>
        /// A read-write property, kept separate from the project id methods above.
        /// </summary>
        string ProjectName { get; set; }

        void UpdateLicense();
    }
}
