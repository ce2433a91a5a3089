/*
 * Keeps DashboardSettings.DefaultTheme in step with theme saves and deletes, storing the default
 * as the theme id's string form or the string of Guid.Empty for none. Deleting a theme also clears
 * the normal and tablet default theme on every role that named it.
 */
using System;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    /// <summary>
    /// DashboardTheme builder
    /// </summary>
    internal class DashboardThemeBuilder : BaseInsightObjectBuilder<DashboardTheme>
    {
        #region Methods DocumentBuilderBase

        public override void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
            base.AfterDelete(storage, id, user);

            // Each call scans every role, once for the normal default and once for the tablet
            // default.
            ProcessDeleteDependencies(storage, user, id, (role) => role.DefaultThemeId, (role, insightObjectId) => role.DefaultThemeId = insightObjectId);
            ProcessDeleteDependencies(storage, user, id, (role) => role.DefaultTabletThemeId, (role, insightObjectId) => role.DefaultTabletThemeId = insightObjectId);

            // Removing default theme if same
            var dashboardSettings = storage.LoadOrCreateDocument<DashboardSettings>();
            var defaultTheme = dashboardSettings.DefaultTheme;
            // The setting is a string, so it is compared with the id's default Guid text form.
            if (defaultTheme == id.ToString())
            {
                dashboardSettings.DefaultTheme = Guid.Empty.ToString();
                storage.SaveDocument(dashboardSettings, user);
            }
        }

        protected override void InternalAfterSave(DashboardTheme document, IDocumentStorage storage, User user)
        {
            base.InternalAfterSave(document, storage, user);

            // Setting default theme in dashboardSettings
            var dashboardSettings = storage.LoadOrCreateDocument<DashboardSettings>();
            // Saving any theme with IsDefault makes it the default and replaces the previous one;
            // other themes' IsDefault flags are not touched here.
            if (document.IsDefault)
            {
                dashboardSettings.DefaultTheme = document.Id.ToString();
            }
            else
            {
                // Unchecking IsDefault clears the setting only when this theme was the default;
                // otherwise the current default is kept.
                if (dashboardSettings.DefaultTheme == document.Id.ToString())
                {
                    dashboardSettings.DefaultTheme = Guid.Empty.ToString();
                }
            }
            // The settings document is saved after every theme save, even when nothing changed.
            storage.SaveDocument(dashboardSettings, user);
        }
        #endregion
    }
}
