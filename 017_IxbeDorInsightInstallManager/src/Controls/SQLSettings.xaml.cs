/*
 * Drives a WPF settings panel where the user picks a database server type (MSSQL, MySQL or
 * Oracle), a provider, an insight mode and a key option, and edits connection fields on one panel
 * per server type. The ConnectionType, ProviderType and MultiTenant dependency properties stay in
 * step with their combos and radio buttons: a user selection writes the property, and a property
 * change selects the matching item. Switching server type fades the current panel out, then fades
 * the next one in and moves the auto-commit handlers to it, so only the visible panel's edits
 * commit its BindingGroup as they are typed. Settings reads and writes the model behind the panel
 * of the current type, and Validate fills null fields and commits that panel's group.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Resources;
using log4net;

namespace Ixbedor.Insight.InstallManager.Controls
{
    /// <summary>
    ///     Interaction logic for SQLSettings.xaml
    /// </summary>
    public partial class SQLSettings
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (SQLSettings));
        /// <summary>
        /// Helper behind the server-type combo; Settings also uses its GetPresetConnections list to
        /// find preset indexes.
        /// </summary>
        private readonly SQLListItemHelper _connectionTypeHelper = new SQLListItemHelper();
        /// <summary>
        /// Separate helper for the provider combo, searched by UpdateProviderType and reloaded when
        /// Oracle is chosen.
        /// </summary>
        private readonly SQLListItemHelper _providerTypeHelper = new SQLListItemHelper();
        /// <summary>
        /// Models first bound to the three panels. Validate re-reads each one from its panel's
        /// DataContext, so after Settings replaces a model, these fields follow the new one only
        /// once Validate runs for that type.
        /// </summary>
        private Model.SQLSettings.InsightMsSQLSettings _mssql = new Model.SQLSettings.InsightMsSQLSettings();
        private Model.SQLSettings.InsightMySQLSettings _mysql = new Model.SQLSettings.InsightMySQLSettings();
        private Model.SQLSettings.InsightOracleSettings _oracle = new Model.SQLSettings.InsightOracleSettings();
        /// <summary>
        /// _currentPanel is the panel on screen whose edit handlers are attached; _nextPanel is the
        /// one a pending switch fades in.
        /// </summary>
        private Border _currentPanel;
        private Border _nextPanel;
        /// <summary>
        /// Rebuilt on every switch and kept in fields so the Completed handlers can remove each
        /// animation from its panel afterwards.
        /// </summary>
        private Storyboard _showPanelStoryboard;
        private Storyboard _hidePanelStoryboard;

        /// <summary>
        /// Defaults to MSSQL, matching the panel the constructor shows first. WPF calls
        /// ChangeConnectionType only when a new value differs from the old one, which ends the
        /// round trip between the combo and this property.
        /// </summary>
        public static readonly DependencyProperty ConnectionTypeProperty =
            DependencyProperty.Register("ConnectionType", typeof (SQLTypeEnum.SQLServerTypes), typeof (SQLSettings),
                new FrameworkPropertyMetadata(SQLTypeEnum.SQLServerTypes.MSSQL,
                    ChangeConnectionType));

        public SQLTypeEnum.SQLServerTypes ConnectionType
        {
            get { return (SQLTypeEnum.SQLServerTypes) GetValue(ConnectionTypeProperty); }
            set { SetValue(ConnectionTypeProperty, value); }
        }

        /// <summary>
        /// Turns the new enum value into its name, e.g. MySQL becomes "MySQL", so
        /// UpdateConnectionType can look up the combo item by that text.
        /// </summary>
        private static void ChangeConnectionType(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var sqlSettings = (SQLSettings) source;
            sqlSettings.UpdateConnectionType(e.NewValue.ToString());
        }


        /// <summary>
        /// Default is Odp; ChangeProviderType mirrors later changes into comboProviderType, and the
        /// combo's handler writes user picks back here.
        /// </summary>
        public static readonly DependencyProperty ProviderTypeProperty =
            DependencyProperty.Register("ProviderType", typeof (SQLTypeEnum.SQLProviderTypes), typeof (SQLSettings),
                new FrameworkPropertyMetadata(SQLTypeEnum.SQLProviderTypes.Odp,
                    ChangeProviderType));

        public SQLTypeEnum.SQLProviderTypes ProviderType
        {
            get { return (SQLTypeEnum.SQLProviderTypes) GetValue(ProviderTypeProperty); }
            set { SetValue(ProviderTypeProperty, value); }
        }

        private static void ChangeProviderType(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var sqlSettings = (SQLSettings) source;
            sqlSettings.UpdateProviderType(e.NewValue.ToString());
        }

        public static readonly DependencyProperty GenerateKeyProperty =
            DependencyProperty.Register("GenerateKey", typeof (bool), typeof (SQLSettings),
                new FrameworkPropertyMetadata(false,
                    ChangeGenerateKey));

        public bool GenerateKey
        {
            get { return (bool) GetValue(GenerateKeyProperty); }
            set { SetValue(GenerateKeyProperty, value); }
        }

        private static void ChangeGenerateKey(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Bool behind the Single and Multi-Tenant radio buttons; its default of false matches the
        /// constructor checking SingleMode.
        /// </summary>
        public static readonly DependencyProperty MultiTenantProperty =
            DependencyProperty.Register("MultiTenant", typeof (bool), typeof (SQLSettings),
                new FrameworkPropertyMetadata(false,
                    ChangeInsightMode));

        public bool MultiTenant
        {
            get { return (bool) GetValue(MultiTenantProperty); }
            set { SetValue(MultiTenantProperty, value); }
        }

        /// <summary>
        /// e.NewValue is a boxed bool, so ToString gives "True" or "False", which UpdateInsightMode
        /// parses back.
        /// </summary>
        private static void ChangeInsightMode(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var sqlSettings = (SQLSettings) source;
            sqlSettings.UpdateInsightMode(e.NewValue.ToString());
        }

        /// <summary>
        /// Checks the use-existing-database option on all three panels at once, whatever the
        /// current server type.
        /// </summary>
        public void UseExistAuthDb()
        {
            MSSQLUseExistDb.IsChecked = true;
            MySQLUseExistDb.IsChecked = true;
            OracleUseExistDb.IsChecked = true;
        }

        /// <summary>
        /// Only a value the helper finds moves the combo; when Find returns null, nothing changes
        /// and nothing is logged.
        /// </summary>
        private void UpdateConnectionType(string newValue)
        {
            var sqlTypeItem = _connectionTypeHelper.Find(newValue);
            if (sqlTypeItem != null)
            {
                Logger.Debug(string.Format("UpdateConnectionType. New connection type'{0}'.", newValue));
                comboConnectionType.SelectedItem = sqlTypeItem;
            }
        }

        private void UpdateProviderType(string newValue)
        {
            var sqlTypeItem = _providerTypeHelper.Find(newValue);
            if (sqlTypeItem != null)
            {
                Logger.Debug(string.Format("UpdateProviderType. New provider type'{0}'.", newValue));
                comboProviderType.SelectedItem = sqlTypeItem;
            }
        }

        /// <summary>
        /// Sets both buttons explicitly so a programmatic change of MultiTenant shows on screen.
        /// For example, "True" checks MultiTenantMode and unchecks SingleMode. Text that TryParse
        /// rejects leaves both buttons untouched.
        /// </summary>
        private void UpdateInsightMode(string value)
        {
            bool multiTenant;
            if (Boolean.TryParse(value, out multiTenant))
            {
                Logger.Debug(string.Format("UpdateMultiTenant. New MultiTenant mode'{0}'.", value));
                SingleMode.IsChecked = !multiTenant;
                MultiTenantMode.IsChecked = multiTenant;
            }
        }

        /// <summary>
        /// Works on the panel of the current ConnectionType, so ConnectionType must be set before
        /// Settings is assigned, or the model lands on the wrong panel. The getter returns null
        /// when that panel's DataContext is not the expected model type.
        /// </summary>
        public Model.SQLSettings.InsightBaseSQLSettings Settings
        {
            get
            {
                Model.SQLSettings.InsightBaseSQLSettings dataContext = null;
                switch (ConnectionType)
                {
                    case SQLTypeEnum.SQLServerTypes.MSSQL:
                        dataContext = MSSQLPanel.DataContext as Model.SQLSettings.InsightMsSQLSettings;
                        break;
                    case SQLTypeEnum.SQLServerTypes.MySQL:
                        dataContext = MySQLPanel.DataContext as Model.SQLSettings.InsightMySQLSettings;
                        break;
                    case SQLTypeEnum.SQLServerTypes.Oracle:
                        dataContext = OraclePanel.DataContext as Model.SQLSettings.InsightOracleSettings;
                        break;
                }
                return dataContext;
            }
            set
            {
                switch (ConnectionType)
                {
                    case SQLTypeEnum.SQLServerTypes.MSSQL:
                        // With a model of another type, `as` gives null, and the MSSQL panel's
                        // DataContext is set to null.
                        var mssqlDataContext = value as Model.SQLSettings.InsightMsSQLSettings;
                        MSSQLPanel.DataContext = mssqlDataContext;
                        // The index is looked up in this helper's preset list but applied to the
                        // presetConnections combo. That combo's items come from
                        // GetPresetConnections on another helper instance, so both calls must list
                        // the presets in the same order.
                        List<SQLListItem> presetConnections = _connectionTypeHelper.GetPresetConnections();
                        if (mssqlDataContext != null)
                        {
                            // FindIndex gives -1 when no preset code matches the model's
                            // PresetConnectionType, which clears the combo's selection. Any other
                            // index that differs from the current selection raises
                            // PresetConnectionTypeSelectionChanged. That handler rewrites the
                            // model's server, database, user and password for the chosen preset,
                            // or clears them for Custom.
                            int presetConnectionIndex =
                                presetConnections.FindIndex(
                                    c => c.Code == mssqlDataContext.PresetConnectionType.ToString());
                            this.presetConnections.SelectedIndex = presetConnectionIndex;
                        }
                        break;
                    case SQLTypeEnum.SQLServerTypes.MySQL:
                        MySQLPanel.DataContext = value as Model.SQLSettings.InsightMySQLSettings;
                        break;
                    case SQLTypeEnum.SQLServerTypes.Oracle:
                        OraclePanel.DataContext = value as Model.SQLSettings.InsightOracleSettings;
                        break;
                }
            }
        }

        /// <summary>
        /// Order matters here. InitializeComponent must run before any named element is touched.
        /// Each combo gets its items and initial SelectedIndex before its SelectionChanged handler
        /// is attached, so the start-up selection neither triggers a panel animation nor rewrites
        /// the MSSQL model. Any exception is logged and swallowed, which can leave the control
        /// partly set up.
        /// </summary>
        public SQLSettings()
        {
            try
            {
                Logger.Debug("Start");
                InitializeComponent();
                // Each panel starts bound to its own model object from the fields above.
                MSSQLPanel.DataContext = _mssql;
                MySQLPanel.DataContext = _mysql;
                OraclePanel.DataContext = _oracle;
                SetLabelText();

                // SingleMode is checked directly rather than through MultiTenant, because writing
                // that property's default of false would not raise its change callback.
                SingleMode.IsChecked = true;
                SingleMode.Click += SingleModeOnClick;
                MultiTenantMode.Click += MultiTenantModeOnClick;

                //ConnectionType
                comboConnectionType.ItemsSource = _connectionTypeHelper.GetData();
                comboConnectionType.SelectedIndex = 0;
                comboConnectionType.SelectionChanged += ComboConnectionTypeSelectionChanged;

                //ProviderType
                comboProviderType.ItemsSource = _providerTypeHelper.GetProviders(SQLTypeEnum.SQLServerTypes.MSSQL);
                // The provider list starts as the MSSQL one; in this class, only choosing Oracle
                // reloads it.
                comboProviderType.SelectedIndex = 0;
                comboProviderType.SelectionChanged += ComboProviderTypeSelectionChanged;

                //Key
                chkGenerateKey.Click += ChkGenerateKeyOnClick;
                lblPresetConnection.Content = Resource.PresetConnection;

                // Only the MSSQL panel starts visible. _currentPanel must point at it before
                // AttachCurrentPanelEvents, which picks the handler set by the panel's Name.
                MSSQLPanel.Visibility = Visibility.Visible;
                MySQLPanel.Visibility = Visibility.Collapsed;
                OraclePanel.Visibility = Visibility.Collapsed;
                lblProviderType.Visibility = Visibility.Collapsed;
                comboProviderType.Visibility = Visibility.Collapsed;
                _currentPanel = MSSQLPanel;

                AttachCurrentPanelEvents();

                // Unloading detaches the current panel's auto-commit handlers; DetachEvents does
                // the same on demand.
                Unloaded += SQLSettingsUnloaded;
                // Presets
                var helper = new SQLListItemHelper();
                // Index 0 is selected before the handler is attached, so no preset values are
                // written into the MSSQL model at start-up.
                this.presetConnections.ItemsSource = helper.GetPresetConnections();
                this.presetConnections.SelectedIndex = 0;
                this.presetConnections.SelectionChanged += PresetConnectionTypeSelectionChanged;
            }
            catch (Exception ex)
            {
                Logger.Error("General error", ex);
            }
        }

        /// <summary>
        /// Clicking Single writes the inverse of its checked state, so a click that leaves it
        /// checked sets MultiTenant to false. The property callback then re-syncs both buttons.
        /// </summary>
        private void SingleModeOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            MultiTenant = !((RadioButton) sender).IsChecked.Value;
        }

        /// <summary>
        /// The dialog appears on every click of the Multi-Tenant button, including when it was
        /// already checked.
        /// </summary>
        private void MultiTenantModeOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            MultiTenant = ((RadioButton) sender).IsChecked.Value;
            DialogHelper.ShowInfo("Information", "You should have Multi-Tenant license for this mode");
        }

        private void ChkGenerateKeyOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            GenerateKey = ((CheckBox) sender).IsChecked.Value;
        }

        /// <summary>
        /// Passing true (Custom) enables login, password and database name and shows the
        /// authentication type choice. A named preset disables those fields and collapses the
        /// choice, leaving the preset's values in place.
        /// </summary>
        private void SetPresetDisability(bool isCustom)
        {
            MSSQLLogin.IsEnabled = isCustom;
            MSSQLPassword.IsEnabled = isCustom;
            MSSQLAuthDbName.IsEnabled = isCustom;
            MSSQLAuthType.Visibility = isCustom? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// Enum.Parse throws if an item's Code is not a PresetConnections name. Unlike the two
        /// combo handlers below, this handler has no try/catch, so such an exception propagates out
        /// of it.
        /// </summary>
        private void PresetConnectionTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var sqlTypeItem = ((ComboBox)sender).SelectedItem as SQLListItem;
            if (sqlTypeItem != null)
            {
                // The presets only touch the MSSQL model. With a null or non-MSSQL DataContext, no
                // field is written, but the enabling of the MSSQL fields below still runs.
                var mssqlDataContext = MSSQLPanel.DataContext as Model.SQLSettings.InsightMsSQLSettings;
                PresetConnectionType.PresetConnections preset =
                    (PresetConnectionType.PresetConnections)Enum.Parse(typeof(PresetConnectionType.PresetConnections), sqlTypeItem.Code);
                switch (preset)
                {
                        // Custom clears the connection fields. IsInit is set true only around
                        // these clears and reset afterwards; the named presets below assign
                        // without it.
                        case PresetConnectionType.PresetConnections.Custom:
                        if (mssqlDataContext != null)
                        {
                            mssqlDataContext.IsInit = true;
                            mssqlDataContext.ServerName = "";
                            mssqlDataContext.AuthDBName = "";
                            mssqlDataContext.User = "";
                            mssqlDataContext.Password = "";
                            mssqlDataContext.IsInit = false;
                        }
                        break;
                    // Each named preset writes its own fixed server, database name, user and
                    // password into the MSSQL model, replacing whatever the user had typed.
                    case PresetConnectionType.PresetConnections.Kc102:
                      
                        if (mssqlDataContext != null)
                        {
                            mssqlDataContext.ServerName = "localhost\\KOFAXCAP2008R2";
                            mssqlDataContext.AuthDBName = "ACSystem";
                            mssqlDataContext.User = "sa";
                            mssqlDataContext.Password = "<sa-password-placeholder>";
                            break;
                        }
                        break;
                    
                    case PresetConnectionType.PresetConnections.Kc101:
                    
                        if (mssqlDataContext != null)
                        {
                            mssqlDataContext.ServerName = "localhost\\KOFAXCAPTURE";
                            mssqlDataContext.AuthDBName = "ACSystem";
                            mssqlDataContext.User = "sa";
                            mssqlDataContext.Password = "<sa-password-placeholder>";
                        }
                        break;
                    case PresetConnectionType.PresetConnections.Kc100:

                        if (mssqlDataContext != null)
                        {
                            mssqlDataContext.ServerName = "kofaxcap2012";
                            mssqlDataContext.AuthDBName = "ACSystem";
                            mssqlDataContext.User = "sa";
                            mssqlDataContext.Password = "<sa-password-placeholder>";
                        }
                        break;
                    case PresetConnectionType.PresetConnections.Kc90:

                        if (mssqlDataContext != null)
                        {
                            mssqlDataContext.ServerName = "localhost\\ASCENTCAPTURE";
                            mssqlDataContext.AuthDBName = "ACSystem";
                            mssqlDataContext.User = "sa";
                            mssqlDataContext.Password = "<sa-password-placeholder>";
                        }
                        break;

                }
                // The preset is stored on the model so that Settings' setter can later find the
                // matching combo index.
                if (mssqlDataContext != null)
                {
                    mssqlDataContext.PresetConnectionType = preset;
                }

                // Runs for every selection, so switching from Custom to a named preset locks the
                // fields that preset just filled.
                this.SetPresetDisability(preset == PresetConnectionType.PresetConnections.Custom);
            }
        }

        /// <summary>
        /// Lets a caller remove the current panel's auto-commit handlers without waiting for
        /// Unloaded.
        /// </summary>
        public void DetachEvents()
        {
            Logger.Debug("DetachEvents");
            DetachCurrentPanelEvents();
        }

        private void SQLSettingsUnloaded(object sender, RoutedEventArgs e)
        {
            Logger.Debug("SQLSettings_Unloaded");
            DetachCurrentPanelEvents();
        }

        /// <summary>
        /// Checks only the panel of the current ConnectionType and returns its
        /// BindingGroup.CommitEdit result, which is false when a validation rule fails. Before
        /// committing, it writes empty text into boxes whose model value is null. For example,
        /// MSSQL with Windows authentication returns false without committing if the user declines
        /// the confirmation. A ConnectionType matching no case returns true.
        /// </summary>
        public Boolean Validate()
        {
            Logger.Debug("Validate");
            var result = true;

            switch (ConnectionType)
            {
                case SQLTypeEnum.SQLServerTypes.MSSQL:
                    Logger.Debug("Validate MSSQL");
                    // Re-points the field at the panel's current model, which Settings may have
                    // replaced.
                    _mssql = MSSQLPanel.DataContext as Model.SQLSettings.InsightMsSQLSettings;
                    if (_mssql != null)
                    {
                        if (_mssql.ServerName == null)
                        {
                            MSSQLServerName.Text = string.Empty;
                        }

                        // Login and password are only prepared for SQL authentication; Windows
                        // authentication asks for confirmation instead.
                        if (_mssql.IsSQLAuthorisation)
                        {
                            if (_mssql.User == null)
                            {
                                MSSQLLogin.Text = string.Empty;
                            }
                            // A PasswordBox has no bindable text, so the password is emptied on
                            // the model and PasswordChanged is raised by hand. That runs the box's
                            // handlers, including OnCommitBindingMsSQLGroup while the MSSQL
                            // handlers are attached.
                            if (_mssql.InitialPassword == null)
                            {
                                _mssql.Password = string.Empty;
                                var rea = new RoutedEventArgs(PasswordBox.PasswordChangedEvent);
                                MSSQLPassword.RaiseEvent(rea);
                            }
                        }
                        else
                        {
                            // Declining returns false at once and skips the database-name step and
                            // the group commit.
                            if (!DialogHelper.ShowConfirm("Windows Authentication",
                                "In order to use Windows Authentication to the database, make sure Galtarix services and web application run under the accounts having access to the database. Contact your system administrator for the details."))
                            {
                                return false;
                            }
                            
                        }
                        if (_mssql.AuthDBName == null)
                        {
                            MSSQLAuthDbName.Text = string.Empty;
                        }
                    }
                    // Runs even when the DataContext was not an MSSQL model, so the result still
                    // comes from the group's own rules.
                    result = MSSQLPanel.BindingGroup.CommitEdit();
                    break;
                case SQLTypeEnum.SQLServerTypes.MySQL:
                    Logger.Debug("Validate MySQL");
                    _mysql = MySQLPanel.DataContext as Model.SQLSettings.InsightMySQLSettings;
                    if (_mysql != null)
                    {
                        if (_mysql.ServerName == null)
                        {
                            MySQLServerName.Text = string.Empty;
                        }

                        if (_mysql.User == null)
                        {
                            MySQLLogin.Text = string.Empty;
                        }

                        // MySQL prepares login and password unconditionally, since it has no
                        // authentication-type choice.
                        if (_mysql.InitialPassword == null)
                        {
                            _mysql.Password = string.Empty;
                            var rea = new RoutedEventArgs(PasswordBox.PasswordChangedEvent);
                            MySQLPassword.RaiseEvent(rea);
                        }

                        if (_mysql.AuthDBName == null)
                        {
                            MySQLAuthDbName.Text = string.Empty;
                        }
                    }
                    result = MySQLPanel.BindingGroup.CommitEdit();
                    break;
                case SQLTypeEnum.SQLServerTypes.Oracle:
                    Logger.Debug("Validate Oracle");
                    _oracle = OraclePanel.DataContext as Model.SQLSettings.InsightOracleSettings;
                    if (_oracle != null)
                    {
                        if (_oracle.AuthTNS == null)
                        {
                            OracleAuthDSN.Text = string.Empty;
                        }

                        if (_oracle.AuthUser == null)
                        {
                            OracleAuthLogin.Text = string.Empty;
                        }

                        // Oracle empties AuthPassword, the field its password box works with,
                        // before raising PasswordChanged on that box.
                        if (_oracle.InitialPassword == null)
                        {
                            _oracle.AuthPassword = string.Empty;
                            var rea = new RoutedEventArgs(PasswordBox.PasswordChangedEvent);
                            OracleAuthPassword.RaiseEvent(rea);
                        }
                    }
                    result = OraclePanel.BindingGroup.CommitEdit();
                    break;
            }

            Logger.Debug("Validating: " + result);
            return result;
        }

        /// <summary>
        /// Picks the handler set by the panel's Name string; a name that matches none of the three
        /// cases attaches nothing.
        /// </summary>
        private void AttachCurrentPanelEvents()
        {
            Logger.Debug("AttachCurrentPanelEvents");
            switch (_currentPanel.Name)
            {
                case "MSSQLPanel":
                    AttachMsSQLValidation();
                    break;
                case "MySQLPanel":
                    AttachMySQLValidation();
                    break;
                case "OraclePanel":
                    AttachOracleValidation();
                    break;
            }
        }

        /// <summary>
        /// Every edit in the MSSQL panel, including toggling the authentication type, commits the
        /// whole MSSQL BindingGroup. Each += needs a matching -= in DetachMsSQLValidation, or a
        /// panel switched away from and back would commit more than once per edit.
        /// </summary>
        private void AttachMsSQLValidation()
        {
            Logger.Debug("AttachMsSQLValidation");
            MSSQLServerName.TextChanged += OnCommitBindingMsSQLGroup;
            MSSQLAuthType.Checked += OnCommitBindingMsSQLGroup;
            MSSQLAuthType.Unchecked += OnCommitBindingMsSQLGroup;
            MSSQLLogin.TextChanged += OnCommitBindingMsSQLGroup;
            MSSQLPassword.PasswordChanged += OnCommitBindingMsSQLGroup;
            MSSQLAuthDbName.TextChanged += OnCommitBindingMsSQLGroup;
        }

        private void DetachMsSQLValidation()
        {
            Logger.Debug("DetachMsSQLValidation");
            MSSQLServerName.TextChanged -= OnCommitBindingMsSQLGroup;
            MSSQLAuthType.Checked -= OnCommitBindingMsSQLGroup;
            MSSQLAuthType.Unchecked -= OnCommitBindingMsSQLGroup;
            MSSQLLogin.TextChanged -= OnCommitBindingMsSQLGroup;
            MSSQLPassword.PasswordChanged -= OnCommitBindingMsSQLGroup;
            MSSQLAuthDbName.TextChanged -= OnCommitBindingMsSQLGroup;
        }

        /// <summary>
        /// MySQL has no authentication-type toggle, so only text and password edits commit its
        /// group.
        /// </summary>
        private void AttachMySQLValidation()
        {
            Logger.Debug("AttachMySQLValidation");
            MySQLServerName.TextChanged += OnCommitBindingMySQLGroup;
            MySQLLogin.TextChanged += OnCommitBindingMySQLGroup;
            MySQLPassword.PasswordChanged += OnCommitBindingMySQLGroup;
            MySQLAuthDbName.TextChanged += OnCommitBindingMySQLGroup;
        }

        private void DetachMySQLValidation()
        {
            Logger.Debug("DetachMySQLValidation");
            MySQLServerName.TextChanged -= OnCommitBindingMySQLGroup;
            MySQLLogin.TextChanged -= OnCommitBindingMySQLGroup;
            MySQLPassword.PasswordChanged -= OnCommitBindingMySQLGroup;
            MySQLAuthDbName.TextChanged -= OnCommitBindingMySQLGroup;
        }

        /// <summary>
        /// Oracle commits on its TNS, login and password edits; it has no database-name box to
        /// watch.
        /// </summary>
        private void AttachOracleValidation()
        {
            Logger.Debug("AttachOracleValidation");
            OracleAuthDSN.TextChanged += OnCommitBindingOracleGroup;
            OracleAuthLogin.TextChanged += OnCommitBindingOracleGroup;
            OracleAuthPassword.PasswordChanged += OnCommitBindingOracleGroup;
        }

        private void DetachOracleValidation()
        {
            Logger.Debug("DetachOracleValidation");
            OracleAuthDSN.TextChanged -= OnCommitBindingOracleGroup;
            OracleAuthLogin.TextChanged -= OnCommitBindingOracleGroup;
            OracleAuthPassword.PasswordChanged -= OnCommitBindingOracleGroup;
        }

        /// <summary>
        /// Must run while _currentPanel still names the panel whose handlers are attached;
        /// HidePanelStoryboardCompleted calls it before reassigning _currentPanel.
        /// </summary>
        private void DetachCurrentPanelEvents()
        {
            Logger.Debug("DetachCurrentPanelEvents");
            switch (_currentPanel.Name)
            {
                case "MSSQLPanel":
                    DetachMsSQLValidation();
                    break;
                case "MySQLPanel":
                    DetachMySQLValidation();
                    break;
                case "OraclePanel":
                    DetachOracleValidation();
                    break;
            }
        }

        /// <summary>
        /// The commit result is not used here; Validate commits again and returns the outcome.
        /// </summary>
        private void OnCommitBindingMsSQLGroup(object sender, EventArgs e)
        {
            Logger.Debug("OnCommitBindingMsSQLGroup");
            MSSQLPanel.BindingGroup.CommitEdit();
        }

        private void OnCommitBindingMySQLGroup(object sender, EventArgs e)
        {
            Logger.Debug("OnCommitBindingMySQLGroup");
            MySQLPanel.BindingGroup.CommitEdit();
        }

        private void OnCommitBindingOracleGroup(object sender, EventArgs e)
        {
            Logger.Debug("OnCommitBindingOracleGroup");
            OraclePanel.BindingGroup.CommitEdit();
        }

        /// <summary>
        /// A user pick sets _nextPanel from the parsed code, writes ConnectionType and starts the
        /// fade-out. HidePanel runs even when no item is selected. Parse and animation errors are
        /// caught and logged.
        /// </summary>
        private void ComboConnectionTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("ConnectionType_SelectionChanged");
            try
            {
                var sqlTypeItem = ((ComboBox) sender).SelectedItem as SQLListItem;
                if (sqlTypeItem != null)
                {
                    SQLTypeEnum.SQLServerTypes selectedConnectionType =
                        (SQLTypeEnum.SQLServerTypes) Enum.Parse(typeof (SQLTypeEnum.SQLServerTypes), sqlTypeItem.Code);
                    Logger.Debug(string.Format("Selected '{0}' as database.", selectedConnectionType));
                    switch (selectedConnectionType)
                    {
                        case SQLTypeEnum.SQLServerTypes.MSSQL:
                            _nextPanel = MSSQLPanel;
                            lblProviderType.Visibility = Visibility.Collapsed;
                            comboProviderType.Visibility = Visibility.Collapsed;
                            break;
                        case SQLTypeEnum.SQLServerTypes.MySQL:
                            _nextPanel = MySQLPanel;
                            lblProviderType.Visibility = Visibility.Collapsed;
                            comboProviderType.Visibility = Visibility.Collapsed;
                            break;
                        case SQLTypeEnum.SQLServerTypes.Oracle:
                            _nextPanel = OraclePanel;
                            lblProviderType.Visibility = Visibility.Collapsed;
                            comboProviderType.Visibility = Visibility.Collapsed;
                            // Oracle reloads the provider list and selects its first entry, which
                            // updates ProviderType through ComboProviderTypeSelectionChanged; the
                            // provider controls stay collapsed.
                            comboProviderType.ItemsSource = _providerTypeHelper.GetProviders(selectedConnectionType);
                            comboProviderType.SelectedIndex = 0;
                            break;
                        default:
                            _nextPanel = MSSQLPanel;
                            lblProviderType.Visibility = Visibility.Collapsed;
                            comboProviderType.Visibility = Visibility.Collapsed;
                            break;
                    }

                    // Raises ChangeConnectionType only if the type changed; the callback then
                    // selects the matching combo item.
                    ConnectionType = selectedConnectionType;
                }

                HidePanel();
            }
            catch (Exception ex)
            {
                Logger.Error("ConnectionType_SelectionChanged error", ex);
            }
        }

        /// <summary>
        /// Mirrors the selected provider into ProviderType; an error from a Code that is not a
        /// provider name is logged and dropped.
        /// </summary>
        private void ComboProviderTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("ComboProviderTypeSelectionChanged");
            try
            {
                var sqlTypeItem = ((ComboBox) sender).SelectedItem as SQLListItem;
                if (sqlTypeItem != null)
                {
                    SQLTypeEnum.SQLProviderTypes selectedProviderType =
                        (SQLTypeEnum.SQLProviderTypes) Enum.Parse(typeof (SQLTypeEnum.SQLProviderTypes),
                            sqlTypeItem.Code);
                    Logger.Debug(string.Format("Selected '{0}' as provider.", selectedProviderType));
                    ProviderType = selectedProviderType;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ComboProviderTypeSelectionChanged error", ex);
            }
        }

        /// <summary>
        /// First half of a panel switch: a 500 ms opacity fade from 1 to 0 on _currentPanel. The
        /// swap to _nextPanel happens only in the Completed handler, so _nextPanel must be set
        /// before this runs.
        /// </summary>
        private void HidePanel()
        {
            Logger.Debug("HidePanel");
            try
            {
                var hidePanelAnimation = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    Duration = new Duration(TimeSpan.FromMilliseconds(500))
                };

                Storyboard.SetTargetName(hidePanelAnimation, _currentPanel.Name);
                Storyboard.SetTargetProperty(hidePanelAnimation, new PropertyPath(OpacityProperty));

                _hidePanelStoryboard = new Storyboard();
                _hidePanelStoryboard.Children.Add(hidePanelAnimation);
                _hidePanelStoryboard.Completed += HidePanelStoryboardCompleted;
                _hidePanelStoryboard.Begin(_currentPanel);
            }
            catch (Exception ex)
            {
                Logger.Error("Panel hidding error", ex);
            }
        }


        private void HidePanelStoryboardCompleted(object sender, EventArgs e)
        {
            Logger.Debug("HidePanelStoryboard_Completed");
            try
            {
                // Removing the hide storyboard releases its hold on Opacity, so the collapsed
                // panel goes back to its own opacity the next time it is shown.
                _hidePanelStoryboard.Remove(_currentPanel);
                _currentPanel.Visibility = Visibility.Collapsed;

                var showPanelAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = new Duration(TimeSpan.FromMilliseconds(500))
                };

                Storyboard.SetTargetName(showPanelAnimation, _nextPanel.Name);
                Storyboard.SetTargetProperty(showPanelAnimation, new PropertyPath(OpacityProperty));
                _showPanelStoryboard = new Storyboard();
                _showPanelStoryboard.Children.Add(showPanelAnimation);

                // The next panel is made visible before its fade-in so the animation is seen from
                // opacity 0.
                _nextPanel.Visibility = Visibility.Visible;
                _showPanelStoryboard.Completed += ShowPanelStoryboardCompleted;
                _showPanelStoryboard.Begin(_nextPanel);

                // The handlers move from the old panel to the new one before _currentPanel is
                // reassigned, because both detach and attach switch on _currentPanel.Name.
                DetachCurrentPanelEvents();
                _currentPanel = _nextPanel;
                AttachCurrentPanelEvents();
            }
            catch (Exception ex)
            {
                Logger.Error("Panel showing error", ex);
            }
        }

        /// <summary>
        /// By now _currentPanel refers to the panel just faded in, so this releases the show
        /// storyboard's hold on that panel's Opacity.
        /// </summary>
        private void ShowPanelStoryboardCompleted(object sender, EventArgs e)
        {
            Logger.Debug("ShowPanelStoryboard_Completed");
            try
            {
                _showPanelStoryboard.Remove(_currentPanel);
            }
            catch (Exception ex)
            {
                Logger.Error("Removing  _showPanelStoryboard storyboard error", ex);
            }
        }

        /// <summary>
        ///     Setting presets for Staging database configuration window
        /// </summary>
        public void SetStagingPresets()
        {
            //for Staging DB page
            PageTitle.Text = Resource.StagingDbConfigTitle;
            // Replaces labels that SetLabelText set in the constructor, so it takes effect when
            // called after construction. The database-creation panels of all three types are
            // hidden for this page.
            lblMSSQLAuthDbName.Content = Resource.SqlStagingDBName;
            lblMySQLAuthDbName.Content = Resource.SqlStagingDBName;
            OracleAuthDbHead.Header = Resource.OracleStagingDb;
            MSSQLAuthDbCreationPanel.Visibility = Visibility.Collapsed;
            MySQLAuthDbCreationPanel.Visibility = Visibility.Collapsed;
            OracleCreationPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        ///     Setting presets for Data database configuration window
        /// </summary>
        public void SetDataDbPresets()
        {
            //for Data DB page
            PageTitle.Text = Resource.DataDbConfigTitle;
            // Same pattern as the staging page, with the data-database titles and labels.
            lblMSSQLAuthDbName.Content = Resource.SqlDataDbName;
            lblMySQLAuthDbName.Content = Resource.SqlDataDbName;
            OracleAuthDbHead.Header = Resource.OracleDataDb;
            MSSQLAuthDbCreationPanel.Visibility = Visibility.Collapsed;
            MySQLAuthDbCreationPanel.Visibility = Visibility.Collapsed;
            OracleCreationPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Like the staging and data pages, but this is the only method here that shows the preset
        /// connection panel.
        /// </summary>
        public void SetCapturePresets()
        {
            //for Capture DB page
            PageTitle.Text = Resource.CaptureConfigTitle;
            lblMSSQLAuthDbName.Content = Resource.SqlCaptureDbName;
            lblMySQLAuthDbName.Content = Resource.SqlCaptureDbName;
            OracleAuthDbHead.Header = Resource.OracleCaptureDb;
            MSSQLAuthDbCreationPanel.Visibility = Visibility.Collapsed;
            MySQLAuthDbCreationPanel.Visibility = Visibility.Collapsed;
            OracleCreationPanel.Visibility = Visibility.Collapsed;
            presetConnectionPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fills the captions from the Resource strings; the page preset methods replace some of
        /// them afterwards.
        /// </summary>
        private void SetLabelText()
        {
            Logger.Debug("SetLabelText");
            //Main page
            PageTitle.Text = Resource.DatabaseConfigurationTitle;

            lblConnectionType.Content = Resource.ConnectionType;
            lblProviderType.Content = Resource.ProviderType;

            //MSSQL page
            lblMSSQLServerName.Content = Resource.SqlServerName;

            MSSQLAuthHead.Header = Resource.SqlAuthentication;
            lblMSSQLLogin.Content = Resource.SqlLogin;
            lblMSSQLPassword.Content = Resource.SqlPassword;

            MSSQLDbHead.Header = Resource.SqlDatabases;
            MSSQLCreateDb.Content = Resource.SqlCreateDb;
            MSSQLUseExistDb.Content = Resource.SqlUseExistDb;
            lblMSSQLAuthDbName.Content = Resource.SQLAuthDbName;

            //MySQL page

            lblMySQLServerName.Content = Resource.SqlServerName;

            MySQLAuthHead.Header = Resource.SqlAuthentication;
            lblMySQLLogin.Content = Resource.SqlLogin;
            lblMySQLPassword.Content = Resource.SqlPassword;

            MySQLDbHead.Header = Resource.SqlDatabases;
            MySQLCreateDb.Content = Resource.SqlCreateDb;
            MySQLUseExistDb.Content = Resource.SqlUseExistDb;
            lblMySQLAuthDbName.Content = Resource.SQLAuthDbName;

            OracleCreateDb.Content = Resource.SqlCreateDb;
            OracleUseExistDb.Content = Resource.SqlUseExistDb;
            OracleAuthDbHead.Header = Resource.AuthDb;
            lblOracleAuthDSN.Content = Resource.OracleTns;
            lblOracleAuthLogin.Content = Resource.SqlLogin;
            lblOracleAuthPassword.Content = Resource.SqlPassword;

            //Security page
            SecuritySectionTitle.Text = Resource.Security;
            chkGenerateKey.Content = Resource.GenerateKey;
            //Insight Mode Page
            InsightModeSectionTitle.Text = Resource.InsightMode;
            SingleMode.Content = Resource.Single;
            MultiTenantMode.Content = Resource.MultiTenant;
        }

        /// <summary>
        /// These focus handlers keep the model's PasswordChanged flag true only while its password
        /// box has focus. They need the panel's DataContext to be the matching model: the direct
        /// cast throws for another type, and the property write fails on null.
        /// </summary>
        private void MSSQLPasswordGotFocus(object sender, RoutedEventArgs e)
        {
            var dataContext = (Model.SQLSettings.InsightMsSQLSettings) MSSQLPanel.DataContext;
            dataContext.PasswordChanged = true;
        }

        private void MSSQLPasswordLostFocus(object sender, RoutedEventArgs e)
        {
            var dataContext = (Model.SQLSettings.InsightMsSQLSettings) MSSQLPanel.DataContext;
            dataContext.PasswordChanged = false;
        }

        /// <summary>
        /// Same flag handling for the MySQL password box and model.
        /// </summary>
        private void MySQLPasswordGotFocus(object sender, RoutedEventArgs e)
        {
            var dataContext = (Model.SQLSettings.InsightMySQLSettings) MySQLPanel.DataContext;
            dataContext.PasswordChanged = true;
        }

        private void MySQLPasswordLostFocus(object sender, RoutedEventArgs e)
        {
            var dataContext = (Model.SQLSettings.InsightMySQLSettings) MySQLPanel.DataContext;
            dataContext.PasswordChanged = false;
        }

        /// <summary>
        /// Same flag handling for the Oracle password box and model.
        /// </summary>
        private void OracleAuthPasswordGotFocus(object sender, RoutedEventArgs e)
        {
            var dataContext = (Model.SQLSettings.InsightOracleSettings) OraclePanel.DataContext;
            dataContext.PasswordChanged = true;
        }

        private void OracleAuthPasswordLostFocus(object sender, RoutedEventArgs e)
        {
            var dataContext = (Model.SQLSettings.InsightOracleSettings) OraclePanel.DataContext;
            dataContext.PasswordChanged = false;
        }
    }
}
