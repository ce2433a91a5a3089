/*
 * Hosts the install manager's pages. The constructor registers the settings manager service, sets
 * up the window, disables back navigation and opens the splash page. Any exception is logged and
 * the rest of the setup is skipped.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ixbedor.Insight.InstallManager.Helpers;
using log4net;

namespace IxbeDor.Insight.InstallManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MainWindow));

        public MainWindow()
        {
            try
            {
                Logger.Debug("Start");

                // Registered before any navigation, so the pages loaded afterwards can obtain it.
                Common.GlobalServiceProvider.RegisterService<Common.ISettingsManager>(new InstallManagerSettings());

                InitializeComponent();
                Activate();
                Focus();
                WindowState = WindowState.Normal;
                Title = Ixbedor.Insight.InstallManager.Resources.Resource.AppName;
                ShowsNavigationUI = false;
                CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, OnBrowseBack));

                Navigate(new Uri("SplashPage.xaml", UriKind.Relative));
            }
            catch (Exception ex)
            {
                Logger.Error("General Error", ex);
            }
        }

        /// <summary>
        /// Bound to BrowseBack with an empty body, so the back command does nothing.
        /// </summary>
        private static void OnBrowseBack(object sender, ExecutedRoutedEventArgs args) {}
    }
}
