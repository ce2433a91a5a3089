/*
 * Serves the operating-mode calls for local mode. Temporary download files are kept in the
 * WebServiceProvider value cache keyed by Guid rather than stored per session, so each sessionId
 * argument is ignored. Init, SaveDataLoadInfo, AddTenant and Logout do nothing.
 */
using System;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.DBCore;
using System.ServiceModel;

namespace IxbeDor.Insight.DataService.Code
{
    public class LocalModeProvider : IOperationgModeProvider
    {
        private readonly WebServiceProvider _serviceProvider;

        public LocalModeProvider(WebServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public void Init()
        {
        }

        public DownloadFileDescription LoadTempFile(Guid sessionId, Guid id)
        {
            // The cast throws InvalidCastException if the value cached under id is not a
            // DownloadFileDescription.
            return (DownloadFileDescription)_serviceProvider.GetCachedValue(id);
        }

        public void DeleteTempFile(Guid sessionId, Guid id)
        {
            _serviceProvider.RemoveCachedValue(id);
        }

        public Guid SaveTempFileData(Guid sessionId, DownloadFileDescription fileDescription)
        {
            // The Guid returned here is the key that LoadTempFile and DeleteTempFile later use to
            // reach the same cached entry.
            return _serviceProvider.SetCachedValue(fileDescription, true);
        }

        public void SaveDataLoadInfo(ComponentToken token, ProjectDefinition projectDefinition)
        {
        }

        public void AddTenant(Tenant tenant)
        {
        }

        public void Logout(Session session)
        {
        }
    }
}
