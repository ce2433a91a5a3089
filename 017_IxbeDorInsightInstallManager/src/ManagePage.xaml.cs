/*
 * Lets the user uninstall the installed product, or download and install a newer version, through
 * two routed commands bound to the page's buttons. The constructor wires the download worker, the
 * labels, the update button state and the command bindings. When the data-service feature is on,
 * it then runs a login loop that can shut the application down. The shared InstallationModel
 * singleton holds the update state. The update command moves Available to Loading and starts the
 * worker; the worker saves the package under the install directory's Updates folder and records
 * its path; the completion handler then sets ReadyToInstall or goes back to Available. Installing
 * and uninstalling both start msiexec and then shut the application down.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DashboardServer.Common;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Resources;
using Resource = Ixbedor.Insight.InstallManager.Resources.Resource;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.UpdateService;
using log4net;

namespace Ixbedor.Insight.InstallManager
{
    /// <summary>
    /// Interaction logic for ManagePage.xaml
    /// </summary>
    public partial class ManagePage
    {
        #region Commands

        /// <summary>
        /// Static and shared by every instance; InitializeCommands binds them to this page's
        /// handlers and buttons.
        /// </summary>
        public static RoutedCommand UninstallInsight = new RoutedCommand();
        public static RoutedCommand UpdateInsight = new RoutedCommand();

        #endregion

        /// <summary>
        /// Singleton shared with the dialogs and helpers, so the update status and update file path
        /// set here outlive this page.
        /// </summary>
        private static readonly InstallationModel Model = InstallationModel.Instance;
        /// <summary>
        /// One worker serves every download; RunWorkerAsync throws while the worker is busy, and
        /// UpdateInsightExecute starts it only from Available, which it leaves at once for Loading.
        /// </summary>
        private readonly BackgroundWorker _bgUpdateInsightWorker = new BackgroundWorker();
        private Application _currentApplication = Application.Current;

        public ManagePage()
        {
            var type = typeof(RemoteRecordSaver);

            try
            {
                _logger.Debug("Start");

                // Must run first, because the calls after it set properties on controls that it
                // creates.
                InitializeComponent();
                InitializeBgWorkers();
                SetLabelText();
                InitializeUpdateStatus();
                InitializeCommands();

                // The login dialog is shown only when this feature flag is set.
                if(Model.Features.ComponentDataService)
                {
                    Login();
                }

                // The presenter's Relogin event reruns the same login flow.
                InsightPresenterObj.Relogin += Relogin;
            }
            catch (Exception ex)
            {
                _logger.Error("General Error", ex);
            }
        }

        private void Relogin(object sender, RoutedEventArgs e)
        {
            Login();
        }

        /// <summary>
        /// A ChangeAuthDb result saves the new connection and calls Login again, so the dialog
        /// repeats until the user succeeds or cancels, adding one call level per change. Any status
        /// without a case here does nothing.
        /// </summary>
        private void Login()
        {
            DialogHelper.ShowLoginDialog();
            switch(Model.LoginStatus.CurrentLoginStatus)
            {
                case LoginStatus.StatusEnum.Cancel:
                case LoginStatus.StatusEnum.CancelAll:
                    _currentApplication.Shutdown();
                    break;
                case LoginStatus.StatusEnum.ChangeAuthDb:
                    DialogHelper.ShowChangeAuthDbDialog();

                    ConfigManager.SaveConnectionInformation(Model.DBSetting.AuthConnectionInfo.ConnectionInformation);

                    Login();
                    break;
                case LoginStatus.StatusEnum.Successful:
                    InsightPresenterObj.gridConnectionString.DataContext =
                        Model.DBSetting.AuthConnectionInfo;
                    Model.WebDirectoryContext.Views = ViewManager.FillViewList();
                    break;
            }
        }

        /// <summary>
        /// Called after every status change to refresh the button; any status without a case
        /// collapses the button, so the update command can't be reached from it.
        /// </summary>
        private void InitializeUpdateStatus()
        {
            switch(Model.UpdateStatus)
            {
                    case UpdateStatus.StatusEnum.Available:
                    btnUpdateAvailable.Content = "New version is available";
                    btnUpdateAvailable.Visibility = Visibility.Visible;
                    break;
                case UpdateStatus.StatusEnum.ReadyToInstall:
                    btnUpdateAvailable.Content = "New version is ready to install";
                    btnUpdateAvailable.Visibility = Visibility.Visible;
                    break;
                case UpdateStatus.StatusEnum.Loading:
                    btnUpdateAvailable.Content = "New version is loading now";
                    btnUpdateAvailable.Visibility = Visibility.Visible;
                    break;
                default:
                    btnUpdateAvailable.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void InitializeBgWorkers()
        {
            _logger.Debug("InitializeBgWorkers");

            _bgUpdateInsightWorker.DoWork += BgUpdateInsightWorkerDoWork;
            _bgUpdateInsightWorker.RunWorkerCompleted += BgUpdateInsightWorkerRunWorkerCompleted;
        }

        /// <summary>
        /// BackgroundWorker raises this on the UI thread that started it, so controls and dialogs
        /// can be used here directly.
        /// </summary>
        private void BgUpdateInsightWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed download, or one that saved no file, leaves the new version available to load again.
            if (e.Error != null || string.IsNullOrEmpty(Model.UpdateFilePath))
            {
                _logger.Error("Download new version failed", e.Error);
                Model.UpdateStatus = UpdateStatus.StatusEnum.Available;
                InitializeUpdateStatus();
                DialogHelper.ShowAlert("Download new version", e.Error != null ? e.Error.Message : "The new version could not be downloaded.");
                return;
            }

            Model.UpdateStatus = UpdateStatus.StatusEnum.ReadyToInstall;
            InitializeUpdateStatus();
            // On success, this goes straight on to the install confirmation.
            UpdateInsightApp();
        }

        /// <summary>
        /// Runs on a worker thread; an exception from the service call or the file writes reaches
        /// the completion handler as e.Error.
        /// </summary>
        private void BgUpdateInsightWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            UpdateServiceSoapClient client = new UpdateServiceSoapClient("UpdateServiceSoap", ConfigManager.LoadUpdateServiceUrl());
            string fileName;
            byte[] fileData = client.GetLastVersion(Model.Is64Bit, out fileName);
            // Keeps only the last path part of the name the service sent; for example,
            // "..\\x\\setup.msi" becomes "setup.msi".
            string updateFileName = Path.GetFileName(fileName);
            if((fileData != null) && !string.IsNullOrEmpty(updateFileName))
            {
                string updateDir = Path.Combine(Model.InstallDirectory, "Updates");
                if(!Directory.Exists(updateDir))
                {
                    Directory.CreateDirectory(updateDir);
                }

                string savePath = Path.Combine(updateDir, updateFileName);
                // Both sides are full paths without a trailing separator, so they can be compared.
                // A name such as ".." resolves outside Updates, fails the check and leaves
                // UpdateFilePath unset.
                string fullUpdateDir = Path.GetFullPath(updateDir).TrimEnd(Path.DirectorySeparatorChar);
                string saveDir = Path.GetDirectoryName(Path.GetFullPath(savePath));
                if(!string.Equals(saveDir, fullUpdateDir, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Error(string.Format("Update file name '{0}' is not a valid file name.", fileName));
                    return;
                }

                // Removes an existing file of the same name so that the new package replaces it.
                if(File.Exists(savePath)) File.Delete(savePath);

                FileDataProvider.SaveFile(savePath, fileData);

                // Set only after the save succeeds; the completion handler reads it to decide
                // between success and failure.
                Model.UpdateFilePath = savePath;
            }
        }

        private void InitializeCommands()
        {
            _logger.Debug("InitializeCommands");

            CommandBinding commandBinding = new CommandBinding(UninstallInsight, UninstallInsightExecute, UninstallInsightCanExecute);
            CommandBindings.Add(commandBinding);

            commandBinding = new CommandBinding(UpdateInsight, UpdateInsightExecute, UpdateInsightCanExecute);
            CommandBindings.Add(commandBinding);

            btnUninstallInsight.Command = UninstallInsight;
            btnUpdateAvailable.Command = UpdateInsight;
        }

        private static void UninstallInsightExecute(object sender, ExecutedRoutedEventArgs e)
        {
            _logger.Debug("UninstallInsightExecuted");
            UninstallInsightApp();
        }

        /// <summary>
        /// A click while Loading matches no case and is ignored, so a second download can't start.
        /// </summary>
        private void UpdateInsightExecute(object sender, ExecutedRoutedEventArgs e)
        {
            _logger.Debug("UpdateInsightExecute");
            switch(Model.UpdateStatus)
            {
                case UpdateStatus.StatusEnum.Available:
                    Model.UpdateStatus = UpdateStatus.StatusEnum.Loading;
                    InitializeUpdateStatus();
                    DialogHelper.ShowInfo("Download new version", "Don't close Install Manager before the download of new version is complete.");
                    _bgUpdateInsightWorker.RunWorkerAsync();
                    break;
                case UpdateStatus.StatusEnum.ReadyToInstall:
                    UpdateInsightApp();
                    break;
            }

        }

        /// <summary>
        /// Both commands can always execute; gating is done by the update status in the execute
        /// handlers and by the button's visibility.
        /// </summary>
        private static void UninstallInsightCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void UpdateInsightCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        private static void UpdateInsightApp()
        {
            _logger.Debug("UpdateInsightApp");

            // Prompts only when the status is ReadyToInstall and a path was recorded. If the file
            // is gone by then, nothing happens and the status stays ReadyToInstall.
            if ((Model.UpdateStatus == UpdateStatus.StatusEnum.ReadyToInstall) && (Model.UpdateFilePath != string.Empty) && DialogHelper.ShowConfirm("Install new version", "Do you want to install new version of Galtarix Insight?"))
            {
                if(File.Exists(Model.UpdateFilePath))
                {
                    // Quoting keeps paths with spaces intact, for example /i "C:\Program
                    // Files\App\Updates\setup.msi".
                    string arguments = string.Format("/i \"{0}\"", Model.UpdateFilePath);
                    ProcessManager.StartProcess("msiexec", arguments);
                    Application.Current.Shutdown();
                }
            }
        }

        private static void UninstallInsightApp()
        {
            _logger.Debug("UninstallInsightApp");

            if (DialogHelper.ShowConfirm(Resource.UninstallConfirmTitle, Resource.UninstallConfirm))
            {
                RegistryManager.SetIsReinstall("0");

                // msiexec /x removes the product by its product code; /passive shows only a
                // progress bar, with no prompts.
                var arguments = string.Format("/x {0} /passive", Model.ProductCode);
                ProcessManager.StartProcess("msiexec", arguments);
                Application.Current.Shutdown();
            }
        }

        private void SetLabelText()
        {
            _logger.Debug("SetLabelText");

            LogoText.Text = Resource.AppName;
            LogoSubText.Text = Resource.ManagePart;
            btnUninstallInsight.Content = Resource.UninstallInsight;
        }

        #region Logger

        /// <summary>
        /// Static, so every instance and the static handlers write to one logger.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ManagePage));

        #endregion Logger

    }
}
