/*
 * A WPF control that tests a set of database connections concurrently and reports each outcome in
 * a list and a message panel. StartTestConnection stores the list, adds one list item per database
 * name, then starts one BackgroundWorker per connection. BwDoWork opens the connection away from
 * the UI and, for SQL Server, checks the version, then packs the connection and any exception into
 * its result. BwRunWorkerCompleted restyles the matching item, adds a success or failure message
 * and removes the connection from the pending list. When none are pending, FinishTesting ends the
 * animation and, if nothing failed, marks success and raises TestingFinished.
 */
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;
using log4net;

namespace Ixbedor.Insight.InstallManager.Controls
{
    public partial class TestConnection
    {
        private static readonly ILog Logger =
            LogManager.GetLogger(typeof(TestConnection));

        public event RoutedEventHandler TestingFinished
        {
            add
            {
                AddHandler(TestingFinishedEvent, value);
            }
            remove
            {
                RemoveHandler(TestingFinishedEvent, value);
            }
        }
        public static readonly RoutedEvent TestingFinishedEvent =
                            EventManager.RegisterRoutedEvent("TestingFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TestConnection));
        private void RaiseTestingFinishedEvent()
        {
            Logger.Debug("RaiseTestingFinishedEvent");

            RoutedEventArgs newEventArgs = new RoutedEventArgs(TestingFinishedEvent);
            RaiseEvent(newEventArgs);
        }


        public event RoutedEventHandler Closed
        {
            add
            {
                AddHandler(ClosedEvent, value);
            }
            remove
            {
                RemoveHandler(ClosedEvent, value);
            }
        }
        public static readonly RoutedEvent ClosedEvent =
                            EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TestConnection));
        private void RaiseClosedEvent()
        {
            Logger.Debug("RaiseClosedEvent");

            RoutedEventArgs newEventArgs = new RoutedEventArgs(ClosedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Format strings whose {0} receives the database name.
        /// </summary>
        const string CONNECTION_FAILED = "The connection to the {0} failed";
        const string CONNECTION_SUCCESSFULLY = "The connection to the {0} finished successfully.";
        const string TESTING_CONNECTION = "Testing Connection";
        const string CANCEL = "Cancel";
        const string CLOSE = "Close";

        /// <summary>
        /// Set by any failed connection. Once set, FinishTesting skips marking success and raising
        /// TestingFinished.
        /// </summary>
        bool _hasError;
        /// <summary>
        /// Becomes true only after every connection has completed without an exception.
        /// </summary>
        public bool SucessfullConnection { get; private set; }

        /// <summary>
        /// Holds the connections still pending. An empty list means every worker has reported.
        /// </summary>
        private List<ConnectionInformation> _connInfos = new List<ConnectionInformation>();
        /// <summary>
        /// Database names in the same order as ProcessContainer's items, so a name's index locates
        /// its list item.
        /// </summary>
        private readonly List<string> _processList = new List<string>();

        public TestConnection()
        {
            Logger.Debug("TestConnection");

            InitializeComponent();

            SucessfullConnection = false;
            HeaderTxt.Text = TESTING_CONNECTION;
            btnClose.Content = CANCEL;
            // Escape and Enter both trigger the close button.
            AccessKeyManager.Register("\u001B", btnClose);
            AccessKeyManager.Register("\r", btnClose);
            btnClose.Click += BtnCloseClick;
        }

        /// <summary>
        /// TestingFinished is raised before Closed, so handlers of the first run before those of
        /// the second.
        /// </summary>
        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            Logger.Debug("btnClose_Click");
            RaiseTestingFinishedEvent();
            RaiseClosedEvent();
        }

        private void GetProcessList()
        {
            Logger.Debug("GetProcessList");
            if (_processList.Count != 0)
            {
                _processList.Clear();
            }
            foreach (var info in _connInfos)
            {
                // With duplicate database names, IndexOf later returns the first index, so every
                // result for that name restyles the first matching item.
                string databaseName = ConnectionManager.TryGetDatabaseName(info);
                _processList.Add(databaseName);
                ProcessContainer.Items.Add(string.Format("Connecting to {0} database.", databaseName));
                ProcessContainer.SelectedItems.Add(string.Format("Connecting to {0} database.", databaseName));

            }
        }

        public void StartTestConnection(List<ConnectionInformation> connInfos)
        {
            Logger.Debug("StartTestConnection");
            try
            {

                // The caller's list object itself is stored, so it shrinks as results come in.
                _connInfos = connInfos;
                GetProcessList();
                foreach (ConnectionInformation connInfo in connInfos)
                {
                    // Each connection gets its own worker, so slow servers don't block the others,
                    // and completions can arrive in any order.
                    var bw = new BackgroundWorker { WorkerReportsProgress = false };
                    bw.DoWork += BwDoWork;
                    bw.WorkerSupportsCancellation = true;
                    bw.RunWorkerCompleted += BwRunWorkerCompleted;
                    bw.RunWorkerAsync(connInfo);

                }
            }
            catch (Exception exp)
            {
                // Workers started before the failure keep running and still report.
                Logger.Error("Error starting testing connections.", exp);
            }
        }

        /// <summary>
        /// Called after every completion but acts only once the last pending connection is removed.
        /// With three connections, only the third completion gets past the check.
        /// </summary>
        private void FinishTesting()
        {
            if (_connInfos.Count == 0)
            {
                Logger.Debug("FinishTesting");
                beginStory.Storyboard.Stop();
                canvasAnimation.Visibility = Visibility.Collapsed;
                btnClose.Content = CLOSE;

                // On failure, TestingFinished is raised only later, by the close button.
                if (_hasError)
                    return;

                SucessfullConnection = true;
                RaiseTestingFinishedEvent();
            }
        }

        private void BwRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The pair built by BwDoWork: the connection, and an exception that is null on
            // success.
            var result = (KeyValuePair<ConnectionInformation, Exception>)e.Result;

            string databaseName = ConnectionManager.TryGetDatabaseName(result.Key);

            // ContainerFromIndex returns null when the item has no generated container yet, which
            // is why the success and failure branches check for null.
            var container = (ListBoxItem)(ProcessContainer.ItemContainerGenerator).ContainerFromIndex(_processList.IndexOf(databaseName));
           
            // Removed before FinishTesting runs, so the count reaches zero exactly on the last
            // completion.
            _connInfos.Remove(result.Key);

            if(e.Cancelled)
            {
                Logger.Debug("Cancelled connection to the DB.");
                container.Style = (Style)container.FindResource("InstallProcessListBoxProcessedItemStyle");
            }
            else if (result.Value == null)
            {
                if (container != null)
                {
                    container.Style =
                          (Style)container.FindResource("InstallProcessListBoxProcessedItemStyle");
                }

                var successInfo = new TextBlock
                {
                    Text = string.Format(CONNECTION_SUCCESSFULLY, databaseName),
                    Style = FindResource("TxtSectionStyle") as Style,
                    Visibility = Visibility.Visible,
                };
                errorPanel.Children.Add(successInfo);
            }
            else
            {
                _hasError = true;
                
                var txtError = new TextBlock
                {
                    Text = string.Format(CONNECTION_FAILED, databaseName),
                    Style = FindResource("TxtSectionStyle") as Style,
                    Visibility = Visibility.Visible
                };

                // The exception message appears wrapped beneath the failure line.
                var txtDetailErorInfo = new TextBlock
                {
                    Text = result.Value.Message,
                    Style = FindResource("ChildBlock") as Style,
                    TextWrapping = TextWrapping.Wrap,
                    Visibility = Visibility.Visible,
                };
                errorPanel.Children.Add(txtError);
                errorPanel.Children.Add(txtDetailErorInfo);

                if (container != null)
                {
                    container.Style = (Style)container.FindResource("InstallProcessListBoxErrorItemStyle");
                }
            }
            // Every branch reaches this call, so no completion is left uncounted.
            FinishTesting();
        }

