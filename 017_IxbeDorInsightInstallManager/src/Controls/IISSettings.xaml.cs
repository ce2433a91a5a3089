/*
 * A WPF user control collects the IIS application pool, web site, TCP port and SSL choice for the
 * web applications, plus a remote data service host and port. The constructor sets the label text,
 * binds the panel to the web directory context shared through the installation model singleton,
 * and fills the pool and site lists. Selecting, creating or committing a site runs a check that
 * sets the CreateAppPool and CreateWebSite flags, depending on whether the chosen names already
 * exist, and then commits the panel's binding group. Validate runs the same steps, and its return
 * value is the result of that commit.
 */
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Resources;
using log4net;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ixbedor.Insight.InstallManager.Controls
{
    /// <summary>
    /// Interaction logic for IISSettings.xaml
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public partial class IISSettings : UserControl
    {
        #region Constants

        private const string IISConfigurationTitle = "Insight Web Applications IIS Settings";
        private const string TcpPort = "_TCP Port:";

        private const string APP_POOL_HEAD = @"Application Pool";
        private const string POOL_NAME = @"Application Pool _Name:";
        private const string WEB_SITE_NAME = @"_Web Site Name:";

        private const string RemoteInsightDataService = @"Insight Data Services Settings";
        private const string UseRemoteInsightDataService = @"Use remote Insight Data Service";
        private const string TxtRemoteWcfNote = @"Use this option if you would " +
                                                 "like to install the Data Services on a remote server.";
        private const string UseSsl = @"Use SSL connection";

        private const string RemoteHost = @"Host:";
        private const string RemotePort = @"TCP Port:";
        #endregion

        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(IISSettings));

        private readonly InstallationModel _model = InstallationModel.Instance;
        private readonly WebDirContext _webDirContext = InstallationModel.Instance.WebDirectoryContext;

        /// <summary>
        /// The pool list is read once, when the control is created. Later checks for a new pool
        /// name compare against this list.
        /// </summary>
        private readonly List<string> _appPoolsList = WebRegistrator.GetApplicationPoolList();
        #endregion

        public IISSettings()
        {
            Logger.Debug("Start");
            try
            {
                InitializeComponent();
                SetLabelText();
                IISSettingsPanel.DataContext = _webDirContext;

                AppPool.ItemsSource = _appPoolsList;
                AppPool.SelectedItem = _webDirContext.DefaultAppPool;

                // Its result is not used here. The site list itself is read from the context's
                // AvailableSites on the next line.
                WebRegistrator.GetWebSiteList();
                WebSiteName.ItemsSource = _webDirContext.AvailableSites;
                // Preselects the site whose name equals DefaultSiteName. The selection is null if
                // no site matches or the list is null.
                WebSiteName.SelectedItem = _webDirContext.AvailableSites?.FirstOrDefault(s => s.WebSiteName == _webDirContext.DefaultSiteName);
                // The combo holds WebSiteDefinition objects and shows each one by its WebSiteName.
                WebSiteName.DisplayMemberPath = "WebSiteName";

                var appPoolSupport = WebRegistrator.IsAppPoolSupport(_webDirContext.IISVersion);

                _webDirContext.SetInsightWebSettings(appPoolSupport);
                //"Application Pool" block is optional
                AppPoolHead.IsEnabled = appPoolSupport;

                // Without pool support, both the defaults and the current values are set to the
                // first listed site and the first listed pool.
                if (!appPoolSupport)
                {
                    _webDirContext.DefaultSiteName=_webDirContext.WebSiteName = _webDirContext.AvailableSites.FirstOrDefault().WebSiteName;
                    _webDirContext.DefaultAppPool =_webDirContext.ApplicationPoolName = _appPoolsList.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup is only logged, so the control can be left partly
                // filled.
                Logger.Error("General error", ex);
            }
        }

        private void SetLabelText()
        {
            Logger.Debug("SetLabelText");
            PageTitle.Text = IISConfigurationTitle;
            RemoteSectionTitle.Text = RemoteInsightDataService;
            lblTCPPort.Content = TcpPort;

            AppPoolHead.Header = APP_POOL_HEAD;
            lblPoolName.Content = POOL_NAME;
            lblWebSiteName.Content = WEB_SITE_NAME;
            txtNote.Text = Resource.IisNote;
            txtRemoteWcfNote.Text = TxtRemoteWcfNote;

            useSSL.Content = UseSsl;

            btnNewSite.Content = @"New";
            // SetLabelText runs only from the constructor, so this handler is attached once.
            btnNewSite.Click += BtnNewSiteOnClick;
            UseRemoteWcf.Content = UseRemoteInsightDataService;

            RemoteWcfUseSSL.Content = UseSsl;
            lblRemoteHost.Content = RemoteHost;
            lblRemotePort.Content = RemotePort;
        }

        /// <summary>
        /// OnWebSiteSelectionChanged also calls this with null sender and args, so it reads the
        /// useSSL box directly. In automatic mode with file settings, the context's port is kept.
        /// Otherwise SSL gives port 443 and no SSL gives port 80. When CreateWebSite is true, SSL
        /// is refused: an alert is shown, the box is unchecked and the port is set to 80.
        /// </summary>
        private void useSSLCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (useSSL.IsChecked == true)
            {
                if (_webDirContext.CreateWebSite)
                {
                    DialogHelper.ShowAlert("",
                        "The site you have selected is not configured to use HTTPS. Please configure the site using IIS manager and then rerun this.");
                    useSSL.IsChecked = false;
                    TCPPort.Text = "80";
                }
                else
                    TCPPort.Text = (_model.IsAutomaticMode&&_model.IsFileSettings) ? _model.WebDirectoryContext.Port.ToString() : "443";
            }
            else
            {
                TCPPort.Text = (_model.IsAutomaticMode&&_model.IsFileSettings) ? _model.WebDirectoryContext.Port.ToString() : "80";
            }
        }

        private void RemoteWcfUseSSLCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The sender is cast to CheckBox, so this handler must only be attached to a CheckBox.
            if ((sender as CheckBox).IsChecked == true)
            {
                RemoteWcfPort.Text = "443";
            }
            else
            {
                RemoteWcfPort.Text = "80";
            }
        }

        /// <summary>
        /// The dialog receives the existing site names, and an empty result means nothing was
        /// created. The new site is put first in a fresh list for the combo. AvailableSites in the
        /// context is left unchanged, so CheckExistedPoolAndSite finds the name missing and sets
        /// CreateWebSite to true.
        /// </summary>
        private void BtnNewSiteOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var availableSite =
                _webDirContext.AvailableSites.Select(s => s.WebSiteName).ToArray();
            string newWebSite = DialogHelper.ShowCreateNewIISItem(availableSite);
            if (newWebSite != string.Empty)
            {
                var webSite = new WebSiteDefinition() {WebSiteName = newWebSite};
                var newSiteList = new List<WebSiteDefinition>() {webSite};
                newSiteList.AddRange(_webDirContext.AvailableSites);
                WebSiteName.Text = newWebSite;
                WebSiteName.ItemsSource = newSiteList;
                WebSiteName.SelectedItem = webSite;
            }
        }

        /// <summary>
        /// Triggered when value on control is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCommitBindingGroup(object sender, EventArgs e)
        {
            Logger.Debug("OnCommitBindingGroup");
            // The check runs before the commit so the computed flags are already set when the
            // bindings are committed.
            CheckExistedPoolAndSite();
            IISSettingsPanel.BindingGroup.CommitEdit();
        }

        /// <summary>
        /// Validation of configuration panel after button "Next" is pressed.
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            CheckExistedPoolAndSite();
            return IISSettingsPanel.BindingGroup.CommitEdit();
        }

        /// <summary>
        /// Completed data check.
        /// Calculated fields: CreateAppPool and CreateWebSite.
        /// </summary>
        private void CheckExistedPoolAndSite()
        {
            Logger.Debug("CheckExistedPoolAndSite");
            // The flags are only computed in interactive mode without file settings. In every
            // other mode they keep their existing values.
            if (!_model.IsAutomaticMode && !_model.IsFileSettings)
            {
                // If the typed pool name, for example "MyPool", is not in the list loaded at
                // construction, CreateAppPool becomes true.
                _webDirContext.CreateAppPool = !_appPoolsList.Contains(AppPool.Text);
                // The selected item's name takes priority over the typed text. The text is used
                // only when nothing is selected.
                string siteName = WebSiteName.SelectedItem != null
                    ? ((WebSiteDefinition)WebSiteName.SelectedItem).WebSiteName
                    : WebSiteName.Text;
                _webDirContext.CreateWebSite =
                  !_webDirContext.AvailableSites.Select(ws => ws.WebSiteName).Contains(siteName);

                if (WebSiteName.SelectedItem != null)
                {
                    WebSiteDefinition currentSite = (WebSiteDefinition)WebSiteName.SelectedItem;

                    // If the context's port is one of the selected site's bindings, UseSSL follows
                    // that binding's type. For example, port 443 bound as "https" gives true. A
                    // port with no matching binding leaves UseSSL unchanged.
                    if (currentSite.Ports.Select(p => p.Port).Contains(_webDirContext.Port))
                    {
                        _webDirContext.UseSSL = currentSite.Ports.Find(p => p.Port == _webDirContext.Port).PortType == "https";
                    }
                }
            }
        }

        private void OnWebSiteSelectionChanged(object sender, EventArgs e)
        {
            if (WebSiteName.SelectedItem != null)
            {
                // The site name is stored first, then Validate recomputes CreateWebSite. After
                // that the SSL handler runs, so it checks the current flag and resets the port to
                // match.
                _webDirContext.WebSiteName = ((WebSiteDefinition)WebSiteName.SelectedItem).WebSiteName;
                Validate();
                useSSLCheckBox_Click(null, null);
            }
        }
    }
}
