/*
 * Combines the project settings document with two values kept as database properties.
 * GetProjectSettings loads the document, or creates it if absent, and then overwrites the two
 * supported-version fields with the stored properties. SaveProjectSettings writes the document and
 * then the same two properties. The properties therefore win over whatever those fields held in
 * the document.
 */
using IxbeDor.Insight.DataDefs.DocumentModels;
using WcfDataService.Code;
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;

namespace IxbeDor.Insight.DataService.Code
{
    public sealed class ProjectSettingsProvider
    {
        public static ProjectSettings GetProjectSettings(IDocumentStorage holder)
        {
            if (holder == null)
            {
                throw new ArgumentNullException(nameof(holder));
            }

            var settings = holder.LoadOrCreateDocument<ProjectSettings>();
            // A missing property is returned as whatever PropertyManager yields for an absent key,
            // replacing the document's value.
            settings.SupportedInsightVersions = GetSupportedInsightVersions(holder.ConnectionInformation);
            settings.SupportNewInsightVersions = GetSupportNewInsightVersions(holder.ConnectionInformation);
            return settings;
        }

        public static void SaveProjectSettings(IDocumentStorage holder, Session session, ProjectSettings projectSettings)
        {
            holder.SaveDocument(projectSettings, session.User);
            // bool.ToString writes "True" or "False", which bool.TryParse reads back without
            // regard to case.
            PropertyManager.SetProperty("SupportNewInsightVersions", projectSettings.SupportNewInsightVersions.ToString(), holder.ConnectionInformation);
            // A null version list is stored as an empty string, so the property is always written.
            PropertyManager.SetProperty("SupportedInsightVersions", projectSettings.SupportedInsightVersions ?? string.Empty, holder.ConnectionInformation);
        }

        private static string GetSupportedInsightVersions(ConnectionInformation connection)
        {
            return PropertyManager.GetProperty("SupportedInsightVersions", connection);
        }

        private static bool GetSupportNewInsightVersions(ConnectionInformation connection)
        {
            // A missing or unparsable value counts as false. Only a stored true turns support on.
            return bool.TryParse(PropertyManager.GetProperty("SupportNewInsightVersions", connection),
                out bool supportNewVersions) && supportNewVersions;
        }
    }
}
