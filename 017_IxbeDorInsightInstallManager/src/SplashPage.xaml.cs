/*
 * Chooses which page to open (install, uninstall or manage) from the command line and the
 * installed features recorded in the registry. A background worker then checks IIS and fills the
 * shared InstallationModel singleton with server, directory, registry and connection data. When
 * the worker completes, a failure shuts the application down. Otherwise CheckNextAction either
 * navigates to the chosen page or shows a status message for the manage page. The constructor also
 * asks the update service, synchronously, whether a newer version exists.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Resources;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.UpdateService;

using log4net;

using Microsoft.Win32;

namespace Ixbedor.Insight.InstallManager
{
    /// <summary>
    /// Interaction logic for SplashPage.xaml
    /// </summary>
    public partial class SplashPage
    {
        #region Consts

        /// <summary>
        /// Relative page URIs; _navigateUrl always holds one of these three and decides where
        /// Navigate goes.
        /// </summary>
        private const string InstallUrl = "InstallPage.xaml";
        private const string UninstallUrl = "UninstallPage.xaml";
        private const string ManageUrl = "ManagePage.xaml";

        /// <summary>
        /// Only the first argument is tested for /i or /u, and that test ignores case. /a and /f
        /// can appear anywhere but must match exactly.
        /// </summary>
        private const string InstallArg = "/i";
        private const string UninstallArg = "/u";
        private const string AutomaticModeArg = "/a";
        private const string FileSettingsArg = "/f";

        #endregion Consts

        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SplashPage));
        /// <summary>
        /// Taken from Environment.GetCommandLineArgs, so index 0 is the program path and user
        /// arguments start at index 1.
        /// </summary>
        private readonly string[] _args;

        /// <summary>
        /// Shared singleton: the worker thread writes to it and the UI thread reads it, and later
        /// pages see the same instance.
        /// </summary>
        private readonly InstallationModel _model = InstallationModel.Instance;
        private string _navigateUrl = ManageUrl;

        /// <summary>
        /// Runs InitializeModel off the UI thread so the splash page stays responsive while IIS and
        /// the registry are read.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        #endregion Fields

        #region Constructors

        public SplashPage()
        {
            try
            {
                Logger.Debug("Start");
                InitializeComponent();
                Title = Resource.AppName;
                string part = Resource.ManagePart;
                _args = Environment.GetCommandLineArgs();

                #region Check incoming arguments

                // A length above 1 means at least one user argument is present.
                if(_args.Length > 1)
                {
                    if (_args.Contains(AutomaticModeArg))
                    {
                        _model.IsAutomaticMode = true;
                    }

                    // Example: "app.exe /i /a /f s.xml" selects the install page, sets automatic
                    // mode and sets FileSettingsPath to s.xml.
                    string firstArgument = _args[1];
                    if (firstArgument.ToLower().Equals(InstallArg))
                    {
                        _navigateUrl = InstallUrl;
                        part = Resource.InstallPart;

                        // A settings file is only honoured with /i together with /a.
                        if(_model.IsAutomaticMode && _args.Contains(FileSettingsArg))
                        {
                            _model.IsFileSettings = true;

                            // The path is the argument right after /f. If /f is last, the index
                            // equals _args.Length and file settings are switched off.
                            int idxFilePath = Array.IndexOf(_args, FileSettingsArg) + 1;
                            if(idxFilePath < _args.Length)
                            {
                                _model.FileSettingsPath = _args[idxFilePath];
                            }
                            else
                            {
                                Logger.Debug("The path to the settings file is missing in the arguments.");
                                _model.IsFileSettings = false;
                            }
                        }
                    }
                    else
                    if (firstArgument.ToLower().Equals(UninstallArg))
                    {
                        _navigateUrl = UninstallUrl;
                        part = Resource.UninstallPart;
                    }
                }

                #endregion Check incoming arguments

                // If neither feature is installed, the install page is forced unless uninstall was
                // requested. For example, no arguments on a clean machine leads to the install
                // page.
                RegistryManager.LoadInstalledFeatures();
                if(!_model.Features.ComponentDataService && !_model.Features.InsightHtml 
                    && _navigateUrl != UninstallUrl)
                {
                    _navigateUrl = InstallUrl;
                    part = Resource.InstallPart;
                }

                Logger.Debug(string.Format("Application part '{0}' starting.", part));

                // Handlers are attached before RunWorkerAsync, so the completion event cannot be
                // missed.
                InitializeBackgroundWorkers();
                // The constructor continues while the worker runs. The completion handler runs
                // later, on the UI thread.
                _worker.RunWorkerAsync();

                // Kept hidden until CheckNextAction decides to show a status message for the
                // manage page.
                pnlError.Visibility = Visibility.Collapsed;
                TopLine.Visibility = Visibility.Collapsed;

                btnInstall.Click += BtnInstallClick;
                btnManage.Click += BtnManageClick;

                btnInstall.Content = Resource.BtnInstallPart;
                btnManage.Content = Resource.BtnManagePart;

                // Managing is unavailable when the application is uninstalled or not yet
                // processed, so the button is disabled and dimmed.
                if(_model.InstallStatus == InstallStatus.ApplicationStatusesEnum.UNINSTALLED ||
                   _model.InstallStatus == InstallStatus.ApplicationStatusesEnum.NOT_PROCESSED)
                {
                    btnManage.IsEnabled = false;
                    btnManage.Opacity = 0.5;
                }

                // Runs on the UI thread during construction. Any service exception falls into the
                // constructor's catch block and is only logged.
                CheckNewVersionAvailable();
            }
            catch (Exception ex)
            {
                Logger.Error("General Error", ex);
            }
        }

        /// <summary>
        /// Calls the SOAP update service with the application version and bitness, mapping true to
        /// Available and false to NotAvailable. With no configured URL, UpdateStatus is left as it
        /// was.
        /// </summary>
        private void CheckNewVersionAvailable()
        {
            string url = ConfigManager.LoadUpdateServiceUrl();
            if(!string.IsNullOrEmpty(url))
            {
                UpdateServiceSoapClient client = new UpdateServiceSoapClient("UpdateServiceSoap", url);
                _model.UpdateStatus = client.CheckNewVersionAvailable(_model.AppVersion,
                    _model.Is64Bit)
                    ? UpdateStatus.StatusEnum.Available
                    : UpdateStatus.StatusEnum.NotAvailable;
            }
            
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Both buttons override the page chosen from the command line and navigate immediately.
        /// </summary>
        private void BtnManageClick(object sender, RoutedEventArgs e)
        {
            Logger.Debug("btnManage_Click");
            _navigateUrl = ManageUrl;
            Navigate();
        }

        private void BtnInstallClick(object sender, RoutedEventArgs e)
        {
            Logger.Debug("btnInstall_Click");
            _navigateUrl = InstallUrl;
            Navigate();
        }

        #endregion Events

        #region BackgroundWorker

        private void InitializeBackgroundWorkers()
        {
            Logger.Debug("InitializeBackgroundWorkers");

            _worker.DoWork += WorkerDoWork;
            _worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
        }

        /// <summary>
        /// On a worker failure, the error is logged and shown, then the whole application shuts
        /// down. On success, automatic file-settings mode navigates at once, and CheckNextAction
        /// then runs in every successful case.
        /// </summary>
        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Logger.Debug("Worker_RunWorkerCompleted");
            if(e.Error != null)
            {
                Logger.Fatal("Fatal error initializing model.", e.Error);
                DialogHelper.ShowAlert("Fatal error initializing model", e.Error.Message);
                Application.Current.Shutdown();
            }
            else
            {
                if(_model.IsAutomaticMode && _model.IsFileSettings)
                {
                    Navigate();
                }
                CheckNextAction();
            }
        }

        /// <summary>
        /// Any exception thrown by InitializeModel is captured by BackgroundWorker and surfaces as
        /// e.Error in WorkerRunWorkerCompleted.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = InitializeModel();
        }

        #endregion BackgroundWorker

        #region Methods

        /// <summary>
        /// Does nothing when the page is not hosted and NavigationService is null. Navigation
        /// errors are logged and not rethrown.
        /// </summary>
        private void Navigate()
        {
            Logger.Debug("Navigate");

            try
            {
                Logger.Debug(string.Format("Navigate to '{0}' page.", _navigateUrl));
                NavigationService?.Navigate(new Uri(_navigateUrl, UriKind.Relative));
            }
            catch (Exception ex)
            {
                Logger.Error("Navigation error", ex);
            }
        }

        /// <summary>
        /// Returns the directory of the executing assembly, which becomes the model's
        /// ApplicationDirectory.
        /// </summary>
        private static string GetCurrentAssemblyPath()
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            return Path.GetDirectoryName(currentAssembly.Location);
        }

        /// <summary>
        /// Runs on the worker thread. A missing or stopped IIS throws, which
        /// WorkerRunWorkerCompleted treats as fatal. Otherwise it returns true.
        /// </summary>
        private bool InitializeModel()
        {
            Logger.Debug("InitializeModel");

            #region #AssemblyInfo
            Logger.Info("Galtarix Insight version: " + _model.AppVersion);
            #endregion #AssemblyInfo

            #region #Server
            _model.WebDirectoryContext.IISVersion = WebRegistrator.GetIisVersion();
            Logger.Info("IIS Version: " + _model.WebDirectoryContext.IISVersion);

            // An IIS version of 0 means no IIS was detected.
            if(_model.WebDirectoryContext.IISVersion == 0)
            {
                throw new Exception("IIS is not installed on this computer. Please install and start IIS before using Install Manager");
            }

            if(!WebRegistrator.IsIISRunning())
            {
                throw new Exception("IIS is not running on this computer. Please install and start IIS before using Install Manager");
            }

            // The computer name is fixed to the loopback address rather than read from the
            // machine.
            _model.WebDirectoryContext.ComputerName = "127.0.0.1";
            Logger.Info("Computer Name: " + _model.WebDirectoryContext.ComputerName);
            #endregion #Server

            #region #DirectoryInfo
            _model.ApplicationDirectory = GetCurrentAssemblyPath();

            Logger.Info("Install Directory: " + _model.InstallDirectory);
            #endregion DirectoryInfo

            _model.WebDirectoryContext.IISAuthType = "Forms";

            _model.WebDirectoryContext.WindowsFolder = Environment.GetEnvironmentVariable("windir");
            Logger.Info("Windows Directory: " + _model.WebDirectoryContext.WindowsFolder);

            // In automatic file-settings mode, the method returns here. Registry model data and
            // connection information are not loaded.
            if(_model.IsAutomaticMode && _model.IsFileSettings)
            {
                return true;
            }

            RegistryManager.LoadModel();

            // For an uninstalled application, the multi-tenant and custom-key options are reset to
            // false.
            if(_model.InstallStatus == InstallStatus.ApplicationStatusesEnum.UNINSTALLED)
            {
                _model.MultiTenant = false;
                _model.CustomKey = false;
            }

            // Connection details read from configuration are turned into the storage connection
            // used for authentication.
            ConnectionInformation sqlInformation = ConfigManager.LoadConnectionInformation();
            _model.DBSetting.AuthConnectionInfo = DbConnectionManager.GetInsightStorage(sqlInformation);

            return true;
        }

        /// <summary>
        /// Runs on the UI thread after a successful worker. Targets other than the manage page are
        /// navigated to directly. For the manage page, the statuses not processed, uninstalled,
        /// cancelled and error show a message under the error title and the page stays put. Any
        /// other status sets the success title and navigates.
        /// </summary>
        private void CheckNextAction()
        {
            Logger.Debug("CheckNextAction");

            if(_navigateUrl.Equals(ManageUrl))
            {

                switch(_model.InstallStatus)
                {
                    case InstallStatus.ApplicationStatusesEnum.NOT_PROCESSED:
                    case InstallStatus.ApplicationStatusesEnum.UNINSTALLED:
                        txtText.Text = Resource.NotInstalledText;
                        txtTitle.Text = Resource.ErrorTitle;
                        break;
                    case InstallStatus.ApplicationStatusesEnum.CANCELLED:
                        txtText.Text = Resource.CancelText;
                        txtTitle.Text = Resource.ErrorTitle;
                        break;
                    case InstallStatus.ApplicationStatusesEnum.ERROR:
                        txtText.Text = Resource.ErrorText;
                        txtTitle.Text = Resource.ErrorTitle;
                        break;
                    default:
                        txtTitle.Text = Resource.SuccessTitle;
                        Navigate();
                        break;
                }
                // The status panel becomes visible for every manage-page case, including the one
                // that has just started navigating.
                pnlError.Visibility = Visibility.Visible;
                TopLine.Visibility = Visibility.Visible;

            }
            else
            {
                Navigate();
            }
        }

        #endregion Methods
    }
}
