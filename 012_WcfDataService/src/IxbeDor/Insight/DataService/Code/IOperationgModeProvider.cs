/*
 * Declares operations that depend on an operating mode. They cover temporary download files keyed
 * by a session id and a file id, recording data-load info for a project, setup, adding tenants and
 * ending sessions.
 */
using System;
using System.Data.SqlClient;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.DataDefs.Tenants;

namespace IxbeDor.Insight.DataService.Code
{
    interface IOperationgModeProvider
    {
        DownloadFileDescription LoadTempFile(Guid sessionId, Guid id);
        void DeleteTempFile(Guid sessionId, Guid id);
        /// <summary>
        /// Returns a Guid, the same type as the id that LoadTempFile and DeleteTempFile take
        /// alongside the session id.
        /// </summary>
        Guid SaveTempFileData(Guid sessionId, DownloadFileDescription fileDescription);
        void SaveDataLoadInfo(ComponentToken token, ProjectDefinition projectDefinition);
        void Init();
        void AddTenant(Tenant tenant);
        void Logout(Session session);
    }
}
