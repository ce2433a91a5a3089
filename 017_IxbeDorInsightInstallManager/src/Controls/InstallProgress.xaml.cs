/*
 * Runs the install steps on a background thread and shows their progress as a list of step labels
 * with a progress bar, then a final status panel. StartInstallation builds the step list from the
 * feature and database settings and starts the worker with the installation type. SqlWorkerDoWork
 * runs each step in its own try/catch, records its status and any error in the shared
 * InstallationModel singleton, and reports a [label, result] pair. WorkerProgressChanged restyles
 * the matching list entry and moves the highlight on. When the worker finishes,
 * WorkerRunWorkerCompleted sets the overall status, saves the model and raises
 * InstallationFinished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Resources;
using Resource = Ixbedor.Insight.InstallManager.Resources.Resource;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;
using IxbeDor.Insight.Common;
using Microsoft.Win32;
using log4net;

namespace Ixbedor.Insight.InstallManager.Controls
{
    /// <summary>
    /// Interaction logic for InstallProgress.xaml
    /// </summary>
    public partial class InstallProgress
    {
        /// <summary>
        /// Shared log4net logger for the control; every handler logs its entry point at debug
        /// level.
        /// </summary>
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(InstallProgress));

        /// <summary>
        /// Step labels shown in ProcessContainer. They are built once by GetProcessList and matched
        /// by string equality against the first element of each progress report, so a label here
        /// must equal the one the worker reports.
        /// </summary>
        private readonly List<String> _processList = new List<String>();
        /// <summary>
        /// The single worker behind the whole install; its handlers are attached once in
        /// InitializeBackgroundWorkers.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// The install state shared with the rest of the wizard: features, settings, per-step
        /// statuses and the error list all live here and outlive this control.
        /// </summary>
        private readonly InstallationModel _model = InstallationModel.Instance;
        /// <summary>
        /// Count of progress reports received since StartInstallation reset it; used to compute the
        /// bar value.
        /// </summary>
        private int _processedItems;
        /// <summary>
        /// True while the error list, rather than the task list, is shown; flipped by
        /// BtnErrorsClick and reset by StartInstallation.
        /// </summary>
        private bool _showErrorPanel;
        /// <summary>
        /// Step label for registering the component data service web directory, formatted in
        /// SetLabelText and used both in the list and in progress reports.
        /// </summary>
        private String registerComponentDataserviceWebdir;
        private String registerInsightHtmlWebdir;
        private String registerDataFileProcessorServiceWebdir;
        /// <summary>
        /// Separator line placed after each error in the text copied to the clipboard.
        /// </summary>
        private const string Hyphens = "--------------------------------------------------";
        /// <summary>
        /// Windows service name that is stopped before the steps run and restarted after them when
        /// the scheduler feature is selected.
        /// </summary>
        private const string InsightSchedulerService = "InsightSchedulerService600";

        /// <summary>
        /// Connection information read at the start of StartInstallation, before the worker runs;
        /// the database update and config steps use this value rather than reading it again.
        /// </summary>
        private ConnectionInformation _authConInfo;

        /// <summary>
        /// Control constructor.
        /// Initializes user control componenets and assign required events handler
        /// </summary>
        public InstallProgress()
        {
            // Any failure while building the control is only logged, so the control can still
            // appear with a partly set up state.
            try
            {
                Logger.Debug("Start");

                this.InitializeComponent();

                // Must run before GetProcessList, because it fills the three web directory labels
                // that the list and the progress reports both use.
                SetLabelText();

                InitializeBackgroundWorkers();

                // The bar shows a percentage, from 0 to 100.
                cntlStatus.Minimum = 0;
                cntlStatus.Maximum = 100;

                btnCancel.Click += BtnCancelClick;
                btnErrors.Click += BtnErrorsClick;
                btnCopyErrors.Click += BtnCopyErrorsClick;

                // Start on the progress view; the status grid appears only after SetStatus runs at
                // the end.
                grdProgress.Visibility = Visibility.Visible;
                ErrorList.Visibility = Visibility.Hidden;
                grdStatus.Visibility = Visibility.Hidden;
            }
            catch (Exception exception)
            {
                Logger.Error("General error", exception);
            }
        }

        /// <summary>
        /// Copies every recorded error as text, three lines each: the error message, the exception
        /// message indented by four spaces, and the hyphen separator. For example, one error "Error
        /// preparing IIS" whose exception says "Access denied" gives "Error preparing IIS", "
        /// Access denied", then the hyphen line.
        /// </summary>
        private void BtnCopyErrorsClick(object sender, RoutedEventArgs e)
        {
            Logger.Debug("BtnCopyErrorsClick");
            // Aggregate starts from an empty string, so an empty error list copies an empty
            // string.
            string errorsText = _model.Errors.Aggregate(string.Empty,
                (current, error) => current + (error.Message + Environment.NewLine + "    " +
                                               error.ExceptionObject.Message + Environment.NewLine +
                                               Hyphens + Environment.NewLine));

            Clipboard.SetText(errorsText);
        }

        /// <summary>
        /// Toggles between the error list and the task list, and sets the button caption to name
        /// the view it will switch to next.
        /// </summary>
        private void BtnErrorsClick(object sender, RoutedEventArgs e)
        {
            Logger.Debug("btnErrors_Click");
            if (_showErrorPanel)
            {
                ErrorList.Visibility = Visibility.Hidden;
                ProcessContainer.Visibility = Visibility.Visible;
                _showErrorPanel = false;
                btnErrors.Content = Resource.BtnShowError;
            }
            else
            {
                ErrorList.Visibility = Visibility.Visible;
                ProcessContainer.Visibility = Visibility.Hidden;
                _showErrorPanel = true;
                btnErrors.Content = Resource.BtnShowTasks;
            }
        }

        /// <summary>
        /// Asks for confirmation, then requests cancellation. CancelAsync only sets
        /// CancellationPending; the step that is already running finishes, and later steps skip
        /// themselves when they see the flag.
        /// </summary>
        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            Logger.Debug("btnCancel_Click");
            if (DialogHelper.ShowConfirm("Cancel installation", "Are you sure you would like to cancel installation?"))
            {
                if (_worker.IsBusy)
                {
                    _worker.CancelAsync();
                }

                // The model status is set to CANCELLED even when the worker is not busy.
                // WorkerRunWorkerCompleted keeps this value only if no errors were recorded.
                _model.InstallStatus = InstallStatus.ApplicationStatusesEnum.CANCELLED;
            }
        }

        /// <summary>
        /// Wires the single worker: reporting and cancellation are enabled, DoWork runs the steps,
        /// ProgressChanged updates the list and RunWorkerCompleted finishes up. Called once from
        /// the constructor, so the handlers are never attached twice.
        /// </summary>
        private void InitializeBackgroundWorkers()
        {
            Logger.Debug("InitializeBackgroundWorkers");
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += SqlWorkerDoWork;
            _worker.ProgressChanged += WorkerProgressChanged;
            _worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
        }

        /// <summary>
        /// Runs after DoWork returns and decides the final status. An unhandled exception from
        /// DoWork becomes ERROR; otherwise any recorded step error gives ERROR; otherwise the
        /// status becomes COMPLETE unless the cancel button already set CANCELLED.
        /// </summary>
        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Logger.Debug("Worker_RunWorkerCompleted");

			// e.Error is set only by exceptions that escape the per-step catches in
			// SqlWorkerDoWork, such as a failure while stopping or restarting the scheduler
			// service.
			if (e.Error != null)
			{
				Logger.Error(e.Error);
				DialogHelper.ShowAlert(e.Error.Message, e.Error.StackTrace);
				_model.InstallStatus = InstallStatus.ApplicationStatusesEnum.ERROR;
			}
			else if (e.Cancelled)
			{
				// DoWork never sets e.Cancel, so in practice a cancel from the button reaches this
				// method through _model.InstallStatus, which the check below keeps as it is.
				Logger.Debug("Cancelled processing installation.");                
				_model.InstallStatus = InstallStatus.ApplicationStatusesEnum.CANCELLED;
			}
			else
			{
				if (_model.Errors.Count > 0)
				{
					_model.InstallStatus = InstallStatus.ApplicationStatusesEnum.ERROR;
				}
				else
				{
					if (!_model.InstallStatus.Equals(InstallStatus.ApplicationStatusesEnum.CANCELLED))
						_model.InstallStatus = InstallStatus.ApplicationStatusesEnum.COMPLETE;
				}
			}

			// Removes the "current step" highlight now that no step is running.
			ProcessContainer.SelectedItems.Clear();

			// Switches to the status view before the model is saved, so the user sees the result
			// even if saving fails.
			SetStatus();
			try
			{
				Logger.Debug("Save model");
				// Saves the model, including the per-step statuses set by the worker. A failure is
				// logged as fatal but does not stop the finished event.
				RegistryManager.SaveModel();
			}
			catch (Exception exception)
			{
				Logger.Fatal("Fatal error saving model", exception);
			}
			
			RaiseInstallationFinishedEvent();
		}

        /// <summary>
        /// Bubbling routed event raised once the install ends, whatever the outcome, so that a
        /// parent element can move the wizard on.
        /// </summary>
        public static readonly RoutedEvent InstallationFinishedEvent = EventManager.RegisterRoutedEvent("InstallationFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InstallProgress));
        public event RoutedEventHandler InstallationFinished
        {
            add { AddHandler(InstallationFinishedEvent, value); }
            remove { RemoveHandler(InstallationFinishedEvent, value); }
        }
        /// <summary>
        /// Raised from WorkerRunWorkerCompleted as its last step.
        /// </summary>
        void RaiseInstallationFinishedEvent()
        {
            Logger.Debug("RaiseInstallationFinishedEvent");
            RoutedEventArgs newEventArgs = new RoutedEventArgs(InstallationFinishedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Maps the final status to the status text and the error buttons: only ERROR binds the
        /// error list and shows the show-errors and copy buttons. Any status other than CANCELLED
        /// or ERROR shows the complete text. Finally it hides the progress grid and shows the
        /// status grid.
        /// </summary>
        private void SetStatus()
        {
            Logger.Debug("SetStatus");

            switch (_model.InstallStatus)
            {
                case InstallStatus.ApplicationStatusesEnum.CANCELLED:
                    txtStatus.Text = Resource.FinishTextCancel;
					btnCopyErrors.Visibility = Visibility.Hidden;
                    btnErrors.Visibility = Visibility.Hidden;
                    break;
                case InstallStatus.ApplicationStatusesEnum.ERROR:
                    txtStatus.Text = Resource.FinishTextError;
                    ErrorList.ItemsSource = _model.Errors;
                    btnErrors.Content = Resource.BtnShowError;
					btnCopyErrors.Visibility = Visibility.Visible;
                    btnErrors.Visibility = Visibility.Visible;
                    btnCopyErrors.Content = Resource.BtnCopyErrors;
                    break;
                default:
                    txtStatus.Text = Resource.FinishTextComplete;
                    btnCopyErrors.Visibility = Visibility.Hidden;
                    btnErrors.Visibility = Visibility.Hidden;
                    break;
            }
            grdProgress.Visibility = Visibility.Hidden;
            grdStatus.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles one step report. UserState is a two-element string array: the step label and
        /// either an empty string for success or Resource.Error for failure. Reports whose
        /// UserState is not a string array are ignored.
        /// </summary>
        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                Logger.Debug("Worker_ProgressChanged");
                var reportedStep = e.UserState as string[];
                if (reportedStep != null)
                {
                    // SingleOrDefault throws if the label occurs more than once in _processList;
                    // the catch below then logs it and this report is skipped, including the
                    // counter update.
                    var processItem = _processList.Where(a => a.Equals(reportedStep[0])).SingleOrDefault();
                    var index = _processList.IndexOf(processItem);

                    // The list box container exists only for items that have been generated, for
                    // example ones scrolled into view; without a container the styling and the
                    // move to the next item are skipped, but the counter still advances.
                    var item = (ListBoxItem)ProcessContainer.ItemContainerGenerator.ContainerFromItem(processItem);
                    if (item != null)
                    {
                        ProcessContainer.SelectedItems.Remove(item);
                        // The result element picks the style: error items and completed items get
                        // different list box styles.
                        if (reportedStep[1].Equals(Resource.Error))
                        {
                            item.Style = (Style)item.FindResource("InstallProcessListBoxErrorItemStyle");
                        }
                        else
                        {
                            item.Style = (Style)item.FindResource("InstallProcessListBoxProcessedItemStyle");
                        }
                        // Highlights and scrolls to the next label, if there is one, so the list
                        // follows the steps. The last item has no successor.
                        if (index < (_processList.Count - 1))
                        {
                            ProcessContainer.SelectedItems.Add(_processList[index + 1]);
                            ProcessContainer.ScrollIntoView(_processList[index + 1]);
                        }
                    }
                    // Every report raises the counter, including reports for labels that are not
                    // in the list, such as key generation or default themes. The value is reports
                    // divided by list length times 100: for example, 3 reports against a six-item
                    // list gives 50.
                    _processedItems++;
                    cntlStatus.Value = (double)_processedItems / _processList.Count * 100;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Updating progress status error", exception);
            }
        }

        /// <summary>
        /// Runs on the background thread and performs every step in a fixed order: scheduler stop,
        /// key generation, administration database creation and update, default themes, config
        /// files, then for a Full install IIS, web directories, shortcuts, the IIS step, admin
        /// password, views and projects, and finally the scheduler restart. Each step catches its
        /// own exception, marks its status as ERROR, reports the label with Resource.Error and adds
        /// an ErrorStorage, so one failure does not stop the later steps. Cancellation is checked
        /// only before a step starts, and a skipped step sends no report.
        /// </summary>
        private void SqlWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            // The argument is the InstallationType passed to RunWorkerAsync by StartInstallation.
            var installationType = (InstallationType)e.Argument;
			if (worker != null)
			{
				// The scheduler service is stopped before any database or config change and
				// restarted at the very end. Neither call is inside a try/catch, so a failure here
				// ends DoWork and arrives as e.Error.
				if (_model.Features.Scheduler)
					ServiceManager.StopService(InsightSchedulerService);

                // Records whether a new encryption key was generated; it is passed to every
                // ChangeConfig call below.
                bool isKeyWasModified = false;

                // A custom key is generated only when a new database is created for the component
                // data service; an existing database keeps its key.
                if (_model.CustomKey && _model.Features.ComponentDataService && !_model.DBSetting.UseExistingDB && !worker.CancellationPending)
                {
                    try
                    {
                        Logger.Info("Generate custom encryption key");
                        SecurityManager.GenerateKey();
                        isKeyWasModified = true;
                        _model.Status.GenerateKey = InstallStatus.StatusEnum.COMPLETE;
                        worker.ReportProgress(0, new[] { Resource.GenerateKey, string.Empty });
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception);
                        _model.Status.GenerateKey = InstallStatus.StatusEnum.ERROR;
                        worker.ReportProgress(0, new[] { Resource.GenerateKey, Resource.Error });
                        _model.Errors.Add(new ErrorStorage("Error generating key.", exception));
                    }
                }

                // The administration database is created only when the settings do not reuse an
                // existing one.
                if (!_model.DBSetting.UseExistingDB)
                {
                    try
                    {
                        if (_model.Features.ComponentDataService && !worker.CancellationPending)
                        {
                            Logger.Info(string.Format("Create Administration database: {0}", _model.DBSetting.AuthDBName));

                            var authConnectionInfo = DbConnectionManager.GetConnectionInformation(false);

							// The single-tenant and multi-tenant setups use different creation
							// scripts.
							if(!_model.MultiTenant)
								ConnectionManager.CreateInsightDBFromScript(authConnectionInfo, _model.DBSetting.AuthDBName, true);
							else
								ConnectionManager.CreateMultiTenantDBFromScript(authConnectionInfo, _model.DBSetting.AuthDBName, true);

							// Fills the model's document storage only if it is not set yet; the
							// default themes step below uses it.
							if (_model.DBSetting.AuthConnectionInfo == null)
							{
								authConnectionInfo = DbConnectionManager.GetConnectionInformation(false);
								_model.DBSetting.AuthConnectionInfo = new InsightDirectDocumentStorage(authConnectionInfo);
							}

                            _model.Status.CreateAuthDB = InstallStatus.StatusEnum.COMPLETE;
                            worker.ReportProgress(0, new[] { Resource.CreateAuthDb, string.Empty });
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception);
                        _model.Status.CreateAuthDB = InstallStatus.StatusEnum.ERROR;
                        worker.ReportProgress(0, new[] { Resource.CreateAuthDb, Resource.Error });
                        _model.Errors.Add(new ErrorStorage("Error creating Administration database.", exception));
                    }
                }

                // Runs for new and existing databases alike, so an existing administration
                // database is brought to the current version. It uses _authConInfo, which was read
                // in StartInstallation.
                try
                {
                    if (_model.Features.ComponentDataService && !worker.CancellationPending)
                    {
                        Logger.Info(string.Format("Update Administration database: {0}", _model.DBSetting.AuthDBName));
                        var callBack = new EmptyProcessingCallBack();
						if (!_model.MultiTenant)
							DBVersionUpdater.SimpleUpdateInsightBase(_authConInfo, callBack);
						else
							DBVersionUpdater.SimpleUpdateMultiTenantBase(_authConInfo, callBack);

                        _model.Status.UpdateAuthDB = InstallStatus.StatusEnum.COMPLETE;
                        worker.ReportProgress(0, new[] { Resource.UpdateAuthDb, string.Empty });
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                    _model.Status.UpdateAuthDB = InstallStatus.StatusEnum.ERROR;
                    worker.ReportProgress(0, new[] { Resource.UpdateAuthDb, Resource.Error });
                    _model.Errors.Add(new ErrorStorage("Error updating Administration database.", exception));
                }

				// Default themes are loaded only for single-tenant installs. The label reported
				// here is a fixed string that is not in _processList, so it moves the counter but
				// has no list item.
				try
				{
					if (_model.Features.ComponentDataService && !worker.CancellationPending && !_model.MultiTenant)
					{
						Logger.Info("Create default themes");
						LoadDefaultThemes(_model.DBSetting.AuthConnectionInfo, new AdministratorUser());
						worker.ReportProgress(0, new String[] { "Create default themes", String.Empty });
					}
				}
				catch (Exception exception)
				{
					Logger.Error(exception);
					worker.ReportProgress(0, new[] { "Create default themes", Resource.Error });
					_model.Errors.Add(new ErrorStorage("Error creating default themes.", exception));
				}

                // Rewrites config files when the component data service or the HTML feature is
                // selected. The parts are chosen by feature and installation type, and more than
                // one of them can apply in a single run.
                try
                {
                    Logger.Debug("Change config files");
                    if ((_model.Features.ComponentDataService || _model.Features.InsightHtml) && !worker.CancellationPending)
                    {
                        string[] configs = new String[] { };
                        // The five desktop and server configs are rewritten only when the HTML
                        // feature is not selected.
                        if (!_model.Features.InsightHtml)
                        {
                            configs = new[]
                                {
                                    @"ImportExport\IxbeDor.Insight.ImportExport.EntryPoint.exe.config",
                                    @"OfficeISClients\ExcelPlugIn\IxbeDor.Insight.ExcelAddIn.dll.config",
                                    @"Server\IxbeDor.Insight.DashboardServer.exe.config",
                                    @"SchedulerServer\IxbeDor.Insight.Scheduler.exe.config",
                                    @"InstallManager\CustomProjectInstaller\GaltarixProjectInstaller.exe.config"
                                };

                            foreach (var config in configs)
                            {
                                var configPath = Path.Combine(_model.InstallDirectory, config);
                                ConfigManager.ChangeConfig(configPath, _authConInfo, false, isKeyWasModified, _model.MultiTenant);
                            }
                        }

                        // A Db install rewrites only the data service web config, besides the
                        // desktop configs above.
                        if (installationType == InstallationType.Db)
                        {
                            var configPath = Path.Combine(_model.InstallDirectory, @"WcfDataService\Web.Config");
                            ConfigManager.ChangeConfig(configPath, _authConInfo, false, isKeyWasModified, _model.MultiTenant);
                        }

                        // A Full install rewrites every path in ConfigManager.FullConfigsPaths,
                        // with the third argument set to true instead of false, and points the
                        // data service URL at the full computer name from the web directory
                        // context.
                        if (installationType == InstallationType.Full)
                        {
                            configs = ConfigManager.FullConfigsPaths;
                            foreach (var config in configs)
                            {
                                var configPath = Path.Combine(_model.InstallDirectory, config);
                                ConfigManager.ChangeConfig(configPath, _authConInfo, true, isKeyWasModified, _model.MultiTenant);
                            }
                            ConfigManager.ChangeDataServiceUrl(InstallationModel.Instance.WebDirectoryContext.FullComputerName);
                        }

                        // The scheduler config gets the encrypted administrator password. It gets
                        // the connection information only when the component data service is
                        // installed here; otherwise it gets null.
                        if (_model.Features.Scheduler)
                        {
                            var configPath = Path.Combine(_model.InstallDirectory, @"SchedulerServer\IxbeDor.Insight.Scheduler.exe.config");
                            ConnectionInformation connectionInformation = _authConInfo;
                            if (!_model.Features.ComponentDataService)
                                connectionInformation = null;
                            ConfigManager.ChangeShedulerConfig(configPath,
                                                               CryptoManager.Crypt(_model.WebDirectoryContext.AdministratorPassword),
                                                               connectionInformation,
															   _model.MultiTenant);
                        }

                        // Success is reported only when this block ran; without either feature no
                        // report is sent, although UpdateConfigs is in the list only when the
                        // component data service is selected.
                        worker.ReportProgress(0, new[] { Resource.UpdateConfigs, string.Empty });
                        _model.Status.UpdateConfigs = InstallStatus.StatusEnum.COMPLETE;
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error("Change config files", exception);
                    _model.Status.UpdateConfigs = InstallStatus.StatusEnum.ERROR;
                    worker.ReportProgress(0, new[] { Resource.UpdateConfigs, Resource.Error });
                    _model.Errors.Add(new ErrorStorage("Error changing config files.", exception));
                }

                // All IIS, web directory, shortcut and project steps run only for a Full install.
                if (installationType == InstallationType.Full)
                {
                    Logger.Debug("Registration web directories");
                    String name;
                    String path;
                    try
                    {
                        if (!worker.CancellationPending)
                        {
                            Logger.Debug("Preparing IIS");
                            WebRegistrator.PrepareIis();
                            worker.ReportProgress(0, new[] { Resource.PrepareIis, string.Empty });
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("Error preparing IIS", exception);
                        worker.ReportProgress(0, new[] { Resource.PrepareIis, Resource.Error });
                        _model.Errors.Add(new ErrorStorage("Error preparing IIS", exception));
                    }

                    try
                    {
                        Logger.Debug("model.Features.ComponentDataService = " + _model.Features.ComponentDataService.ToString());
                        if (_model.Features.ComponentDataService && !worker.CancellationPending)
                        {
                            Logger.Debug("Register ComponentDataService");
                            // Directory name and physical folder are the same value from the
                            // model, placed under the install directory.
                            name = _model.VirtualDirs.ComponentDataServiceName;
                            path = Path.Combine(_model.InstallDirectory, _model.VirtualDirs.ComponentDataServiceName);
                            WebRegistrator.RegisterVirtualDirectory(name, path);
                            _model.Status.RegisterComponentDataService = InstallStatus.StatusEnum.COMPLETE;
                            worker.ReportProgress(0, new[] { registerComponentDataserviceWebdir, String.Empty });
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(string.Format("Registration {0} web directory", _model.VirtualDirs.ComponentDataServiceName), exception);
                        _model.Status.RegisterComponentDataService = InstallStatus.StatusEnum.ERROR;
                        worker.ReportProgress(0, new[] { registerComponentDataserviceWebdir, Resource.Error });
                        _model.Errors.Add(new ErrorStorage(string.Format("Error registering {0} Web directory", _model.VirtualDirs.ComponentDataServiceName), exception));
                    }

                    try
                    {
                        Logger.Debug("model.Features.InsightHtml = " + _model.Features.InsightHtml.ToString());
                        // Two web directories, the HTML root and its report folder, are always
                        // registered. The five application directories are registered only when
                        // IsReportHtmlOnly is the string "0". A failure in any registration stops
                        // the rest and marks the whole HTML step as ERROR.
                        if (_model.Features.InsightHtml && !worker.CancellationPending)
                        {
                            Logger.Debug("Register Insight Html");
							name = _model.VirtualDirs.InsightHtmlName;
							path = Path.Combine(_model.InstallDirectory, "HtmlInsight");
                            WebRegistrator.RegisterVirtualDirectory(name, path);

                            name = _model.VirtualDirs.InsightReportHtmlName;
                            path = Path.Combine(_model.InstallDirectory, "HtmlInsight\\reporthtml");
                            WebRegistrator.RegisterVirtualDirectory(name, path);

                            if (_model.IsReportHtmlOnly == "0")
                            {

                                name = _model.VirtualDirs.InsightAdminHtmlName;
                                path = Path.Combine(_model.InstallDirectory, "HtmlInsight\\Admin");
                                WebRegistrator.RegisterVirtualDirectory(name, path);


                                name = _model.VirtualDirs.InsightStudioHtmlName;
                                path = Path.Combine(_model.InstallDirectory, "HtmlInsight\\Studio");
                                WebRegistrator.RegisterVirtualDirectory(name, path);



                                name = _model.VirtualDirs.InsightViewHtmlName;
                                path = Path.Combine(_model.InstallDirectory, "HtmlInsight\\View");
                                WebRegistrator.RegisterVirtualDirectory(name, path);

                                name = _model.VirtualDirs.InsightDataLoadHtmlName;
                                path = Path.Combine(_model.InstallDirectory, "HtmlInsight\\DataLoad");
                                WebRegistrator.RegisterVirtualDirectory(name, path);

                                name = _model.VirtualDirs.InsightThemeManagerHtmlName;
                                path = Path.Combine(_model.InstallDirectory, "HtmlInsight\\Themes");
                                WebRegistrator.RegisterVirtualDirectory(name, path);
                            }

                            _model.Status.RegisterInsightHtml = InstallStatus.StatusEnum.COMPLETE;
                            worker.ReportProgress(0, new[] { registerInsightHtmlWebdir, String.Empty });
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(string.Format("Registration {0} web directory", _model.VirtualDirs.InsightHtmlName), exception);
                        _model.Status.RegisterInsightHtml = InstallStatus.StatusEnum.ERROR;
						worker.ReportProgress(0, new[] { registerInsightHtmlWebdir, Resource.Error });
                        _model.Errors.Add(new ErrorStorage(string.Format("Error registering {0} Web directory", _model.VirtualDirs.InsightHtmlName), exception));
                    }

                    try
                    {
                        Logger.Debug("model.Features.DataFileProcessorService = " + _model.Features.DataFileProcessorService.ToString());
                        // Registers the data file processor service directory under the same name
                        // as its folder, as for the component data service above.
                        if (_model.Features.DataFileProcessorService && !worker.CancellationPending)
                        {
                            Logger.Debug("Register DataFileProcessorService");
                            name = _model.VirtualDirs.DataFileProcessorServiceName;
                            path = Path.Combine(_model.InstallDirectory, _model.VirtualDirs.DataFileProcessorServiceName);
                            WebRegistrator.RegisterVirtualDirectory(name, path);
                            _model.Status.RegisterDataFileProcessorService = InstallStatus.StatusEnum.COMPLETE;
                            worker.ReportProgress(0, new[] { registerDataFileProcessorServiceWebdir, String.Empty });
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(string.Format("Registration {0} web directory", _model.VirtualDirs.DataFileProcessorServiceName), exception);
                        _model.Status.RegisterDataFileProcessorService = InstallStatus.StatusEnum.ERROR;
                        worker.ReportProgress(0, new[] { registerDataFileProcessorServiceWebdir, Resource.Error });
                        _model.Errors.Add(new ErrorStorage(string.Format("Error registering {0} Web directory", _model.VirtualDirs.DataFileProcessorServiceName), exception));
                    }

                    try
                    {
                        Logger.Debug("Creating shortcuts");
                        string imagesDirectory = Path.Combine(_model.ApplicationDirectory, "Images");
                        // Shortcuts are made only for the full HTML install. The CreateShortcuts
                        // report is sent even when this condition is false, so the list item is
                        // still marked as processed.
                        if (_model.Features.InsightHtml && _model.IsReportHtmlOnly == "0" && !worker.CancellationPending)
                        {
                            bool isMultiTenantRegime = false;
                            if (!_model.Features.ComponentDataService && _model.WebDirectoryContext.UseRemoteWcf)
                            {
                                try
                                {
                                    var protocol = _model.WebDirectoryContext.RemoteWcfUseSSL ? "https" : "http";
                                    var url = string.Format("{0}://{1}:{2}/WcfDataService/InsightApi.svc",
                                       protocol,
                                       _model.WebDirectoryContext.RemoteWcfHost,
                                       _model.WebDirectoryContext.RemoteWcfPort);
                                    var client = new InsightApiClient(url);
                                    isMultiTenantRegime = client.IsMultiTenantMode();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Debug("Can't check MultiTenant mode", ex);
                                }
                            }

                            Logger.Debug("Creating Galtarix Insight Html shortcuts");
                            ShortcutManager.CreateShortcut("Studio", _model.VirtualDirs.InsightStudioHtmlName, "Studio", Path.Combine(imagesDirectory, "Editor.ico"));
                            _model.Status.CreateShortcutHtmlStudio = InstallStatus.StatusEnum.COMPLETE;

                            // The tenant console shortcut is added when the local install is
                            // multi-tenant or the remote service reported multi-tenant mode.
                            if (_model.MultiTenant || isMultiTenantRegime)
                            {
                                ShortcutManager.CreateShortcut("Tenant Console", _model.VirtualDirs.InsightAdminHtmlName + "/MTConsole.aspx", "Tenant Console", Path.Combine(imagesDirectory, "Admin.ico"));
                            }

                            ShortcutManager.CreateShortcut("Admin Console", _model.VirtualDirs.InsightAdminHtmlName, "Admin Console", Path.Combine(imagesDirectory, "Admin.ico"));

                            ShortcutManager.CreateShortcut("Setup Analytics Project", _model.VirtualDirs.InsightAdminHtmlName + "/Default.aspx?SetupSolutionMode=true", "Setup Analytics Project", Path.Combine(imagesDirectory, "Installation-Wizard.ico"));
                            _model.Status.CreateShortcutHtmlAdmin = InstallStatus.StatusEnum.COMPLETE;

                            ShortcutManager.CreateShortcut("Data Loader", _model.VirtualDirs.InsightDataLoadHtmlName, "Data Loader", Path.Combine(imagesDirectory, "DataLoad.ico"));
                            _model.Status.CreateShortcutHtmlDataLoad = InstallStatus.StatusEnum.COMPLETE;

                            ShortcutManager.CreateShortcut("Viewer", _model.VirtualDirs.InsightViewHtmlName, "Viewer", Path.Combine(imagesDirectory, "Viewer.ico"));
                            _model.Status.CreateShortcutHtmlViewer = InstallStatus.StatusEnum.COMPLETE;

                            ShortcutManager.CreateShortcut("Themes and Formats", _model.VirtualDirs.InsightThemeManagerHtmlName, "Themes and Formats", Path.Combine(imagesDirectory, "Theme.ico"));
                            _model.Status.CreateShortcutHtmlThemeManager = InstallStatus.StatusEnum.COMPLETE;
                        }
                        worker.ReportProgress(0, new[] { Resource.CreateShortcuts, string.Empty });
                    }
                    catch (Exception exception)
                    {
                        // One exception marks all five shortcut statuses as ERROR, including the
                        // ones already created before the failure.
                        Logger.Error("Error creating shortcuts", exception);
                        _model.Status.CreateShortcutHtmlAdmin = InstallStatus.StatusEnum.ERROR;
                        _model.Status.CreateShortcutHtmlDataLoad = InstallStatus.StatusEnum.ERROR;
                        _model.Status.CreateShortcutHtmlStudio = InstallStatus.StatusEnum.ERROR;
                        _model.Status.CreateShortcutHtmlViewer = InstallStatus.StatusEnum.ERROR;
                        _model.Status.CreateShortcutHtmlThemeManager = InstallStatus.StatusEnum.ERROR;
                        worker.ReportProgress(0, new[] { Resource.CreateShortcuts, Resource.Error });
                        _model.Errors.Add(new ErrorStorage("Error creating shortcuts", exception));
                    }

                    try
                    {
                        // The WebRegistrator call runs only for IIS versions 5, 6 and 7. For other
                        // versions the status is still COMPLETE and success is still reported.
                        if (!worker.CancellationPending && new[] { 5, 6, 7 }.Contains(_model.WebDirectoryContext.IISVersion))
                        {
                            WebRegistrator.WcfFix();
                        }
                        _model.Status.RunWCFFix = InstallStatus.StatusEnum.COMPLETE;
                        worker.ReportProgress(0, new[] { Resource.SetupIis, string.Empty });
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("Restarting IIS", exception);
                        _model.Status.RunWCFFix = InstallStatus.StatusEnum.ERROR;
                        worker.ReportProgress(0, new[] { Resource.SetupIis, Resource.Error });
                        _model.Errors.Add(new ErrorStorage("Restarting IIS error", exception));
                    }

                    // Sets the administrator password from the web directory context.
                    // SetAdminPassword acts only if the component data service directory was
                    // registered in this run, but it always sends a report.
                    SetAdminPassword(worker, _model.WebDirectoryContext.AdministratorPassword);

                    try
                    {
                        Logger.Debug("Create views");
                        // Views are synchronized only when ViewManager says it is needed. A
                        // failure here is logged only: no status, report or ErrorStorage is
                        // recorded.
                        if (ViewManager.IsSynhronizationNeeded())
                        {
                            ViewManager.SynchronizeViews();
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("Create views", exception);
                    }
                    try
                    {
                        // Projects are updated only when requested, not cancelled and not
                        // multi-tenant. The status is COMPLETE and success is reported even when
                        // the update was skipped.
                        if (!worker.CancellationPending && _model.UpdateAllProjects && !_model.MultiTenant)
                        {
                            ProjectManager.UpdateAllProjects();
                        }
                        _model.Status.UpdateAllProjects = InstallStatus.StatusEnum.COMPLETE;
                        worker.ReportProgress(0, new[] { Resource.UpdateAllProjects, string.Empty });
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("Updating all projects", exception);
                        _model.Status.UpdateAllProjects = InstallStatus.StatusEnum.ERROR;
                        worker.ReportProgress(0, new[] { Resource.UpdateAllProjects, Resource.Error });
                        _model.Errors.Add(new ErrorStorage("Updating all projects error", exception));
                    }
                }

                // A Db install that created a new database sets the admin password to a fixed
                // literal instead of the one from the web directory context. The same gate applies
                // inside SetAdminPassword, so the change happens only if
                // RegisterComponentDataService is already COMPLETE in the model.
                if (installationType == InstallationType.Db && !_model.DBSetting.UseExistingDB)
                {
                    SetAdminPassword(worker, "password");
                }

                if (_model.Features.Scheduler)
                    ServiceManager.RestartService(InsightSchedulerService);
    		}
		}

        /// <summary>
        /// Changes the administrator password in the administration database. It uses the
        /// single-tenant or tenant admin routine as the model says, and it needs the component data
        /// service registration to have completed. The status becomes COMPLETE and the
        /// SetAdminPassword label is reported even when the gate skips the change.
        /// </summary>
        private void SetAdminPassword(BackgroundWorker bw, string password)
        {
            try
            {
                if (!bw.CancellationPending && _model.Status.RegisterComponentDataService ==
                    InstallStatus.StatusEnum.COMPLETE)
                {
                    Logger.Info("Change Administrator password...");
                    // Reads fresh connection information here rather than using _authConInfo.
                    ConnectionInformation authConnectionInfo =
                        DbConnectionManager.GetConnectionInformation(false);

					if (_model.MultiTenant == false)
						ConfigManager.ChangeAdminPasswordInDB(authConnectionInfo, password);
					else
						ConnectionManager.ChangeTenantAdminPasswordInDB(authConnectionInfo, password, null);
				}
                _model.Status.SetAdminPassword = InstallStatus.StatusEnum.COMPLETE;
                bw.ReportProgress(0, new[] { Resource.SetAdminPassword, string.Empty });
            }
            catch (Exception exception)
            {
                Logger.Error("Changing Administrator password", exception);
                _model.Status.SetAdminPassword = InstallStatus.StatusEnum.ERROR;
                bw.ReportProgress(0, new[] { Resource.SetAdminPassword, Resource.Error });
                _model.Errors.Add(new ErrorStorage("Changing Administrator password error", exception));
            }
        }

        /// <summary>
        /// Seeds the themes from the bundled DefaultTheme.xml, read from a StylesAndThemes folder
        /// next to the running assembly. It returns at once if the storage already holds any
        /// DashboardTheme, so running it again does not create duplicates. Each theme found in the
        /// export is saved with the given user. A missing or unreadable file throws to the caller.
        /// </summary>
        public static void LoadDefaultThemes(IDocumentStorage storage, User user) 
        {
            if (storage.GetAllDocuments<DashboardTheme>().Length > 0)
                return;
            string exportPath = Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), "StylesAndThemes", "DefaultTheme.xml");
            // The file holds an AdminExportData data contract; only its DashboardTheme objects are
            // used, and other object types are ignored.
            var data = TypeConversion.DeserializeDataContract<AdminExportData>(File.ReadAllBytes(exportPath));

            foreach (var dashboardTheme in data.Objects.OfType<DashboardTheme>())
            {
                storage.SaveDocument(dashboardTheme, user);
            }
        }

		/// <summary>
		/// Starts the install. It reads the connection information, binds and highlights the step
		/// list, resets the view, the counter and the model errors, and then starts the worker with
		/// the installation type. If anything throws before RunWorkerAsync, the exception is only
		/// logged: the worker does not start and InstallationFinished is never raised.
		/// </summary>
		public void StartInstallation(InstallationType installationType)
		{
			try
			{
				Logger.Debug("StartInstallation");
				// Must be read before the worker starts, because the database update and config
				// steps use _authConInfo.
				_authConInfo = DbConnectionManager.GetConnectionInformation(false);

				// Clearing ItemsSource first forces the list to rebind, since GetProcessList
				// returns the same list instance every time.
				ProcessContainer.ItemsSource = null;
				ProcessContainer.ItemsSource = GetProcessList(installationType);
				// Highlights the first step. An empty list throws here, for example for a Db
				// install without the component data service; the catch then logs it and the
				// worker is not started.
				ProcessContainer.SelectedItems.Add(_processList[0]);

				grdProgress.Visibility = Visibility.Visible;
				ErrorList.Visibility = Visibility.Hidden;
				grdStatus.Visibility = Visibility.Hidden;
				_showErrorPanel = false;

				_processedItems = 0;
				// Clears errors from a previous run, since WorkerRunWorkerCompleted decides
				// between ERROR and COMPLETE by the error count.
				_model.Errors.Clear();
				// Integer division: with _processedItems at 0 this is always 0, which resets the
				// bar to empty.
				cntlStatus.Value = _processedItems / _processList.Count * 100;
				// Throws InvalidOperationException if the worker is still busy from an earlier
				// run; the catch logs it.
				_worker.RunWorkerAsync(installationType);
			}
			catch (Exception ex)
			{
				Logger.Error("Error installing", ex);
			}
		}
        /// <summary>
        /// Builds the step labels once and then returns the cached list on every later call, so a
        /// change of settings or installation type after the first call does not change the list.
        /// The order matches the order in which SqlWorkerDoWork reports. Key generation, default
        /// themes and view creation get no entry.
        /// </summary>
        public List<String> GetProcessList(InstallationType installationType)
        {
            if (_processList.Count == 0)
            {
                if (_model.Features.ComponentDataService)
                {
                    // CreateAuthDb is listed only for a new database, in line with the create step
                    // in SqlWorkerDoWork.
                    if (!_model.DBSetting.UseExistingDB)
                    {
                        _processList.Add(Resource.CreateAuthDb);
                    }
                    _processList.Add(Resource.UpdateAuthDb);
                    _processList.Add(Resource.UpdateConfigs);
                }
                if (installationType == InstallationType.Full)
                {
                    _processList.Add(Resource.PrepareIis);
                    if (_model.Features.ComponentDataService)
                    {
                        _processList.Add(registerComponentDataserviceWebdir);
                    }
                    if (_model.Features.InsightHtml)
                    {
                        _processList.Add(registerInsightHtmlWebdir);
                    }
                    if (_model.Features.DataFileProcessorService)
                    {
                        _processList.Add(registerDataFileProcessorServiceWebdir);
                    }
                    _processList.Add(Resource.CreateShortcuts);
                    _processList.Add(Resource.SetupIis);
                    // SetAdminPassword is listed only for a new database, although the Full path
                    // reports it in both cases.
                    if (!_model.DBSetting.UseExistingDB)
                    {
                        _processList.Add(Resource.SetAdminPassword);
                    }
                    if (_model.UpdateAllProjects)
                    {
                        _processList.Add(Resource.UpdateAllProjects);
                    }
                }
            }
            return _processList;
        }

        /// <summary>
        /// Sets the page texts and formats the three web directory labels from
        /// Resource.RegisterWebDir with the model's virtual directory names; for example, a format
        /// of "Register {0}" with the name "Api" gives "Register Api". The names are read once, in
        /// the constructor, so later changes to them are not reflected.
        /// </summary>
        private void SetLabelText()
        {
            Logger.Debug("SetLabelText");
            PageTitle.Text = Resource.InstallProgressTitle;
            btnCancel.Content = Resource.BtnCancel;
            registerComponentDataserviceWebdir = string.Format(Resource.RegisterWebDir, _model.VirtualDirs.ComponentDataServiceName);
            registerInsightHtmlWebdir = string.Format(Resource.RegisterWebDir, _model.VirtualDirs.InsightHtmlName);
            registerDataFileProcessorServiceWebdir = string.Format(Resource.RegisterWebDir, _model.VirtualDirs.DataFileProcessorServiceName);
        }
        /// <summary>
        /// Full runs every step including IIS, web directories, shortcuts and projects; Db limits
        /// the run to the database and config steps.
        /// </summary>
        public enum InstallationType { Full, Db }
	}
}
