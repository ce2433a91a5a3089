/*
 * Runs a step-by-step installation wizard over an ordered list of Border panels. InitializePanels
 * builds the list: the SQL panel only when the data service component is selected, then the IIS
 * and component status panels unless in automatic file-driven mode, then progress and finish.
 * MoveNext and MovePrevious walk the list, sliding panels with a translate animation and enabling
 * only the current one, while two flags gate the Next/Previous commands. Leaving the SQL panel
 * starts a connection test whose completion handler decides whether to advance. The progress panel
 * starts the installation, InstallationFinished re-enables navigation, and the finish panel takes
 * its texts and buttons from the shared InstallationModel's status and errors.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Controls;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Resources;
using log4net;
using Microsoft.Win32;

namespace Ixbedor.Insight.InstallManager
{
    /// <summary>
    ///   Основная страница установки
    /// </summary>
    public partial class InstallPage
    {
        #region Variables

        private static readonly ILog _logger = LogManager.GetLogger(typeof(InstallPage));
        /// <summary>
        /// Matched against the third command-line entry; Environment.GetCommandLineArgs puts the
        /// executable path at index 0.
        /// </summary>
        private const string AdArg = "ad";
        private const string ManageUrl = "ManagePage.xaml";
        private readonly string[] _args;        
        /// <summary>
        /// Shared singleton; values copied into it by ValidateSQLSettings are what the installation
        /// and finish steps read back.
        /// </summary>
        private readonly InstallationModel _model = InstallationModel.Instance;
        /// <summary>
        /// Order of this list is the wizard order; MoveNext and MovePrevious step by index through
        /// it.
        /// </summary>
        private readonly List<Border> _panelList = new List<Border>();
        /// <summary>
        /// Always one of the _panelList elements; navigation looks up its index on each move.
        /// </summary>
        private Border _currentPanel;
        /// <summary>
        /// Read by the CanExecute handlers; Next starts enabled so the first page can advance,
        /// Previous starts disabled.
        /// </summary>
        private bool _canMovePrevious;
        private bool _canMoveNext = true;
        private const string Hyphens = "--------------------------------------------------";

        #endregion
              
        #region .ctor

        public InstallPage()
        {
            // Any failure during construction is only logged, so the page can appear partly
            // initialised.
            try
            {
                _logger.Debug("Start");
                InitializeComponent(); // Инициализация компонентов
                SetLabelText(); // Установка текста контролов
                AdControl.Visibility = Visibility.Hidden;
                btnCopyErrors.Visibility = Visibility.Hidden;

                // Запуск с параметрами
                _args = Environment.GetCommandLineArgs();
                // More than two entries means at least two user arguments, the second of which can
                // turn on the ad control.
                if (_args.Length > 2)
                {
                    // Показ рекламы
                    var arg = _args[2];
                    // Exact, case-sensitive match; "AD" would not show the ad control.
                    if (arg.Equals(AdArg))
                    {
                        AdControl.Visibility = Visibility.Visible;
                    }
                }               
                
                LogoText.Text = Resource.AppName;
                LogoSubText.Text = Resource.InstallPart;
                InitializePanels();

                // Seeds the SQL control from the model; ValidateSQLSettings later copies the
                // edited values back in the opposite direction.
                cntrlSQLSettings.ConnectionType = _model.ConnectionType;
                cntrlSQLSettings.GenerateKey = _model.CustomKey;
                cntrlSQLSettings.MultiTenant = _model.MultiTenant;
                cntrlSQLSettings.Settings = _model.DBSetting;
                // Separate group names keep each provider's "create" and "use existing" radio
                // buttons mutually exclusive without affecting the other providers.
                cntrlSQLSettings.MSSQLCreateDb.GroupName = "MSSQLAuthDbCreation";
                cntrlSQLSettings.MSSQLUseExistDb.GroupName = "MSSQLAuthDbCreation";
                cntrlSQLSettings.MySQLCreateDb.GroupName = "MySQLDbCreation";
                cntrlSQLSettings.MySQLUseExistDb.GroupName = "MySQLDbCreation";
                cntrlSQLSettings.OracleCreateDb.GroupName = "OracleDbCreation";
                cntrlSQLSettings.OracleUseExistDb.GroupName = "OracleDbCreation";

                // Admin and solution links appear only when the HTML feature is selected and
                // IsReportHtmlOnly is the string "0"; the solution link mirrors the admin link.
                btnAdminLink.Visibility = _model.Features.InsightHtml && _model.IsReportHtmlOnly == "0"
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                btnSetupSolutionLink.Visibility = btnAdminLink.Visibility;

                if (_model.Features.ComponentDataService)
                {
                    IISSetupPanel.IsEnabled = false;
                }
                else
                {
                    // Without the data service no SQL page precedes IIS setup, so its Previous
                    // button and the auth database status are hidden.
                    cntrlComponentsStatus.authDBSettings.Visibility = Visibility.Hidden;
                    BtnIISSetupPrev.Visibility = Visibility.Hidden;

                    if (!_model.Features.InsightHtml)
                    {
                        btnManageLink.Visibility = Visibility.Hidden;
                    }
                }

                // Subscribed before the automatic start below so the finish of that run is also
                // handled.
                InstallProcessControl.InstallationFinished += InstallationFinish;
                // Запуск установки в Автоматическом режиме
                if (_model.IsAutomaticMode && _model.IsFileSettings)
                {
                    // In automatic mode the list starts at the progress panel, and MoveNext never
                    // enters it, so the installation is started here directly with navigation
                    // hidden.
                    ExtSettingsManager.LoadModel();
                    InstallProcessControl.StartInstallation(InstallProgress.InstallationType.Full);
                    panelInstallNavigation.Visibility = Visibility.Hidden;
                }

                BtnSQLSetupNext.Focus();
            }
            catch (Exception ex)
            {
                _logger.Error("General Error", ex);
            }
        }

        #endregion

        #region Event Handlers

        private void NextPageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            _logger.Debug("NextPageExecuted");
            // Next goes through LeavePage so pages with validation can hold the move back.
            LeavePage();
        }

        private void NextPageCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _canMoveNext;
            // Marked handled so the command's availability depends only on these flags.
            e.Handled = true;
        }

        private void PreviousPageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            _logger.Debug("PreviousPageExecuted");
            MovePrevious();
        }

        private void PreviousPageCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _canMovePrevious;
            e.Handled = true;
        }

        private void InstallationFinish(object sender, RoutedEventArgs e)
        {
            _logger.Debug("InstallationFinish");
            // After installation Next leads to the finish panel; Previous stays disabled.
            _canMoveNext = true;
            _canMovePrevious = false;
            panelInstallNavigation.Visibility = Visibility.Visible;

            //Автомат режим
            if (_model.IsAutomaticMode && _model.IsFileSettings)
            {
                // Automatic mode advances on its own; SetFinishText then shuts the application
                // down.
                MoveNext();
            }
        }

        #endregion

        #region Methods

        #region Wizard Panels

        /// <summary>
        ///   Инициализация панелей мастера
        /// </summary>
        private void InitializePanels()
        {
            _logger.Info("InitializePanels");
            // Interactive runs get the setup pages; automatic file-driven runs get only the
            // progress and finish panels.
            if (!_model.IsAutomaticMode || !_model.IsFileSettings)
            {
                if (_model.Features.ComponentDataService)
                {
                    _panelList.Add(SQLSetupPanel);
                }

                _panelList.Add(IISSetupPanel);
                _panelList.Add(ComponentsStatusPanel);
            }

            _panelList.Add(InstallProgressPanel);
            _panelList.Add(InstallFinishPanel);
            // Earlier panels are stacked on top: with four panels the Z-indexes are 4, 3, 2, 1, so
            // sliding the top one away reveals the next. All are disabled first.
            for (var i = 0; i < _panelList.Count; i++)
            {
                Panel.SetZIndex(_panelList[i], _panelList.Count - i);
                _panelList[i].IsEnabled = false;
            }
            // The list always holds at least the progress and finish panels, so index 0 exists.
            _currentPanel = _panelList[0];
            _currentPanel.IsEnabled = true;
        }

        #endregion

        /// <summary>
        ///   Переход на след.страницу с проверкой
        /// </summary>
        private void LeavePage()
        {
            _logger.Debug("LeavePage");
            // Dispatches on the panel's XAML name.
            switch (_currentPanel.Name)
            {
                case "SQLSetupPanel":
                    // Does not advance here; the move happens in TestingConnectionFinished once
                    // the connection test succeeds.
                    ValidateSQLSettings();
                    break;
                case "IISSetupPanel":
                    if (cntrlIISSettings.Validate())
                    {
                        // Component status data is refreshed only after IIS settings validate,
                        // before that page is shown.
                        cntrlComponentsStatus.InitializeDataContext();
                        MoveNext();
                    }
                    break;
                default: // Если нет условий, перемещаем на след.страницу.
                    MoveNext();
                    break;
            }
        }

        /// <summary>
        /// Перемещение по страницам мастера
        /// </summary>
        /// <param name="sender">Объект-источник</param>
        /// <param name="e">Аргументы события</param>
        private void MoveNext(object sender = null, RoutedEventArgs e = null)
        {
            _logger.Debug("MoveNext");
            var currentIndex = _panelList.FindIndex(a => a.Equals(_currentPanel));
            var nextIndex = currentIndex + 1;
            // On the last panel nothing changes except a log entry.
            if (nextIndex < _panelList.Count)
            {
                // The next panel is enabled before the current one slides left off screen,
                // uncovering the lower-Z panel beneath it.
                _panelList[nextIndex].IsEnabled = true;
                SlidePanel(_currentPanel, true);
                _currentPanel.IsEnabled = false;
                _currentPanel = _panelList[nextIndex];
                switch (_panelList[nextIndex].Name)
                {
                    // Entering progress starts the installation and locks both directions until
                    // InstallationFinished re-enables Next.
                    case "InstallProgressPanel":
                        InstallProcessControl.StartInstallation(InstallProgress.InstallationType.Full);
                        panelInstallNavigation.Visibility = Visibility.Hidden;
                        _canMoveNext = false;
                        _canMovePrevious = false;
                        break;
                    case "InstallFinishPanel":
                        // Finish is terminal: both commands disabled, buttons wired in
                        // SetFinishText, and the SQL control's events detached.
                        _canMoveNext = false;
                        _canMovePrevious = false;
                        SetFinishText();
                        cntrlSQLSettings.DetachEvents();
                        break;
                    default:
                        // Ordinary setup pages allow going back; _canMoveNext keeps its current
                        // value.
                        _canMovePrevious = true;
                        break;
                }
                _currentPanel.Focus();
            }
            else
            {
                _logger.Error(string.Format("The moving to the next wizard page is imposible because the current page ({0}) is first.", _currentPanel.Name));
            }
        }

        /// <summary>
        /// Переход на предыдущую страницу
        /// </summary>
        private void MovePrevious()
        {
            _logger.Info("MovePrevious");
            var currentIndex = _panelList.FindIndex(a => a.Equals(_currentPanel));
            var prevIndex = currentIndex - 1;
            // On the first panel nothing changes except a log entry.
            if (prevIndex >= 0)
            {
                _panelList[prevIndex].IsEnabled = true;
                // The previous panel has a higher Z-index, so it slides back in from the left over
                // the current one.
                SlidePanel(_panelList[prevIndex], false);
                _currentPanel.IsEnabled = false;
                _currentPanel = _panelList[prevIndex];
                switch (_currentPanel.Name)
                {
                    case "SecondInstallProgressPanel":
                        _canMovePrevious = false;
                        break;
                    case "InstallProgressPanel":
                        _canMovePrevious = false;
                        break;
                    case "InstallFinishPanel":
                        _canMovePrevious = false;
                        break;
                    // Setup pages reached by going back allow Previous again.
                    default:
                        _canMovePrevious = true;
                        break;
                }
                _currentPanel.Focus();
            }
            else
            {
                _logger.Error(string.Format("The moving to the previous wizard page is imposible because the current page ({0}) is first.", _currentPanel.Name));
            }
        }

        /// <summary>
        ///   Выход из программы
        /// </summary>
        private static void ExitApplication(object sender, RoutedEventArgs e)
        {
            _logger.Info("ExitApplication - Close application");
            // Ends the whole application, also used directly in automatic mode.
            Application.Current.Shutdown();
        }

        private void SlidePanel(Border panel, bool isSlideLeft)
        {
            _logger.Debug("SlidePanel");
            try
            {
                _logger.Debug(string.Format("Move panel '{0}' to the left = {1}.", panel.Name, isSlideLeft));
                // Animates only the X coordinate along a straight horizontal path over 500 ms.
                var pathAnimation = new DoubleAnimationUsingPath
                {
                    Source = PathAnimationSource.X,
                    Duration = new Duration(TimeSpan.FromMilliseconds(500))
                };

                var myPathFigure = new PathFigure();
                // Example: ActualWidth 800 slides from 0 to -1600 for a left move, or from -1600
                // back to 0 for a right move.
                double finishPointX = -2 * ActualWidth;
                double startPointX = 0;
                if (!isSlideLeft)
                {
                    startPointX = finishPointX;
                    finishPointX = 0;
                }
                myPathFigure.StartPoint = new Point(startPointX, 0);
                var myLineSegment = new LineSegment {Point = new Point(finishPointX, 0)};
                var myPathSegmentCollection = new PathSegmentCollection {myLineSegment};
                myPathFigure.Segments = myPathSegmentCollection;
                var myPathFigureCollection = new PathFigureCollection {myPathFigure};

                var myPathGeometry = new PathGeometry {Figures = myPathFigureCollection};
                pathAnimation.PathGeometry = myPathGeometry;

                // A fresh transform is attached on each slide, so the animation always starts from
                // the path's start point.
                var myTransform = new TranslateTransform();
                panel.RenderTransform = myTransform;

                myTransform.BeginAnimation(TranslateTransform.XProperty, pathAnimation,
                    HandoffBehavior.Compose);
            }
            catch (Exception exception)
            {
                // Failures are only logged; the caller still updates the current panel and flags.
                _logger.Error("Panel moving error", exception);
            }
        }

      
        /// <summary>
        /// If the SQL control fails validation nothing happens and the wizard stays on this page.
        /// </summary>
        private void ValidateSQLSettings()
        {
            if (cntrlSQLSettings.Validate())
            {
                // Copies the control's choices into the model; ConnectionType is reapplied to
                // DBSetting after the Settings assignment.
                _model.ConnectionType = cntrlSQLSettings.ConnectionType;
                _model.CustomKey = cntrlSQLSettings.GenerateKey;
                _model.MultiTenant = cntrlSQLSettings.MultiTenant;
                _model.ProviderType = cntrlSQLSettings.ProviderType;
                _model.DBSetting = cntrlSQLSettings.Settings;
                _model.DBSetting.ConnectionType = cntrlSQLSettings.ConnectionType;
                if (_model.DBSetting.ConnectionType == SQLTypeEnum.SQLServerTypes.Oracle)
                {
                    // Oracle settings also carry the provider type chosen in the control.
                    if(_model.DBSetting as Model.SQLSettings.InsightOracleSettings != null)
                        (_model.DBSetting as Model.SQLSettings.InsightOracleSettings).ProviderType = cntrlSQLSettings.ProviderType;
                }
                // The auth storage info is derived from the resolved connection information and
                // kept on DBSetting for the tests below.
                var connInfo = DbConnectionManager.GetConnectionInformation(true);
                _model.DBSetting.AuthConnectionInfo = DbConnectionManager.GetInsightStorage(connInfo);

                // The test control is placed on the root element and removed again by
                // TestingConnectionFinished.
                var connTest = new TestConnection();
                RootElement.Children.Add(connTest);
                connTest.TestingFinished += TestingConnectionFinished;
                // Existing database: test the auth storage connection, or the resolved connection
                // if there is none. New database: test the master connection instead.
                var testConnInfo = _model.DBSetting.UseExistingDB
                    ? _model.DBSetting.AuthConnectionInfo != null
                        ? _model.DBSetting.AuthConnectionInfo.ConnectionInformation
                        : connInfo
                    : DbConnectionManager.GetMasterConnectionInformation(true);
                var connInfoList = new List<IxbeDor.Insight.DBCore.ConnectionInformation> { testConnInfo };

                // The result arrives through the TestingFinished event, not as a return value.
                connTest.StartTestConnection(connInfoList);

            }
        }

        private void TestingConnectionFinished(object sender, RoutedEventArgs e)
        {
            _logger.Debug("TestingConnectionFinished");
            var connTest = sender as TestConnection;
            if (connTest != null)
            {
                var sucesssConnection = connTest.SucessfullConnection;
                // Unsubscribed and removed whatever the outcome, so each validation attempt leaves
                // no test control behind.
                connTest.TestingFinished -= TestingConnectionFinished;
                RootElement.Children.Remove(connTest);
                // A failed test leaves the wizard on the SQL page.
                if (sucesssConnection)
                {
                    var checkStatus = true;
                    if (_model.DBSetting.UseExistingDB)
                    {
                        var conInfo = _model.DBSetting.AuthConnectionInfo != null
                            ? _model.DBSetting.AuthConnectionInfo.ConnectionInformation
                            : DbConnectionManager.GetConnectionInformation(true);
                        IxbeDor.Insight.DBCore.EDBType dbType;
                        IxbeDor.Insight.DataBaseManager.DBVersion.GetCurrentVersion(conInfo, out dbType);
                        // Warns when the database is not empty and its type does not match the
                        // mode. For example, MultiTenant false with a MultiTenantDb type asks for
                        // confirmation, while EmptyDb never does.
                        if (dbType != IxbeDor.Insight.DBCore.EDBType.EmptyDb &&
                            ((!_model.MultiTenant && dbType != IxbeDor.Insight.DBCore.EDBType.InsightDb) ||
                             (_model.MultiTenant && dbType != IxbeDor.Insight.DBCore.EDBType.MultiTenantDb)))
                        {
                            checkStatus = DialogHelper.ShowConfirm("Warning",
                                $"This database is not empty and has type '{dbType}'. Database will be recreated and all data will be removed. Are you sure?");
                        }
                    }

                    // Declining the warning keeps the user on the SQL page.
                    if (checkStatus)
                    {
                        _logger.Debug("Move to the next wizard step.");
                        MoveNext();
                    }
                }
            }
        }

        /// <summary>
        ///   Установка текста на этапе окончания работы мастера
        /// </summary>
        private void SetFinishText()
        {
            _logger.Debug("SetFinishText");
            // Default layout for a normal finish; the handlers are added once, because MoveNext
            // calls this only on reaching the finish panel.
            ErrorList.Visibility = Visibility.Hidden;
            ErrorList.ItemsSource = _model.Errors;
            pnlButtons.Visibility = Visibility.Visible;
            grdButtons.Visibility = Visibility.Hidden;
            btnManageLink.Click += GoToManager;
            btnExitLink.Click += ExitApplication;
            btnAdminLink.Click += GoToAdminTool;
            btnSetupSolutionLink.Click += BtnSetupSolutionLinkClick;
            btnCopyErrors.Click += BtnCopyErrorsClick;

            switch (_model.InstallStatus)
            {
                case InstallStatus.ApplicationStatusesEnum.CANCELLED:
                    // Cancel and complete texts go to txtTitle/txtText, while the error texts use
                    // txtFinishTitle/txtFinishText.
                    txtTitle.Text = Resource.FinishTitleCancel;
                    txtText.Text = Resource.FinishTextCancel;
                    break;
                case InstallStatus.ApplicationStatusesEnum.ERROR:
                    txtFinishTitle.Text = Resource.FinishTitleError;
                    txtFinishText.Text = Resource.FinishTextError;
                    // Errors show the error list and the alternate button grid; Manager moves to
                    // btnManager, and the link handlers attached above are detached.
                    ErrorList.Visibility = Visibility.Visible;
                    pnlButtons.Visibility = Visibility.Hidden;
                    grdButtons.Visibility = Visibility.Visible;
                    btnManager.Click += GoToManager;
                    btnManageLink.Click -= GoToManager;
                    btnExitLink.Click -= ExitApplication;
                    btnCopyErrors.Visibility = Visibility.Visible;

                    break;
                default:
                    // A complete run with at least one warning gets the same error layout but
                    // keeps the completion texts.
                    if (_model.InstallStatus == InstallStatus.ApplicationStatusesEnum.COMPLETE &&
                        _model.Errors.Where(er => er.IsWarning).ToList().Count > 0)
                    {
                        ErrorList.Visibility = Visibility.Visible;
                        pnlButtons.Visibility = Visibility.Hidden;
                        grdButtons.Visibility = Visibility.Visible;
                        btnManager.Click += GoToManager;
                        btnManageLink.Click -= GoToManager;
                        btnExitLink.Click -= ExitApplication;
                        btnCopyErrors.Visibility = Visibility.Visible;
                    }

                    txtTitle.Text = Resource.FinishTitleComplete;
                    txtText.Text = Resource.FinishTextComplete;
                    break;
            }

            //Авто-режим
            if (_model.IsAutomaticMode && _model.IsFileSettings)
            {
                // Automatic mode closes the application as soon as the finish texts are set.
                ExitApplication(null, null);
            }
        }

        private void BtnSetupSolutionLinkClick(object sender, RoutedEventArgs e)
        {
            _logger.Debug("Go InstallSolution");
            var protocol = _model.WebDirectoryContext.UseSSL ? "https" : "http";
            var computerName = _model.WebDirectoryContext.ComputerName == "127.0.0.1"
                ? $"localhost:{_model.WebDirectoryContext.Port}"
                : _model.WebDirectoryContext.FullComputerName;
            var url =
                $"{protocol}://{computerName}/{_model.VirtualDirs.InsightAdminHtmlName}/{"Default.aspx"}?SetupSolutionMode=true";
            Process.Start(new ProcessStartInfo(url));
        }

        private void BtnCopyErrorsClick(object sender, RoutedEventArgs e)
        {
            _logger.Debug("BtnCopyErrorsClick");
            var errorsText = string.Empty;
            foreach (var error in _model.Errors)
            {
                // Each error adds its message, then its exception message indented four spaces,
                // then a hyphen separator line.
                errorsText += error.Message + Environment.NewLine + "    " + error.ExceptionObject.Message + Environment.NewLine + Hyphens +
                     Environment.NewLine;
            }

            Clipboard.SetText(errorsText);
        }

        private void GoToAdminTool(object sender, RoutedEventArgs e)
        {
            _logger.Debug("GoToAdminTool");
            var protocol = _model.WebDirectoryContext.UseSSL ? "https" : "http";
            // Same host rule as the solution link, but the URL stops at the admin virtual
            // directory.
            var computerName = _model.WebDirectoryContext.ComputerName == "127.0.0.1"
                ? $"localhost:{_model.WebDirectoryContext.Port}"
                : _model.WebDirectoryContext.FullComputerName;
            var url = protocol + "://" + computerName + "/" + _model.VirtualDirs.InsightAdminHtmlName;
            Process.Start(new ProcessStartInfo(url));
        }

        /// <summary>
        ///   Переход в менеджер
        /// </summary>
        private void GoToManager(object sender, RoutedEventArgs e)
        {
            _logger.Debug("GoToManager");
            // Navigation happens only when the page is hosted in a navigation container; otherwise
            // nothing happens.
            NavigationService?.Navigate(new Uri(ManageUrl, UriKind.Relative));
        }

        /// <summary>
        ///   Установка текстов контролов из ресурсов
        /// </summary>
        private void SetLabelText()
        {
            _logger.Debug("SetLabelText");
            // Chained assignments give all four Next buttons the same tooltip and caption.
            BtnSQLSetupNext.ToolTip = BtnIISSetupNext.ToolTip = BtnInstallNext.ToolTip = btnComponentsNext.ToolTip =
                Resource.NextTooltip;
            BtnSQLSetupNext.Content = BtnIISSetupNext.Content = BtnInstallNext.Content = btnComponentsNext.Content =
                "NEXT";
            BtnIISSetupPrev.ToolTip = btnComponentsPrev.ToolTip = Resource.BackTooltip;
            BtnIISSetupPrev.Content = btnComponentsPrev.Content = "PREVIOUS";
            btnManager.Content = Resource.BtnManager;
            btnManageLink.Content = Resource.BtnManagerLink;
            btnExitLink.Content = Resource.BtnExit;
            btnAdminLink.Content = Resource.BtnAdminLink;            
            btnSetupSolutionLink.Content = Resource.BtnSetupSolutionLink;
            btnCopyErrors.Content = Resource.BtnCopyErrors;
        }

        #endregion
    }
}
