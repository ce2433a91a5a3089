/*
 * Edits the style list of a dashboard theme and seeds default themes. AddStyle and RemoveStyle
 * change the theme's Styles in memory and save the whole theme through the cache's storage. If the
 * save throws, they undo the in-memory change so the object again matches what was stored.
 * LoadDefaultThemes acts only on a storage with no themes and copies every DashboardTheme from an
 * export file beside the assembly. Failures are logged as warnings rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;

namespace IxbeDor.Insight.InsightDataBaseManager.CommonInsightSettings
{
    public class DashboardThemeHelper : BaseDocumentHelper<DashboardTheme>
    {
        public const string DefaultThemesFile = "DefaultTheme.xml";

        public static void AddStyle(InsightServiceCache cache, User user, DashboardTheme theme, BaseStyle style)
        {
            // Style names must be unique within a theme, so a style with a duplicate name is not
            // added and only a warning is logged.
            if (!theme.Styles.ContainsName(style.Name))
            {
                try
                {
                    theme.Styles.Add(style);
                    cache.Storage.SaveDocument(theme, user);
                }
                catch (Exception e)
                {
                    // Undo the add so the in-memory theme again matches what storage holds after
                    // the failed save.
                    theme.Styles.Remove(style);
                    Session.Logger.WarnFormat("Couldn't add style to the theme '{0}'. {1}", theme.Name, e);
                }
            }
            else
            {
                Session.Logger.WarnFormat("Style with name '{0}' already exists.", style.Name);
            }
        }

        public static void RemoveStyle(InsightServiceCache cache, User user, DashboardTheme theme, Guid id)
        {
            // Only the first style with this id is removed; if no style has it, nothing is saved
            // or logged.
            var style = theme.Styles.FirstOrDefault(candidate => candidate.Id == id);
            if (style != null)
            {
                try
                {
                    theme.Styles.Remove(style);
                    cache.Storage.SaveDocument(theme, user);
                }
                catch (Exception e)
                {
                    theme.Styles.Add(style);
                    Session.Logger.WarnFormat("Couldn't add style to theme '{0}'. {1}", theme.Name, e);
                }
            }
        }

        public static void LoadDefaultThemes(DataDefs.IDocumentStorage storage, User user)
        {
            try
            {
                using (var cache = new InsightServiceCache(storage))
                {
                    var themes = cache.Storage.GetAllDocuments<DashboardTheme>();
                    // Any existing theme skips seeding, so defaults are written only into an empty
                    // store.
                    if (themes.Length > 0)
                    {
                        return;
                    }

                    // The path is <assembly folder>/StylesAndThemes/DefaultTheme.xml; a missing
                    // file or unreadable content ends in the catch below.
                    var data = File.ReadAllBytes(Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), "StylesAndThemes", DefaultThemesFile));
                    var exportObject = TypeConversion.DeserializeDataContract<AdminExportData>(data);
                    foreach (var dashboardThem in exportObject.Objects.OfType<DashboardTheme>())
                    {
                        storage.SaveDocument(dashboardThem, user);
                    }
                }
            }
            catch (Exception e)
            {
                // Themes saved before an error stay stored, and the remaining ones are skipped.
                Session.Logger.WarnFormat("Couldn't load default themes. Reason: {0}", e);
            }
        }

    }
}
