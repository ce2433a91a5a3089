/*
 * Checks that ShortcutManager.CreateShortcut writes .lnk files into an "Insight 6.0.0" folder of
 * the common Programs menu. The shortcuts are read back through the WSH COM object. The
 * constructor sets the shared model's address and application directory, and Dispose deletes the
 * folder only if it exists.
 */
using System;
using System.IO;
using IWshRuntimeLibrary;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Model;
using Xunit;

namespace Insight.Tests.InstallManager
{
    /// <summary>
    /// A full install's shortcuts to the sites (InstallProgress.SqlWorkerDoWork) in the common Start menu's
    /// Programs folder; the machine's address and the program's folder are the ones the splash page sets.
    /// </summary>
    [Collection("InstallationModel")]
    public class ShortcutManagerTests : IDisposable
    {
        private readonly InstallationModel _model = InstallationModel.Instance;
        /// <summary>
        /// Shortcuts land in this folder under the machine-wide Start menu, so the test needs
        /// rights to write there.
        /// </summary>
        private readonly string _programs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "Insight 6.0.0");

        public ShortcutManagerTests()
        {
            _model.WebDirectoryContext.ComputerName = "127.0.0.1";
            _model.WebDirectoryContext.Port = 8036;
            _model.WebDirectoryContext.UseSSL = false;
            _model.ApplicationDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public void Dispose()
        {
            if (Directory.Exists(_programs))
                Directory.Delete(_programs, true);
        }

        [Fact]
        public void TheSitesShortcutsOpenTheirAddressesAndTheAdministrationOnesHaveTheirOwnFolder()
        {
            var images = Path.Combine(_model.ApplicationDirectory, "Images");
            // The target is built from the virtual directory name, and the icon path is passed
            // through unchanged.
            ShortcutManager.CreateShortcut("Studio", _model.VirtualDirs.InsightStudioHtmlName, "Studio", Path.Combine(images, "Editor.ico"));
            ShortcutManager.CreateShortcut("Setup Analytics Project", _model.VirtualDirs.InsightAdminHtmlName + "/Default.aspx?SetupSolutionMode=true", "Setup Analytics Project", Path.Combine(images, "Installation-Wizard.ico"));

            // CreateShortcut on an existing .lnk loads it without saving, which gives a way to
            // read back what was written.
            var studio = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(_programs, "Studio.lnk"));
            Assert.Equal("http://localhost:8036/Insight/Studio", studio.TargetPath);
            Assert.Equal("Studio", studio.Description);
            Assert.Equal(Path.Combine(images, "Editor.ico"), studio.IconLocation);
            // The "Setup Analytics Project" shortcut is expected in an Administration subfolder,
            // with its query string kept in the target.
            var setup = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(_programs, "Administration", "Setup Analytics Project.lnk"));
            Assert.Equal("http://localhost:8036/Insight/Admin/Default.aspx?SetupSolutionMode=true", setup.TargetPath);
        }
    }
}
