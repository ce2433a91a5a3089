/*
 * Shows an installer's installation-details page and lets the user change database settings,
 * register or unregister web virtual directories, and change an encryption key. The constructor
 * fills labels from resources, binds the panels to the shared InstallationModel singleton, and
 * sets which sections are visible from the install status and the enabled features. Saving
 * database settings runs a chain: validate, show a connection-test overlay, start a database
 * installation on success, then rebind the panels and raise the bubbling Relogin event when it
 * ends. Register and unregister clicks change component statuses in the model, save it through
 * RegistryManager and rebuild the buttons, so each click re-wires its button for the next action.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using IxbeDor.Insight.DBCore;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Model.SQLSettings;
using Ixbedor.Insight.InstallManager.Resources;
using log4net;

namespace Ixbedor.Insight.InstallManager.Controls
{
    public partial class InsightPresenter
    {
        /// <summary>
        /// One log4net logger is shared by every instance. The static ConvertComponenStatus can use
        /// it because it needs no instance.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(InsightPresenter));

        /// <summary>
        /// Represents the RoutedEvent identifier for the Relogin event.
        /// </summary>
        public static readonly RoutedEvent ReloginEvent = EventManager.RegisterRoutedEvent("Relogin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InsightPresenter));

        /// <summary>
        /// Raised when installation is complete and need to relogin to start all services with new settings
        /// </summary>
        public event RoutedEventHandler Relogin
        {
            // Uses the routed-event store instead of a delegate field, so handlers follow WPF
            // routing rules and are reached through RaiseEvent.
            add { AddHandler(ReloginEvent, value); }
            remove { RemoveHandler(ReloginEvent, value); }
        }

        /// <summary>
        /// Every read and write in this control goes to the process-wide singleton. Status,
        /// settings and login changes made here are seen by all other code using
        /// InstallationModel.Instance, and RegistryManager.SaveModel persists them.
        /// </summary>
        private readonly InstallationModel _model = InstallationModel.Instance;

        public InsightPresenter()
        {
            // Any exception during setup is logged and swallowed, not rethrown. A failure partway
            // leaves the later steps undone, for example events unattached or data contexts unset.
            try
            {
                _logger.Debug("Start");

                // Must come first: the named elements used by every following step exist only
                // after InitializeComponent has run.
                InitializeComponent();

                SetLabelText();
                
                txtVersionNumber.Text = _model.AppVersion;
                // Handlers are attached once, here. The virtual-directory buttons are wired
                // separately, each time SetVirtualDirectoryProperties runs.
                AttachEvents();
                InitializeDataContext();
                InitializeStatus();
                // Runs after InitializeStatus, so the ComponentDataService feature flag decides
                // DBHead's final visibility. When the flag is set, this overrides the collapse
                // InitializeStatus applies for the not-processed and uninstalled states.
                DBHead.Visibility = _model.Features.ComponentDataService ? Visibility.Visible : Visibility.Collapsed;
                InsightHtmlPanel.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                _logger.Error("General Error", ex);
            }
        }

        /// <summary>
        /// Sets the status banner and section visibility from the overall install status. The
        /// settings editor and the progress control start hidden. Not-processed and uninstalled
        /// states also collapse the four detail sections. Any status not listed keeps the default
        /// "no updates" text.
        /// </summary>
        private void InitializeStatus()
        {
            _logger.Debug("InitializeStatus");

            txtUpdate.Text = "No updates are currently available.";
            _logger.Debug("The installation status is " + _model.InstallStatus);
            sqlSettingsPanel.Visibility = Visibility.Collapsed;
            InstallProcessControl.Visibility = Visibility.Collapsed;
            switch (_model.InstallStatus)
            {
                case InstallStatus.ApplicationStatusesEnum.COMPLETE:
                    txtUpdate.Text = "The Galtarix Insight Engine is installed.";
                    break;
                case InstallStatus.ApplicationStatusesEnum.NOT_PROCESSED:
                    txtUpdate.Text = "The Galtarix Insight Engine is not installed.";
                    DBHead.Visibility = Visibility.Collapsed;
                    SecurityHead.Visibility = Visibility.Collapsed;
                    WebHead.Visibility = Visibility.Collapsed;
                    VirtDirHead.Visibility = Visibility.Collapsed;
                    break;
                case InstallStatus.ApplicationStatusesEnum.UNINSTALLED:
                    txtUpdate.Text = "The Galtarix Insight Engine was uninstalled.";
                    DBHead.Visibility = Visibility.Collapsed;
                    SecurityHead.Visibility = Visibility.Collapsed;
                    WebHead.Visibility = Visibility.Collapsed;
                    VirtDirHead.Visibility = Visibility.Collapsed;
                    break;
                case InstallStatus.ApplicationStatusesEnum.CANCELLED:
                    txtUpdate.Text = "The Galtarix Insight Engine installation process was cancelled. All visible settings aren't affect to any components.";
                    break;
                case InstallStatus.ApplicationStatusesEnum.ERROR:
                    txtUpdate.Text = "Some error has occurred during installation process.";
                    break;
            }
        }

        /// <summary>
        /// Binds each display panel to its part of the model and prepares the embedded settings
        /// editor. It is called again after a database installation finishes, so the page shows the
        /// new settings.
        /// </summary>
        private void InitializeDataContext()
        {
            _logger.Debug("InitializeDataContext");

            pnlCommon.DataContext = _model;
            // The as casts give null for types that do not match. Only the grid for the current
            // settings type gets a real data context; the other two bind to null.
            gridMSSQL.DataContext = _model.DBSetting as InsightMsSQLSettings;
            gridMySQL.DataContext = _model.DBSetting as InsightMySQLSettings;
            gridOracle.DataContext = _model.DBSetting as InsightOracleSettings;
            WebHead.DataContext = _model.WebDirectoryContext;
            // Unlike the casts above, this dereferences DBSetting. It therefore assumes the model
            // always has a settings object here.
            gridConnectionString.DataContext = _model.DBSetting.AuthConnectionInfo;
            SetVirtualDirectoryProperties();
            
            sqlSettings.ConnectionType = _model.ConnectionType;
            sqlSettings.Settings = _model.DBSetting;
            // Clears any error markers left from an earlier validation, so reopening the editor
            // starts clean.
            sqlSettings.MSSQLErrorBorder.Visibility = Visibility.Collapsed;
            sqlSettings.MySQLErrorBorder.Visibility = Visibility.Collapsed;
            sqlSettings.OracleErrorBorder.Visibility = Visibility.Collapsed;
            // Shows only the grid for the active server type. MySQL and Oracle have their own
            // branches; SQL Server and any other value fall to the default, which shows the SQL
            // Server grid.
            switch (_model.ConnectionType)
            {
                case SQLTypeEnum.SQLServerTypes.MySQL:
                    gridMSSQL.Visibility = Visibility.Collapsed;
                    gridMySQL.Visibility = Visibility.Visible;
                    gridOracle.Visibility = Visibility.Collapsed;
                    break;
                case SQLTypeEnum.SQLServerTypes.Oracle:
                    gridMSSQL.Visibility = Visibility.Collapsed;
                    gridMySQL.Visibility = Visibility.Collapsed;
                    gridOracle.Visibility = Visibility.Visible;
                    break;
                default:
                    gridMSSQL.Visibility = Visibility.Visible;
                    gridMySQL.Visibility = Visibility.Collapsed;
                    gridOracle.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Refreshes the three component rows: name label, status text, and a register/unregister
        /// button. When a feature is disabled, its button is collapsed and the status reads not
        /// installed. Called on start-up and after every register or unregister click, so the rows
        /// reflect the latest model status.
        /// </summary>
        private void SetVirtualDirectoryProperties()
        {
            _logger.Debug("SetVirtualDirectoryProperties");

            lblComponentDataServiceName.Text = _model.VirtualDirs.ComponentDataServiceName;
            if (_model.Features.ComponentDataService)
            {
                InitializeVirtualDirectoryButton(btnComponentDataService, _model.VirtualDirs.ComponentDataServiceName, _model.Status.RegisterComponentDataService);
                lblComponentDataServiceStatus.Text = ConvertComponenStatus(_model.Status.RegisterComponentDataService);
            }
            else
            {
                btnComponentDataService.Visibility = Visibility.Collapsed;
                lblComponentDataServiceStatus.Text = Resource.StatusNotInstalled;
            }

            // This row shows fixed text instead of a name taken from the model, unlike the other
            // two rows.
            lblInsightHtmlName.Text = "Insight Web Sites";
            if (_model.Features.InsightHtml)
            {
                lblInsightHtmlStatus.Text = ConvertComponenStatus(_model.Status.RegisterInsightHtml);
                InitializeVirtualDirectoryButton(btnInsightHtml, _model.VirtualDirs.InsightHtmlName, _model.Status.RegisterInsightHtml);
                // Hidden, not Collapsed: in multi-tenant mode the edit button disappears but keeps
                // its layout space.
                btnInsightHtmlEdit.Visibility = _model.MultiTenant ? Visibility.Hidden : Visibility.Visible;
            }
            else
            {
                btnInsightHtml.Visibility = Visibility.Collapsed;
                lblInsightHtmlStatus.Text = Resource.StatusNotInstalled;
            }

            lblDataFileProcessorServiceName.Text = _model.VirtualDirs.DataFileProcessorServiceName;
            if (_model.Features.DataFileProcessorService)
            {
                lblDataFileProcessorServiceStatus.Text = ConvertComponenStatus(_model.Status.RegisterDataFileProcessorService);
                InitializeVirtualDirectoryButton(btnDataFileProcessorService, _model.VirtualDirs.DataFileProcessorServiceName, _model.Status.RegisterDataFileProcessorService);
            }
            else
            {
                btnDataFileProcessorService.Visibility = Visibility.Collapsed;
                lblDataFileProcessorServiceStatus.Text = Resource.StatusNotInstalled;
            }
        }

        /// <summary>
        /// Only the static buttons are wired here. The three virtual-directory buttons get their
        /// Click handlers from InitializeVirtualDirectoryButton, because their action depends on
        /// status.
        /// </summary>
        private void AttachEvents()
        {
            _logger.Debug("AttachEvents");

            btnEdit.Click += BtnEditClick;
            btnSaveSqlSettings.Click += BtnSaveSqlSettingsClick;
            btnCancelSqlSettings.Click += BtnCancelSqlSettingsClick;
            btnInsightHtmlEdit.Click += BtnInsightHtmlEditClick;
            btnCloseHtmlViews.Click += BtnCloseHtmlViewsClick;
            btnChangeKey.Click += BtnChangeKeyOnClick;
        }

        /// <summary>
        /// Reverses BtnInsightHtmlEditClick: shows the four sections it hid and collapses the HTML
        /// views panel.
        /// </summary>
        private void BtnCloseHtmlViewsClick(object sender, RoutedEventArgs e)
        {
            DBHead.Visibility = Visibility.Visible;
            SecurityHead.Visibility = Visibility.Visible;
            WebHead.Visibility = Visibility.Visible;
            VirtDirPanel.Visibility = Visibility.Visible;
            InsightHtmlPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Offers to synchronize views when the admin database and the web server lists differ. The
        /// panel switch below happens whether the user accepts, declines, or no synchronization was
        /// needed.
        /// </summary>
        private void BtnInsightHtmlEditClick(object sender, RoutedEventArgs e)
        {
            if(ViewManager.IsSynhronizationNeeded())
            {
                bool updateViews = DialogHelper.ShowConfirm("Synchronization",
                                                            "The list of views in the admin database is different from list of views in the IIS. Would you like to fix it?");
                if (updateViews)
                {
                    ViewManager.SynchronizeViews();
                }
            }
            DBHead.Visibility = Visibility.Collapsed;
            SecurityHead.Visibility = Visibility.Collapsed;
            WebHead.Visibility = Visibility.Collapsed;
            VirtDirPanel.Visibility = Visibility.Collapsed;
            InsightHtmlPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Discards editing by swapping panels only. Nothing entered in the editor is copied to the
        /// model, because only ValidateSQLSettings does that.
        /// </summary>
        private void BtnCancelSqlSettingsClick(object sender, RoutedEventArgs e)
        {
            DBHead.Visibility = Visibility.Visible;
            sqlSettingsPanel.Visibility = Visibility.Collapsed;
        }

        private void BtnSaveSqlSettingsClick(object sender, RoutedEventArgs e)
        {
            ValidateSQLSettings();
        }

        /// <summary>
        /// Called by the temporary TestConnection overlay when its test ends. The success flag is
        /// read before the handler is detached and the overlay removed from the canvas. On failure,
        /// the settings editor stays open so the user can correct the values.
        /// </summary>
        private void TestingConnectionFinished(object sender, RoutedEventArgs e)
        {
            _logger.Debug("TestingConnectionFinished");
            TestConnection tc = sender as TestConnection;
            if (tc != null)
            {
                bool sucessfullConnection = tc.SucessfullConnection;
                tc.TestingFinished -= TestingConnectionFinished;
                RootCanvas.Children.Remove(tc);
                if (sucessfullConnection)
                {
                    DBHead.Visibility = Visibility.Collapsed;
                    sqlSettingsPanel.Visibility = Visibility.Collapsed;
                    // Subscribed on each successful test. ValidateSQLSettings detaches it before
                    // every new test, so repeated saves do not leave several subscriptions that
                    // would run InstallationFinish more than once.
                    InstallProcessControl.InstallationFinished += InstallationFinish;
                    InstallProcessControl.Visibility = Visibility.Visible;
                    InstallProcessControl.StartInstallation(InstallProgress.InstallationType.Db);
                }
            }
        }
        
        /// <summary>
        /// Runs when the database installation started by TestingConnectionFinished ends. It
        /// restores the database section, rebinds the panels so they show the newly applied
        /// settings, then forces a relogin.
        /// </summary>
        private void InstallationFinish(object sender, RoutedEventArgs e)
        {
            _logger.Debug("InstallationFinish");

            DBHead.Visibility = Visibility.Visible;
            sqlSettingsPanel.Visibility = Visibility.Collapsed;
            InstallProcessControl.Visibility = Visibility.Collapsed;
            InitializeDataContext();
            RaiseReloginEvent();
        }

        /// <summary>
        /// Copies validated editor values into the model, then tests a connection in an overlay.
        /// Nothing happens when validation fails. The result comes back asynchronously through
        /// TestingConnectionFinished, which starts the installation only if the test succeeds.
        /// </summary>
        private void ValidateSQLSettings()
        {
            _logger.Debug("ValidateSQLSettings");

            bool valid = sqlSettings.Validate();
            if (valid)
            {
                _model.ConnectionType = sqlSettings.ConnectionType;
                _model.ProviderType = sqlSettings.ProviderType;
                // For Oracle, the chosen provider is also written onto the settings object itself,
                // not just onto the model. The as cast guards against a settings object of another
                // type.
                if (sqlSettings.ConnectionType == SQLTypeEnum.SQLServerTypes.Oracle)
                {
                    var oracleSettings = sqlSettings.Settings as InsightOracleSettings;
                    if (oracleSettings != null) oracleSettings.ProviderType = sqlSettings.ProviderType;
                }
                _model.DBSetting = sqlSettings.Settings;
                // The auth storage info is rebuilt from the settings just assigned to the model,
                // so it must come after the DBSetting assignment above.
                ConnectionInformation insightConnInfo = DbConnectionManager.GetConnectionInformation(true);
                _model.DBSetting.AuthConnectionInfo = DbConnectionManager.GetInsightStorage(insightConnInfo);
                // Detaches any subscription left from an earlier successful test before a new one
                // can add it again.
                InstallProcessControl.InstallationFinished -= InstallationFinish;
                // Sized to the common panel's current rendered size. It is inserted at index 0 of
                // the root canvas children and removed again in TestingConnectionFinished.
                TestConnection tc = new TestConnection { Width = pnlCommon.ActualWidth, Height = pnlCommon.ActualHeight };
                RootCanvas.Children.Insert(0, tc);
                // Subscribed before StartTestConnection is called, so the finish notification
                // cannot be missed.
                tc.TestingFinished += TestingConnectionFinished;
                // Chooses the connection to test. With an existing database it uses the auth
                // connection info, or the Insight connection info if that is null. Otherwise it
                // uses the master connection returned by GetMasterConnectionInformation.
                ConnectionInformation masterConnInfo = _model.DBSetting.UseExistingDB
                                                           ? (_model.DBSetting.AuthConnectionInfo != null
                                                                  ? _model.DBSetting.AuthConnectionInfo.ConnectionInformation
                                                                  : insightConnInfo)
                                                           : DbConnectionManager.GetMasterConnectionInformation(true);
                // Only one connection is tested, even though the test control accepts a list.
                var connections = new List<ConnectionInformation>
                    {
                        masterConnInfo,
                    };
                tc.StartTestConnection(connections);
            }
        }

        /// <summary>
        /// Prepares the editor for an existing auth database before showing it in place of the
        /// database section.
        /// </summary>
        private void BtnEditClick(object sender, RoutedEventArgs e)
        {
            _logger.Debug("BtnEditClick");

            sqlSettings.UseExistAuthDb();
            sqlSettingsPanel.Visibility = Visibility.Visible;
            DBHead.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fills static captions from the localized Resource class. Two captions, the Close button
        /// and the HTML row name, are fixed English strings rather than resources.
        /// </summary>
        private void SetLabelText()
        {
            _logger.Debug("SetLabelText");

            PageTitle.Text = Resource.InstallationDetails;
            txtVersion.Text = Resource.Version;
            DBHead.Header = Resource.SqlDatabases;
            lblConnectionType.Text = Resource.ConnectionType;
            lblSQLServerName.Text = Resource.SqlServerName;
            lblAuthDB.Text = Resource.DbName;
            lblMySQLServerName.Text = Resource.SqlServerName;
            lblMySQLAuthDB.Text = Resource.DbName;
            lblOracleAuthTNS.Text = Resource.OracleAuthTns;
            lblOracleAuthUser.Text = Resource.OracleUser;
            SecurityHead.Header = Resource.Security;
            WebHead.Header = Resource.WebSettings;
            lblPort.Text = Resource.WebPort;
            lblPoolName.Text = Resource.AppPoolName;
            lblSiteName.Text = Resource.WebSiteName;
            VirtDirHead.Header = Resource.VirtualDirHeader;
            btnEdit.Content = Resource.BtnEdit;
            btnSaveSqlSettings.Content = Resource.BtnSave;
            btnCancelSqlSettings.Content = Resource.BtnCancel;
            btnInsightHtmlEdit.Content = Resource.BtnEdit;
            btnCloseHtmlViews.Content = "Close";
            btnChangeKey.Content = Resource.BtnChangeKey;
        }

        /// <summary>
        /// Maps a component status to display text. Complete, error and not processed have resource
        /// strings; any other value returns an empty string.
        /// </summary>
        private static string ConvertComponenStatus(InstallStatus.StatusEnum status)
        {
            _logger.Debug("ConvertComponenStatus");

            string retval = string.Empty;
            switch (status)
            {
                case InstallStatus.StatusEnum.COMPLETE:
                    retval = Resource.StatusComplete;
                    break;
                case InstallStatus.StatusEnum.ERROR:
                    retval = Resource.StatusError;
                    break;
                case InstallStatus.StatusEnum.NOT_PROCESSED:
                    retval = Resource.StatusNotProcessed;
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Sets the button to match a component status. Not processed or error shows a Register
        /// template and action; complete shows Unregister. Both handlers are removed before one is
        /// added, so calling this after every click never stacks handlers. Removing a handler that
        /// is not attached has no effect. For any other status, the template, content and handlers
        /// stay as they were.
        /// </summary>
        private void InitializeVirtualDirectoryButton(Button btn, string dirName, InstallStatus.StatusEnum status)
        {
            _logger.Debug(string.Format("Initialize Virtual Directory '{0}' Button", dirName));

            switch (status)
            {
                case InstallStatus.StatusEnum.NOT_PROCESSED:
                case InstallStatus.StatusEnum.ERROR:
                    // FindResource looks up the template from the button's resource scope. It
                    // throws if no resource with that key is found.
                    btn.Template = (ControlTemplate)btn.FindResource("btnRegister");
                    btn.Content = Resource.Register;
                    btn.Click -= RegisterVirtualDirectory;
                    btn.Click -= UnregisterVirtualDirectory;
                    btn.Click += RegisterVirtualDirectory;
                    break;
                case InstallStatus.StatusEnum.COMPLETE:
                    btn.Template = (ControlTemplate)btn.FindResource("btnUnregister");
                    btn.Content = Resource.Unregister;
                    btn.Click -= RegisterVirtualDirectory;
                    btn.Click -= UnregisterVirtualDirectory;
                    btn.Click += UnregisterVirtualDirectory;
                    break;
            }
        }

        /// <summary>
        /// Registers the virtual directory for the clicked button, chosen by the button's XAML
        /// name. Each branch records complete or error in the model and shows an alert on failure.
        /// The model is saved and the rows rebuilt afterwards, even when the sender is not a button
        /// or its name matches no case.
        /// </summary>
        private void RegisterVirtualDirectory(object sender, RoutedEventArgs e)
        {
            _logger.Debug("RegisterVirtualDirectory");

            Button btn = sender as Button;
            string vdirectory;
            string imagesDirectory = Path.Combine(_model.ApplicationDirectory, "Images");
            if (btn != null)
            {
                switch (btn.Name)
                {
                    case "btnComponentDataService":
                        try
                        {
                            _logger.Debug(string.Format("Register {0} Virtual Directory", _model.VirtualDirs.ComponentDataServiceName));
                            // The physical path is the install directory plus the virtual
                            // directory name, so the folder must carry the same name as the
                            // directory.
                            vdirectory = Path.Combine(_model.InstallDirectory, _model.VirtualDirs.ComponentDataServiceName);
                            WebRegistrator.RegisterVirtualDirectory(_model.VirtualDirs.ComponentDataServiceName, vdirectory);
                            _model.Status.RegisterComponentDataService = InstallStatus.StatusEnum.COMPLETE;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(string.Format("Error registering {0} Virtual Directory", _model.VirtualDirs.ComponentDataServiceName), ex);
                            _model.Status.RegisterComponentDataService = InstallStatus.StatusEnum.ERROR;
                            DialogHelper.ShowAlert(string.Format("Error registering {0} Virtual Directory", _model.VirtualDirs.ComponentDataServiceName), ex.Message);
                        }
                        break;
                    case "btnInsightHtml":
                        // Registration stops at the first failing call. Directories registered
                        // before it stay registered, while the status becomes error.
                        try
                        {
                            _logger.Debug(string.Format("Register {0} Virtual Directory", _model.VirtualDirs.InsightHtmlName));
                            // The HTML root and its report directory are always registered. The
                            // backslash-separated sub-paths assume Windows path rules.
                            vdirectory = Path.Combine(_model.InstallDirectory, "HtmlInsight");
                            WebRegistrator.RegisterVirtualDirectory(_model.VirtualDirs.InsightHtmlName, vdirectory);
                            // creating virtual directory for report 
                            vdirectory = Path.Combine(_model.InstallDirectory, @"HtmlInsight\reporthtml");
                            WebRegistrator.RegisterVirtualDirectory(_model.VirtualDirs.InsightReportHtmlName, vdirectory);
                            // Only the exact string "0" enables the five extra directories. Any
                            // other value, including null, registers the report directory alone,
                            // for example a value of "1" skips admin, studio, view, data load and
                            // themes.
                            if (_model.IsReportHtmlOnly == "0")
                            {
                            vdirectory = Path.Combine(_model.InstallDirectory, @"HtmlInsight\Admin");
                            WebRegistrator.RegisterVirtualDirectory(_model.VirtualDirs.InsightAdminHtmlName, vdirectory);
                            vdirectory = Path.Combine(_model.InstallDirectory, @"HtmlInsight\Studio");
                            WebRegistrator.RegisterVirtualDirectory(_model.VirtualDirs.InsightStudioHtmlName, vdirectory);
                            vdirectory = Path.Combine(_model.InstallDirectory, @"HtmlInsight\View");
                            WebRegistrator.RegisterVirtualDirectory(_model.VirtualDirs.InsightViewHtmlName, vdirectory);
                            vdirectory = Path.Combine(_model.InstallDirectory, @"HtmlInsight\DataLoad");
                            WebRegistrator.RegisterVirtualDirectory(_model.VirtualDirs.InsightDataLoadHtmlName, vdirectory);
                            vdirectory = Path.Combine(_model.InstallDirectory, @"HtmlInsight\Themes");
                            WebRegistrator.RegisterVirtualDirectory(_model.VirtualDirs.InsightThemeManagerHtmlName, vdirectory);
                            }
                            _model.Status.RegisterInsightHtml = InstallStatus.StatusEnum.COMPLETE;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(string.Format("Error registering {0} Virtual Directory", _model.VirtualDirs.InsightHtmlName), ex);
                            _model.Status.RegisterInsightHtml = InstallStatus.StatusEnum.ERROR;
                            DialogHelper.ShowAlert(string.Format("Error registering {0} Virtual Directory", _model.VirtualDirs.InsightHtmlName), ex.Message);
                        }
                        // Shortcut creation runs in its own try block. It is attempted even when
                        // directory registration above failed.
                        try
                        {
                            _logger.Debug("Creating Galtarix Insight Html shortcuts");

                            // The same "0" test applies. Otherwise no shortcuts are created and
                            // the shortcut statuses keep their earlier values.
                            if (_model.IsReportHtmlOnly == "0")
                            {
                            ShortcutManager.CreateShortcut("Studio", _model.VirtualDirs.InsightStudioHtmlName, "Studio", Path.Combine(imagesDirectory, "Editor.ico"));
                            _model.Status.CreateShortcutHtmlStudio = InstallStatus.StatusEnum.COMPLETE;
                            if (_model.MultiTenant)
                            {
                                // Created only in multi-tenant mode. It has no status field of its
                                // own.
                                ShortcutManager.CreateShortcut("Tenant Console", _model.VirtualDirs.InsightAdminHtmlName + "/MTConsole.aspx", "Tenant Console", Path.Combine(imagesDirectory, "Admin.ico"));
                            }
                            ShortcutManager.CreateShortcut("Admin Console", _model.VirtualDirs.InsightAdminHtmlName, "Admin Console", Path.Combine(imagesDirectory, "Admin.ico"));
                            // Shares the admin status set on the next line with the Admin Console
                            // shortcut.
                            ShortcutManager.CreateShortcut("Setup Analytics Project", _model.VirtualDirs.InsightAdminHtmlName + "/Default.aspx?SetupSolutionMode=true", "Setup Analytics Project", Path.Combine(imagesDirectory, "Installation-Wizard.ico"));
                            _model.Status.CreateShortcutHtmlAdmin = InstallStatus.StatusEnum.COMPLETE;
                            ShortcutManager.CreateShortcut("Data Loader", _model.VirtualDirs.InsightDataLoadHtmlName, "Data Loader", Path.Combine(imagesDirectory, "DataLoad.ico"));
                            _model.Status.CreateShortcutHtmlDataLoad = InstallStatus.StatusEnum.COMPLETE;
                            ShortcutManager.CreateShortcut("Viewer", _model.VirtualDirs.InsightViewHtmlName, "Viewer", Path.Combine(imagesDirectory, "Viewer.ico"));
                            _model.Status.CreateShortcutHtmlViewer = InstallStatus.StatusEnum.COMPLETE;
                            ShortcutManager.CreateShortcut("Themes and Formats", _model.VirtualDirs.InsightThemeManagerHtmlName, "Themes and Formats", Path.Combine(imagesDirectory, "Theme.ico"));
                            _model.Status.CreateShortcutHtmlThemeManager = InstallStatus.StatusEnum.COMPLETE;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Error creating Insight Html shortcuts", ex);
                            // A failure marks all five shortcut statuses as error, including those
                            // whose shortcuts were already created before the exception.
                            _model.Status.CreateShortcutHtmlStudio = InstallStatus.StatusEnum.ERROR;
                            _model.Status.CreateShortcutHtmlAdmin = InstallStatus.StatusEnum.ERROR;
                            _model.Status.CreateShortcutHtmlDataLoad = InstallStatus.StatusEnum.ERROR;
                            _model.Status.CreateShortcutHtmlViewer = InstallStatus.StatusEnum.ERROR;
                            _model.Status.CreateShortcutHtmlThemeManager = InstallStatus.StatusEnum.ERROR;
                            DialogHelper.ShowAlert("Error creating Insight Html shortcuts", ex.Message);
                        }
                        break;
                    case "btnDataFileProcessorService":
                        try
                        {
                            _logger.Debug(string.Format("Register {0} Virtual Directory", _model.VirtualDirs.DataFileProcessorServiceName));
                            vdirectory = Path.Combine(_model.InstallDirectory, _model.VirtualDirs.DataFileProcessorServiceName);
                            WebRegistrator.RegisterVirtualDirectory(_model.VirtualDirs.DataFileProcessorServiceName, vdirectory);
                            _model.Status.RegisterDataFileProcessorService = InstallStatus.StatusEnum.COMPLETE;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(string.Format("Error registering {0} Virtual Directory", _model.VirtualDirs.DataFileProcessorServiceName), ex);
                            _model.Status.RegisterDataFileProcessorService = InstallStatus.StatusEnum.ERROR;
                            DialogHelper.ShowAlert(string.Format("Error registering {0} Virtual Directory", _model.VirtualDirs.DataFileProcessorServiceName), ex.Message);
                        }
                        break;
                }
            }
            RegistryManager.SaveModel();
            SetVirtualDirectoryProperties();
        }

        /// <summary>
        /// Mirrors RegisterVirtualDirectory. Success resets a status to not processed, so the next
        /// rebuild turns the button back into Register; failure records error. The model is then
        /// saved and the rows rebuilt, whatever the sender was.
        /// </summary>
        private void UnregisterVirtualDirectory(object sender, RoutedEventArgs e)
        {
            _logger.Debug("UnregisterVirtualDirectory");

            Button btn = sender as Button;
            if (btn != null)
            {
                switch (btn.Name)
                {
                    case "btnComponentDataService":
                        try
                        {
                            _logger.Debug(string.Format("Unregister {0} Virtual Directory", _model.VirtualDirs.ComponentDataServiceName));
                            WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.ComponentDataServiceName, true);
                            _model.Status.RegisterComponentDataService = InstallStatus.StatusEnum.NOT_PROCESSED;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(string.Format("Error unregistering {0} Virtual Directory", _model.VirtualDirs.ComponentDataServiceName), ex);
                            _model.Status.RegisterComponentDataService = InstallStatus.StatusEnum.ERROR;
                            DialogHelper.ShowAlert(string.Format("Error unregistering {0} Virtual Directory", _model.VirtualDirs.ComponentDataServiceName), ex.Message);
                        }
                        break;
                    case "btnInsightHtml":
                        try
                        {
                            _logger.Debug(string.Format("Unregister {0} Virtual Directory", _model.VirtualDirs.InsightHtmlName));
                            WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.InsightHtmlName, true);
                            _model.Status.RegisterInsightHtml = InstallStatus.StatusEnum.NOT_PROCESSED;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(string.Format("Error unregistering {0} Virtual Directory", _model.VirtualDirs.InsightHtmlName), ex);
                            _model.Status.RegisterInsightHtml = InstallStatus.StatusEnum.ERROR;
                            DialogHelper.ShowAlert(string.Format("Error unregistering {0} Virtual Directory", _model.VirtualDirs.InsightHtmlName), ex.Message);
                        }
                        // Runs after the directory step, whether it succeeded or not. Removal
                        // stops at the first failing shortcut, and the catch then marks all five
                        // as error.
                        try
                        {
                            _logger.Debug("Removing Insight Html shortcuts");
                            ShortcutManager.RemoveShortcut("Studio");
                            _model.Status.CreateShortcutHtmlStudio = InstallStatus.StatusEnum.NOT_PROCESSED;
                            ShortcutManager.RemoveShortcut("Admin Console");
                            _model.Status.CreateShortcutHtmlAdmin = InstallStatus.StatusEnum.NOT_PROCESSED;
                            ShortcutManager.RemoveShortcut("Data Loader");
                            _model.Status.CreateShortcutHtmlDataLoad = InstallStatus.StatusEnum.NOT_PROCESSED;
                            ShortcutManager.RemoveShortcut("Viewer");
                            _model.Status.CreateShortcutHtmlViewer = InstallStatus.StatusEnum.NOT_PROCESSED;
                            ShortcutManager.RemoveShortcut("Themes and Formats");
                            _model.Status.CreateShortcutHtmlThemeManager = InstallStatus.StatusEnum.NOT_PROCESSED;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Error removing Insight Html shortcuts", ex);
                            _model.Status.CreateShortcutHtmlStudio = InstallStatus.StatusEnum.ERROR;
                            _model.Status.CreateShortcutHtmlAdmin = InstallStatus.StatusEnum.ERROR;
                            _model.Status.CreateShortcutHtmlDataLoad = InstallStatus.StatusEnum.ERROR;
                            _model.Status.CreateShortcutHtmlViewer = InstallStatus.StatusEnum.ERROR;
                            _model.Status.CreateShortcutHtmlThemeManager = InstallStatus.StatusEnum.ERROR;
                            DialogHelper.ShowAlert("Error removing Insight Html shortcuts", ex.Message);
                        }
                        break;
                    case "btnDataFileProcessorService":
                        try
                        {
                            _logger.Debug(string.Format("Unregister {0} Virtual Directory", _model.VirtualDirs.DataFileProcessorServiceName));
                            WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.DataFileProcessorServiceName, true);
                            _model.Status.RegisterDataFileProcessorService = InstallStatus.StatusEnum.NOT_PROCESSED;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(string.Format("Error unregistering {0} Virtual Directory", _model.VirtualDirs.DataFileProcessorServiceName), ex);
                            _model.Status.RegisterDataFileProcessorService = InstallStatus.StatusEnum.ERROR;
                            DialogHelper.ShowAlert(string.Format("Error unregistering {0} Virtual Directory", _model.VirtualDirs.DataFileProcessorServiceName), ex.Message);
                        }
                        break;
                }
            }
            RegistryManager.SaveModel();
            SetVirtualDirectoryProperties();
        }

        /// <summary>
        /// Asks for confirmation, then changes the key with the button disabled so it cannot be
        /// clicked again during the call. The model is saved and the button re-enabled even when
        /// ChangeKey throws, because the catch does not rethrow.
        /// </summary>
        private void BtnChangeKeyOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            _logger.Debug("BtnChangeKeyClick");
            bool changeKey = DialogHelper.ShowConfirm("Change Encryption Key", Resource.ChangeKeyConfirmation);
            if (changeKey)
            {
                try
                {
                    _logger.Debug("Change encryption key");
                    btnChangeKey.IsEnabled = false;
                    SecurityManager.ChangeKey();
                }
                catch (Exception ex)
                {
                    _logger.Error("Change encryption key", ex);
                    DialogHelper.ShowAlert("Error changing encryption key", ex.Message);
                }
                RegistryManager.SaveModel();
                btnChangeKey.IsEnabled = true;
            }
        }

        /// <summary>
        /// Resets the shared login state before raising the event, so handlers that react to
        /// Relogin already see a logged-out model with an empty password.
        /// </summary>
        private void RaiseReloginEvent()
        {
            _logger.Debug("RaiseReloginEvent");
            _model.LoginStatus.CurrentLoginStatus = LoginStatus.StatusEnum.NotLogged;
            _model.LoginStatus.Password = "";
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ReloginEvent);
            RaiseEvent(newEventArgs);
        }
    }
}
