/*
 * Keeps the product's web views consistent across three places: the InstallationModel's view list,
 * the virtual directories reported by WebRegistrator, and the AuthenticationObject held by the
 * admin data service. A view is created by copying the HtmlInsight\View template folder and
 * registering it, and deleted by unregistering it and removing its folder. After either, the
 * registry is refreshed with the names of all deletable views in the model. Admin calls use the
 * session id from the model's login status.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Ixbedor.Insight.DocumentServiceClient;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Resources;

namespace Ixbedor.Insight.InstallManager.Common
{
    public static class ViewManager
    {
        static readonly InstallationModel Model = InstallationModel.Instance;
        /// <summary>
        /// Compares names both ways with set semantics, ignoring the model entry named View. For
        /// example, model A, B and registered B, C give extra A and missing C, so the result is
        /// true; equal sets in any order give false.
        /// </summary>
        public static bool IsSynhronizationNeeded()
        {
            var existingInsightViews = (Model.WebDirectoryContext.Views.Where(a => a.ViewName != "View").Select(a => a.ViewName)).ToArray();
            var requiredInsightViews = (WebRegistrator.GetViews().Select(v => v.ViewName)).ToArray();
            var extraViews = existingInsightViews.Except(requiredInsightViews).ToList();
            var missingViews = requiredInsightViews.Except(existingInsightViews).ToList();
            if (extraViews.Count > 0 || missingViews.Count > 0)
            {
                return true;
            }
            return false;
        }

        public static ObservableCollection<ViewDefinition> FillViewList()
        {
            var proxy = new DataServiceProxy();
            // Get Authentication Object from Admin
            var objects = proxy.GetObjects(Model.LoginStatus.SessionId, typeof (AuthenticationObject),  null).ToList();

            // With no AuthenticationObject returned, the result is an empty list rather than an
            // error.
            if (!objects.Any())
            {
                return new ObservableCollection<ViewDefinition>();
            }

            var authObj = objects.First();
            // The four predefined application keys are excluded. Every other key becomes a view at
            // InsightHtmlName/key, with the last constructor argument false only for the key View
            // in any letter case.
            var predefinedApps = new List<string>() { "Studio", "Admin", "Themes", "DataLoad" };
            return new ObservableCollection<ViewDefinition>(((AuthenticationObject)authObj).AuthenticationTypes
                .Where(a => !predefinedApps.Contains(a.Key))
                .Select(a => new ViewDefinition(a.Key, Resource.StatusComplete,
                    $"{Model.VirtualDirs.InsightHtmlName}/{a.Key}", !a.Key.ToLower().Equals("View".ToLower()))).ToArray());
        }

        /// <summary>
        /// Treats the model's deletable views as the wanted set: missing ones are created and
        /// unwanted registered ones are deleted. Neither step touches the admin object, and
        /// CreateView called with false adds nothing to the model.
        /// </summary>
        public static void SynchronizeViews()
        {
            var existingInsightViews = WebRegistrator.GetViews();
            var deletableViews = Model.WebDirectoryContext.Views.Where(v => v.CanDelete).ToArray();
            var existingViewNames = existingInsightViews.Select(v => v.ViewName).ToArray();
            var requiredViews = deletableViews.Select(v => v.ViewName).ToArray();
            foreach (var view in deletableViews)
            {
                if (!existingViewNames.Contains(view.ViewName))
                {
                    CreateView(view.ViewName, false);
                }
            }

            foreach (var viewName in existingViewNames)
            {
                if (!requiredViews.Contains(viewName))
                {
                    DeleteView(existingInsightViews.First(v => v.ViewName == viewName), false);
                }
            }
        }

        public static void DeleteView(ViewDefinition view, bool deleteInAdmin)
        {
            WebRegistrator.UnRegisterVirtualDirectory(view.ViewPath,true);
            var physAppPath = Path.Combine(Model.InstallDirectory, $@"HtmlInsight\{view.ViewName}");
            
            if (Directory.Exists(physAppPath))
            {
                Directory.Delete(physAppPath,true);
            }

            // First throws InvalidOperationException if the admin service returns no
            // AuthenticationObject; CreateView has the same requirement.
            if (deleteInAdmin)
            {
                var proxy = new DataServiceProxy();
                // Get Authentication Object from Admin
                var authObj = proxy.GetObjects(Model.LoginStatus.SessionId, typeof(AuthenticationObject), null).First();
                ((AuthenticationObject)authObj).AuthenticationTypes.Remove(view.ViewName);
                proxy.SaveGlobalObject(Model.LoginStatus.SessionId, authObj);
            }
            // The view is removed from the model even when the admin object was left unchanged,
            // and before the registry is refreshed from the remaining deletable views.
            Model.WebDirectoryContext.Views.Remove(view);
            RegistryManager.RefreshViews(Model.WebDirectoryContext.Views.Where(v => v.CanDelete).Select(v => v.ViewName).ToArray());
        }

        public static void CreateView(string newViewName, bool createInAdmin)
        {
            var physPath = $@"{Model.VirtualDirs.InsightHtmlName}/{newViewName}";

            var sourceDirectory = Path.Combine(Model.InstallDirectory, @"HtmlInsight\View");
            var destDirectory = Path.Combine(Model.InstallDirectory, $@"HtmlInsight\{newViewName}");
            // The template is copied before registration so the virtual directory points at an
            // existing folder. The view name is then written into the copy's Web.config, not the
            // template's.
            CopyDirectory(sourceDirectory, destDirectory);

            WebRegistrator.RegisterVirtualDirectory(physPath, destDirectory);
            
            ConfigManager.ChangeViewName(Path.Combine(destDirectory, @"Web.config"), newViewName);

            // New admin entries start as Deny. Only this branch adds the view to the model, so the
            // registry refresh below includes it.
            if (createInAdmin)
            {
                var proxy = new DataServiceProxy();
                // Get Authentication Object from Admin
                var authObj = proxy.GetObjects(Model.LoginStatus.SessionId, typeof(AuthenticationObject), null).First();
                ((AuthenticationObject)authObj).AuthenticationTypes.Add(newViewName, EAuthenticationType.Deny);
                proxy.SaveGlobalObject(Model.LoginStatus.SessionId, authObj);

                var view = new ViewDefinition(newViewName, Resource.StatusComplete, physPath, true);
                Model.WebDirectoryContext.Views.Add(view);
            }
            RegistryManager.RefreshViews(Model.WebDirectoryContext.Views.Where(v => v.CanDelete).Select(v => v.ViewName).ToArray());
        }


        public static void CopyDirectory(string srcPath, string destPath)
        {
            // Adds a trailing separator so that names can be appended by concatenation: C:\a\b
            // plus x.txt gives C:\a\b\x.txt rather than C:\a\bx.txt. An empty destPath makes the
            // index negative and throws.
            if (destPath[destPath.Length - 1] != Path.DirectorySeparatorChar)
            {
                destPath = destPath + Path.DirectorySeparatorChar;
            }

            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);
            }

            // Subfolders are copied recursively. Existing files are overwritten, and files already
            // in the destination but not in the source are kept.
            foreach (var fileSystemEntry in Directory.GetFileSystemEntries(srcPath))
            {
                if (Directory.Exists(fileSystemEntry))
                {
                    CopyDirectory(fileSystemEntry, destPath + Path.GetFileName(fileSystemEntry));
                }
                else
                {
                    File.Copy(fileSystemEntry, destPath + Path.GetFileName(fileSystemEntry), true);
                }
            }
        }
    }
}