        /// <summary>
        /// Runs on a worker thread, so it touches no UI elements and hands everything back through
        /// e.Result.
        /// </summary>
        private void BwDoWork(object sender, DoWorkEventArgs e)
        {
            var connInfo = (ConnectionInformation)e.Argument;
            try
            {
                var databaseName = ConnectionManager.TryGetDatabaseName(connInfo);
                Logger.Debug(string.Format("Connecting to the {0} database.", databaseName));
                // Only Oracle connections using the ODP provider get this check. A NotFound result
                // becomes a failure through the catch below.
                if (connInfo.DatabaseType == EDatabaseType.Oracle && connInfo.ProviderName == SQLTypeEnum.SQLProviderTypes.Odp.ToString())
                {
                    FrameworkManager.OdpProviderRes odpRes = FrameworkManager.FindAndReplaceOdpProviderNode();
                    if (odpRes == FrameworkManager.OdpProviderRes.NotFound)
                        throw new Exception("The Oracle Data Provider for .NET is not installed.");
                }

                // The using block closes and disposes the connection even when the version check
                // throws.
                using (var connection = ConnectionManager.GetDBConnection(connInfo))
                {
                    connection.Open();
                    //Check if the database version is appropriate
                    if (connInfo.DatabaseType == EDatabaseType.MS_SQL_Server)
                    {
                        var productVersionCommand = connection.CreateCommand();
                        productVersionCommand.CommandText = "SELECT SERVERPROPERTY('productversion')";
                        // SERVERPROPERTY('productversion') returns text such as "10.50.1600.1",
                        // giving Major 10, which passes. "8.00.2039" gives Major 8 and is
                        // rejected.
                        string productVersionName = (string)productVersionCommand.ExecuteScalar();
                        var productVersionNumber = Version.Parse(productVersionName);
                        if (productVersionNumber.Major < 9)
                            throw new Exception(string.Format("MSSQL version is {0}. The MSSQL Server 2005 or 2008 is necessary for correct work of Galtarix Insight.", productVersionName));
                    }
                }
                Logger.Debug("Connection to the first DB is completed sucessfully.");
                // A null exception marks success for BwRunWorkerCompleted.
                e.Result = new KeyValuePair<ConnectionInformation, Exception>(connInfo, null);
            }
            catch (Exception exp)
            {
                // Every exception, including the version and provider checks, is stored as the
                // result instead of propagating, so the completion handler reads it from the pair
                // rather than from e.Error.
                e.Result =
                   new KeyValuePair<ConnectionInformation, Exception>(connInfo, exp);
            }
        }
    }
}
