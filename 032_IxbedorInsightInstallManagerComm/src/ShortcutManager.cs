/*
 * Creates and removes Start Menu shortcuts that open the product's web pages, placed in an
 * "Insight 6.0.0" folder under the all-users Programs menu, with admin pages in an Administration
 * subfolder. Shortcut targets are built from the shared InstallationModel's web settings. A
 * cleanup routine deletes leftover shortcuts from this folder and from an older folder name.
 */
using System;
using System.IO;
using Ixbedor.Insight.InstallManager.Model;
using log4net;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class ShortcutManager
    {
        /// <summary>
        /// Replaced by a new WshShell on every CreateShortcut call.
        /// </summary>
        private static WshShell _wshShell;

        static readonly InstallationModel _model = InstallationModel.Instance;
        static readonly ILog _logger = LogManager.GetLogger(typeof (ShortcutManager));
        private const string InsightVersion = "Insight 6.0.0";

        public static void CreateShortcut(string description, string webDirectory, string fileName, string iconPath)
        {
            _logger.Debug(string.Format("CreateShortcut for {0}", fileName));

            // Create a Shell object
            _wshShell = new WshShell();

            // Create a shortcut
            string programsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
             _logger.Debug(string.Format("Path to the Start Menu/Programs for {0}", programsFolder));
            programsFolder = Path.Combine(programsFolder, InsightVersion);

            if (!Directory.Exists(programsFolder))
            {
                Directory.CreateDirectory(programsFolder);
            }

            // Admin pages are matched by prefix and the theme manager by exact name. Both go into
            // the Administration subfolder, which is created if absent.
            if (webDirectory.StartsWith(_model.VirtualDirs.InsightAdminHtmlName) || webDirectory == _model.VirtualDirs.InsightThemeManagerHtmlName)
            {
                programsFolder = Path.Combine(programsFolder, "Administration");
                if (!Directory.Exists(programsFolder))
                {
                    Directory.CreateDirectory(programsFolder);
                }
            }

            // The extension for the shortcut is ".lnk"
            string shortcutPath = Path.Combine(programsFolder, fileName + ".lnk");
            var wshShortcut = (IWshShortcut)_wshShell.CreateShortcut(shortcutPath);
            var protocol = _model.WebDirectoryContext.UseSSL ? "https" : "http";
            var computerName = _model.WebDirectoryContext.ComputerName == "127.0.0.1" ? "localhost:" + _model.WebDirectoryContext.Port : _model.WebDirectoryContext.FullComputerName;   
                 wshShortcut.TargetPath = string.Format("{0}://{1}/{2}", protocol, 
                     computerName, webDirectory);
            wshShortcut.Description = description;
            if (!string.IsNullOrEmpty(iconPath))
            {
                wshShortcut.IconLocation = iconPath;
            }

            // Save the shortcut
            wshShortcut.Save();
        }

        public static void RemoveShortcut(string fileName)
        {
            _logger.Debug(string.Format("RemoveShortcut for {0}", fileName));
            string programsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
            _logger.Debug(string.Format("Path to the Start Menu/Programs for {0}", programsFolder));
            programsFolder = Path.Combine(programsFolder, InsightVersion);

            // Unlike CreateShortcut, this method picks the Administration subfolder from four
            // fixed shortcut names, not from a web directory.
            if (fileName == "Admin Console" || fileName == "Admin Settings" || fileName == "Theme Manager" || fileName == "Themes and Formats")
            {
                programsFolder = Path.Combine(programsFolder, "Administration");
            }

            // The extension for the shortcut is ".lnk"
            var shortcutPath = Path.Combine(programsFolder, fileName + ".lnk");
            // A missing shortcut is skipped, so a second call for the same name only runs the
            // empty-folder check.
            if (File.Exists(shortcutPath))
            {
                File.Delete(shortcutPath);
            }

            // The folder that held the shortcut is deleted once it has no files or subfolders, and
            // emptying Administration removes only that subfolder. The folder must exist, or
            // GetFiles throws.
            var filesList = System.IO.Directory.GetFiles(programsFolder);
            var dirsList = System.IO.Directory.GetDirectories(programsFolder);
            if (filesList.Length == 0 && dirsList.Length == 0)
            {
                _logger.Debug(string.Format("Remove folder {0}", InsightVersion));
                Directory.Delete(programsFolder);
            }
        }

        /// <summary>
        /// Cleans both the older Ixbedor folder and the current version folder.
        /// </summary>
        public static void ClearOldShortcuts()
        {
            _logger.Debug("Clear old shortcuts");
            string programsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
            _logger.Debug(string.Format("Path to the Start Menu/Programs for {0}", programsFolder));

            var folderList = new[] {"Ixbedor", InsightVersion};
            foreach (var folderName in folderList)
            {
                ClearOldShortcuts(Path.Combine(programsFolder, folderName));
            }
        }

        /// <summary>
        /// A missing folder is skipped. In the folder itself, every file except those ending in
        /// Studio.lnk is deleted; in its Administration subfolder, only files ending in Theme
        /// Manager.lnk or Admin.lnk are deleted. The folders themselves are never removed.
        /// </summary>
        static void ClearOldShortcuts(string path)
        {
            if (Directory.Exists(path))
            {
                var fileList = Directory.GetFiles(path);
                foreach (var file in fileList)
                {
                    if (!file.EndsWith("Studio.lnk"))
                    {
                        File.Delete(file);
                    } 
                }
                path = Path.Combine(path, "Administration");
                if (!Directory.Exists(path))
                {
                    return;
                }
                fileList = Directory.GetFiles(path);
                foreach (var file in fileList)
                {
                    if (file.EndsWith("Theme Manager.lnk") || file.EndsWith("Admin.lnk"))
                    {
                        File.Delete(file);
                    }
                }
            }
        }
    }
}
