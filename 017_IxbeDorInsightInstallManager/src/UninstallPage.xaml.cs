/*
 * Runs component uninstallation on a page that lists the steps, shows progress and ends with a
 * status message. The constructor builds step labels from the model's virtual directory names,
 * fills the step list from enabled features whose registration is recorded as COMPLETE, and starts
 * a BackgroundWorker. The worker unregisters web directories and removes shortcuts, reporting each
 * finished step as a two-element string array of step label and either an empty string or "Error".
 * The progress handler matches that label against the list, restyles the step and selects the next
 * one. On completion the page shows the result, saves the model, removes the stored statuses, and
 * turns Cancel into Close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Resources;
using log4net;

namespace Ixbedor.Insight.InstallManager
{
    /// <summary>
    /// Interaction logic for UninstallPage.xaml
    /// </summary>
    public partial class UninstallPage : Page
    {
        /// <summary>
        /// The string constants below are user-facing titles, button captions and final status
        /// messages; UnregisterWebdir is a format template with one placeholder for a virtual
        /// directory name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UninstallPage));
        private const string InstallPart = "Components Uninstallation";
        private const string UninstallProgressTitle = "Uninstalling Components";
        private const string BtnCancel = "Cancel";
        private const string BtnClose = "Close";
        private const string UninstallFinished = "Uninstallation is finished. Press Close button to exit the application.";
        private const string UninstallError = "Uninstallation was cancelled because some errors are occurred. Press Close button to exit the application.";
        private const string UninstallCancel = "Uninstallation was cancelled. Press Close button to exit the application.";

        private const string UnregisterWebdir = "Unregistering {0} Web Directory";
        /// <summary>
        /// Step labels built by SetLabelText; they are both the items shown in the list and the
        /// keys the worker sends in its progress reports, so the two must be the same strings.
        /// </summary>
        private string _unregisterComponentDataserviceWebdir;
        private string _unregisterInsightHtmlWebdir;
        private string _unregisterDataFileProcessorServiceWebdir;

        private const string RemoveShortcuts = "Deleting shortcuts";

        private const string Error = "Error";

        private readonly InstallationModel _model = InstallationModel.Instance;
        /// <summary>
        /// Ordered step labels bound to ProcessContainer; the order matches the order of the steps
        /// in WorkerDoWork, which lets the progress handler select the following step as index + 1.
        /// </summary>
        private readonly List<string> _processList = new List<string>();
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        /// <summary>
        /// Number of progress reports received in this run; divided by the step count to give the
        /// progress bar percentage.
        /// </summary>
        private int _processedItems;

        /// <summary>
        /// Set when the worker completes so that the same button then closes the application
        /// instead of cancelling.
        /// </summary>
        private bool _isUninstallFinished;

        public UninstallPage()
        {
            try
            {
                Logger.Debug("Start");
                InitializeComponent();
                InitializeBackgroundWorkers();
                // SetLabelText must run before StartUninstallation, because GetProcessList adds
                // the label fields it sets; called earlier, the list would hold nulls that no
                // progress report could match.
                SetLabelText();
                StartUninstallation();
                btnCancel.Click += btnCancel_Click;
                ErrorList.Visibility = Visibility.Collapsed;
                // Registers the escape control character as an access key for btnCancel, so that
                // key triggers the same Click handler as the button.
                System.Windows.Input.AccessKeyManager.Register("\x1b", btnCancel);
            }
            catch (Exception exception)
            {
                // Any failure is only logged, so the page can stay open half-initialised, for
                // example without the Click handler if StartUninstallation was never reached.
                Logger.Error("General Error", exception);
            }
        }

        #region Background workers

        /// <summary>
        /// Инициализация параметров фоновых процессов.
        /// </summary>
        private void InitializeBackgroundWorkers()
        {
            Logger.Debug("InitializeBackgroundWorkers");
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += WorkerDoWork;
            _worker.ProgressChanged += WorkerProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        /// <summary>
        /// Обработка события окончания фонового процесса.
        /// </summary>
        /// <param name="sender">Фоновый процесс.</param>
        /// <param name="e">Аргументы выполнения метода DoWork().</param>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after WorkerDoWork returns; it tells apart an exception that escaped the worker
            // (e.Error), a cancellation (e.Cancelled), and a normal run that may still have
            // collected errors in _model.Errors.
            Logger.Debug("Worker_RunWorkerCompleted");
            var textBlock = new TextBlock();
            if (e.Error != null)
            {
                Logger.Error(e.Error.Message);
                DialogHelper.ShowAlert(e.Error.Message, e.Error.StackTrace);
                textBlock.Text = UninstallError;
            }
            else if (e.Cancelled)
            {
                Logger.Debug("Cancelled processing uninstallation.");
                textBlock.Text = UninstallCancel;
            }
            else
            {
                // Step failures caught inside WorkerDoWork do not reach e.Error; they show up only
                // here as entries in _model.Errors, in which case the step list is replaced by the
                // error list.
                if (_model.Errors.Count != 0)
                {
                    textBlock.Text = UninstallError;
                    _model.InstallStatus = InstallStatus.ApplicationStatusesEnum.UNINSTALLED;

                    ProcessContainer.Visibility = Visibility.Collapsed;
                    ErrorList.ItemsSource = _model.Errors;
                    ErrorList.Visibility = Visibility.Visible;
                }
                else
                {
                    _model.InstallStatus = InstallStatus.ApplicationStatusesEnum.COMPLETE;
                    textBlock.Text = UninstallFinished;
                }
            }

            // Clears any step still highlighted, such as steps skipped after a cancellation, so no
            // step looks as if it is in progress.
            ProcessContainer.SelectedItems.Clear();

            try
            {
                Logger.Debug("Delete model statuses");
                // Runs for every outcome, including cancellation and worker exceptions; a failure
                // here is only logged so the page still switches to its finished state.
                RegistryManager.SaveModel();
                RegistryManager.RemoveStatuses();
            }
            catch (Exception ex)
            {
                Logger.Error("Fatal error deleting the model statuses", ex);
            }

            btnCancel.Content = BtnClose;
            _isUninstallFinished = true;

            // Replaces the progress bar with the message chosen above.
            pnlStatus.Children.Remove(cntlStatus);
            pnlStatus.Children.Add(textBlock);

            // Automatic mode exits as soon as no errors were collected, whether the run finished,
            // was cancelled or ended with a worker exception; otherwise the user has to press
            // Close.
            if (_model.Errors.Count == 0 && _model.IsAutomaticMode)
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Обработка события изменения статуса выполнения фонового процесса.
        /// </summary>
        /// <param name="sender">Фоновый процесс.</param>
        /// <param name="e">Аргументы выполнения метода DoWork().</param>
        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                Logger.Debug("Worker_ProgressChanged");
                // UserState is the two-element array sent by WorkerDoWork: element 0 is the step
                // label, element 1 is empty for success or the Error marker.
                var reportedStep = e.UserState as string[];
                // If two step labels were equal, SingleOrDefault throws and the catch below logs
                // it, so that report does not restyle any item or advance the bar.
                var componentName = _processList.Where(a => a.Equals(reportedStep[0])).SingleOrDefault();
                int index = _processList.IndexOf(componentName);

                var processedUiItem = (ListBoxItem)ProcessContainer.ItemContainerGenerator.ContainerFromItem(componentName);

                if (processedUiItem != null)
                {
                    ProcessContainer.SelectedItems.Remove(processedUiItem);

                    if (reportedStep[1].Equals(Error))
                    {
                        processedUiItem.Style = (Style)processedUiItem.FindResource("InstallProcessListBoxErrorItemStyle");
                    }
                    else
                    {
                        processedUiItem.Style = (Style)processedUiItem.FindResource("InstallProcessListBoxProcessedItemStyle");
                    }

                    // Moves the highlight to the next step unless the reported step was the last
                    // one in the list.
                    if (index < _processList.Count - 1)
                    {
                        ProcessContainer.SelectedItems.Add(_processList[index + 1]);
                    }
                }

                _processedItems++;
                if (_processList.Count != 0)
                {
                    // Example: with three web directory steps plus the shortcut step, the list
                    // holds 4 items, and after 2 reports the bar is at 2 / 4 * 100 = 50. The Count
                    // check avoids dividing by zero when the list is empty.
                    cntlStatus.Value = (double)_processedItems / _processList.Count * 100;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Updating progress status error", ex);
            }
        }

        /// <summary>
        /// Процесс деинсталяции.
        /// </summary>
        /// <param name="sender">Фоновый процесс.</param>
        /// <param name="e">Аргументы выполнения метода DoWork().</param>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Steps run in the same order as _processList. Each step is in its own try block, so a
            // failure in one is recorded and reported while the later steps still run.
            var worker = sender as BackgroundWorker;
            // The status object is read once; the catch blocks below mark a failed registration as
            // ERROR on this same object.
            InstallStatus status = _model.Status;

            Logger.Info("UnRegistration web directories");

            #region UnRegister ComponentDataService

            try
            {
                Logger.Debug("UnRegister ComponentDataService");
                // Each step re-checks CancellationPending, so a cancel takes effect only between
                // steps, never in the middle of one. A cancelled run sets e.Cancel at the end, so
                // it completes as cancelled.
                if (_model.Features.ComponentDataService && !worker.CancellationPending)
                {
                    // A directory is unregistered only if its registration is recorded as
                    // COMPLETE, the same condition GetProcessList uses to list the step, so every
                    // successful report here has a matching list item.
                    if (status.RegisterComponentDataService.Equals(InstallStatus.StatusEnum.COMPLETE))
                    {
                        WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.ComponentDataServiceName, false);
                        worker.ReportProgress(0, new[] { _unregisterComponentDataserviceWebdir, string.Empty });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error UnRegistration {0} web directory", _model.VirtualDirs.ComponentDataServiceName), ex);
                status.RegisterComponentDataService = InstallStatus.StatusEnum.ERROR;
                // A failed step is still reported, with the Error marker, so the list shows it in
                // the error style and the progress bar still advances.
                worker.ReportProgress(0, new[] { _unregisterComponentDataserviceWebdir, Error });
                _model.Errors.Add(new ErrorStorage(String.Format("Error unregistering the {0} Web directory", _model.VirtualDirs.ComponentDataServiceName), ex, false));
            }

            #endregion

            #region UnRegister InsightHtml

            try
            {
                Logger.Debug("UnRegister Insight Html");
                if (_model.Features.InsightHtml && !worker.CancellationPending)
                {
                    if (status.RegisterInsightHtml.Equals(InstallStatus.StatusEnum.COMPLETE))
                    {
                        // The HTML step unregisters seven directories in a row; if one of them
                        // throws, the rest of this step is skipped and the whole step is reported
                        // as failed under the main HTML directory's name.
                        WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.InsightThemeManagerHtmlName, false);
                        WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.InsightAdminHtmlName, false);
                        WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.InsightDataLoadHtmlName, false);
                        WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.InsightReportHtmlName, false);
                        WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.InsightStudioHtmlName, false);
                        WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.InsightViewHtmlName, false);
                        WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.InsightHtmlName, false);
                        worker.ReportProgress(0, new[] { _unregisterInsightHtmlWebdir, string.Empty });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error UnRegistration {0} web directory", _model.VirtualDirs.InsightHtmlName), ex);
                status.RegisterInsightHtml = InstallStatus.StatusEnum.ERROR;
                worker.ReportProgress(0, new[] { _unregisterInsightHtmlWebdir, Error });
                _model.Errors.Add(new ErrorStorage(String.Format("Error unregistering the {0} Web directory", _model.VirtualDirs.InsightHtmlName), ex, false));
            }

            #endregion

            #region UnRegister DataFileProcessorService

            try
            {
                Logger.Debug("UnRegister DataFileProcessorService Service");
                if (_model.Features.DataFileProcessorService && !worker.CancellationPending)
                {
                    if (status.RegisterDataFileProcessorService.Equals(InstallStatus.StatusEnum.COMPLETE))
                    {
                        WebRegistrator.UnRegisterVirtualDirectory(_model.VirtualDirs.DataFileProcessorServiceName, false);
                        worker.ReportProgress(0, new[] { _unregisterDataFileProcessorServiceWebdir, string.Empty });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error UnRegistration {0} web directory", _model.VirtualDirs.DataFileProcessorServiceName), ex);
                status.RegisterDataFileProcessorService = InstallStatus.StatusEnum.ERROR;
                worker.ReportProgress(0, new[] { _unregisterDataFileProcessorServiceWebdir, Error });
                _model.Errors.Add(new ErrorStorage(String.Format("Error unregistering the {0} Web directory", _model.VirtualDirs.DataFileProcessorServiceName), ex, false));
            }

            #endregion

            #region Remove shortcuts

            try
            {
                Logger.Debug("Removing shortcuts");
                // Each of the five shortcuts is removed only when the HTML feature is enabled, no
                // cancel is pending, and its own creation status is COMPLETE; a cancel can
                // therefore stop this step between two shortcuts.
                if (_model.Features.InsightHtml && !worker.CancellationPending && status.CreateShortcutHtmlAdmin.Equals(InstallStatus.StatusEnum.COMPLETE))
                {
                    ShortcutManager.RemoveShortcut("Admin Console");
                }

                if (_model.Features.InsightHtml && !worker.CancellationPending && status.CreateShortcutHtmlDataLoad.Equals(InstallStatus.StatusEnum.COMPLETE))
                {
                    ShortcutManager.RemoveShortcut("Data Loader");
                }

                if (_model.Features.InsightHtml && !worker.CancellationPending && status.CreateShortcutHtmlStudio.Equals(InstallStatus.StatusEnum.COMPLETE))
                {
                    ShortcutManager.RemoveShortcut("Studio");
                }

                if (_model.Features.InsightHtml && !worker.CancellationPending && status.CreateShortcutHtmlViewer.Equals(InstallStatus.StatusEnum.COMPLETE))
                {
                    ShortcutManager.RemoveShortcut("Viewer");
                }

                if (_model.Features.InsightHtml && !worker.CancellationPending && status.CreateShortcutHtmlThemeManager.Equals(InstallStatus.StatusEnum.COMPLETE))
                {
                    ShortcutManager.RemoveShortcut("Themes and Formats");
                }

                // Runs whenever this step is reached, regardless of features, statuses or a
                // pending cancel.
                ShortcutManager.ClearOldShortcuts();

                // The shortcut step is reported on every run that gets this far, even when
                // GetProcessList left it out because no web directory step was listed.
                worker.ReportProgress(0, new[] { RemoveShortcuts, string.Empty });
            }
            catch (Exception ex)
            {
                Logger.Error("Removing shortcuts error", ex);
                worker.ReportProgress(0, new[] { RemoveShortcuts, Error });
                _model.Errors.Add(new ErrorStorage("Removing shortcuts error", ex, false));
            }

            #endregion

            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        #endregion

        /// <summary>
        /// Запуск процессов деинсталяции.
        /// </summary>
        public void StartUninstallation()
        {
            try
            {
                Logger.Debug("StartUninstallation");

                // ItemsSource is bound to the _processList instance itself, so the progress
                // handler's index lookups refer to the same items the list control shows.
                ProcessContainer.ItemsSource = GetProcessList();

                if (_processList.Count != 0)
                {
                    // Selecting the first step marks it as the one in progress before the worker
                    // sends any report.
                    ProcessContainer.SelectedItems.Add(_processList[0]);
                }

                // Errors and the counter are reset before RunWorkerAsync so the completion handler
                // and the progress percentage reflect only this run.
                _model.Errors.Clear();
                _processedItems = 0;
                cntlStatus.Value = 0;
                _worker.RunWorkerAsync();
            }
            catch (Exception exception)
            {
                Logger.Error("Error uninstalling", exception);
            }
        }

        /// <summary>
        /// Получить список шагов деинсталяции.
        /// </summary>
        /// <returns>Список шагов деинсталяции.</returns>
        public List<string> GetProcessList()
        {
            // The list is built only on the first call; later calls return the same instance
            // unchanged, so changes to features or statuses after that are not picked up.
            if (_processList.Count == 0)
            {
                if (_model.Features.ComponentDataService && _model.Status.RegisterComponentDataService.Equals(InstallStatus.StatusEnum.COMPLETE))
                {
                    _processList.Add(_unregisterComponentDataserviceWebdir);
                }

                if (_model.Features.InsightHtml && _model.Status.RegisterInsightHtml.Equals(InstallStatus.StatusEnum.COMPLETE))
                {
                    _processList.Add(_unregisterInsightHtmlWebdir);
                }

                if (_model.Features.DataFileProcessorService && _model.Status.RegisterDataFileProcessorService.Equals(InstallStatus.StatusEnum.COMPLETE))
                {
                    _processList.Add(_unregisterDataFileProcessorServiceWebdir);
                }

                // The shortcut step is listed only when at least one web directory step exists, so
                // with nothing registered the list stays empty.
                if (_processList.Count > 0)
                {
                    _processList.Add(RemoveShortcuts);
                }
            }

            return _processList;
        }

        /// <summary>
        /// Присвоение текста элементам формы и названиям подразделов на странице.
        /// </summary>
        private void SetLabelText()
        {
            Logger.Debug("SetLabelText");
            LogoText.Text = Resource.AppName;
            LogoSubText.Text = Resource.InstallPart;
            PageTitle.Text = UninstallProgressTitle;

            btnCancel.Content = BtnCancel;

            // Each label is the UnregisterWebdir template filled with the model's virtual
            // directory name, and it becomes that step's identity in both the list and the
            // progress reports.
            _unregisterComponentDataserviceWebdir = String.Format(UnregisterWebdir, _model.VirtualDirs.ComponentDataServiceName);
            _unregisterInsightHtmlWebdir = String.Format(UnregisterWebdir, _model.VirtualDirs.InsightHtmlName);
            _unregisterDataFileProcessorServiceWebdir = String.Format(UnregisterWebdir, _model.VirtualDirs.DataFileProcessorServiceName);
        }

        #region Event handlers

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("btnCancel_Click");
            // While the worker runs, a click only requests cancellation, which takes effect at the
            // next step check in WorkerDoWork; once the run has finished, the same click exits the
            // application.
            if (_worker.IsBusy)
            {
                _worker.CancelAsync();
            }

            if (_isUninstallFinished)
            {
                Shutdown();
            }
        }

        #endregion

        /// <summary>
        /// Закрытие приложения.
        /// </summary>
        private void Shutdown()
        {
            Logger.Debug("Application Shutdown");
            // Closes the whole application, not just this page.
            Application.Current.Shutdown();
        }
    }
}
