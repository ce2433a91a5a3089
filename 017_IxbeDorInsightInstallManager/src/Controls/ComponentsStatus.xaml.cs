/*
 * Fills this status panel's captions from localized resources when it is constructed. When
 * InitializeDataContext is called, it binds the panel's sections to the shared InstallationModel
 * singleton and shows only the database grid that matches the chosen connection type. Construction
 * must come before InitializeDataContext. The captions are set once, but the bindings can be
 * re-applied by calling InitializeDataContext again after the model changes.
 */
using System.Diagnostics;
using log4net;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Resources;

namespace Ixbedor.Insight.InstallManager.Controls
{
    /// <summary>
    /// Interaction logic for ComponentsStatus.xaml
    /// </summary>
    public partial class ComponentsStatus
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(InsightPresenter));
        /// <summary>
        /// Shared singleton. The bindings set in InitializeDataContext hold its current
        /// sub-objects, so replacing DBSetting or WebDirectoryContext later needs another
        /// InitializeDataContext call.
        /// </summary>
        private readonly Model.InstallationModel _model = Model.InstallationModel.Instance;
        public ComponentsStatus()
        {
            _logger.Debug("Start initialization");
            InitializeComponent();
            // Runs after InitializeComponent because the named text elements exist only once the
            // XAML has been loaded.
            SetLabelText();
        }

        private void SetLabelText()
        {
            _logger.Debug("SetLabelText");
            txtTitle.Text = Resource.InstallationDetails;
            authDBSettings.Header = Resource.AuthDbSettings;
            lblConnectionType.Text = Resource.ConnectionType;
            lblUseExistingDB.Text = Resource.UseExistDb;
            // The MS SQL and MySQL grids share one resource per caption through chained
            // assignment, since only one of them is shown at a time.
            lblMsSQLServerName.Text = 
                lblMySQLServerName.Text = Resource.SqlServerName;
            lblMsSQLAuthDBName.Text =
                lblMySQLAuthDBName.Text = Resource.DbName;
            lblMsSQLAuthDBUser.Text =
                lblMySQLAuthDBUser.Text = Resource.SqlLogin;
            lblOracleAuthTNS.Text = Resource.OracleTns;
            lblOracleAuthUser.Text = Resource.OracleUser;
            iisSettings.Header = Resource.IisSettings;
            lblUseSSL.Text = "Use SSL connection";
            lblPort.Text = Resource.WebPort;
            lblAppPoolName.Text = Resource.AppPoolName;
            lblWebSiteName.Text = Resource.WebSiteName;
            securitySettings.Header = Resource.Security;
            lblGenerateKey.Text = Resource.GenerateKey;
            modeSettings.Header = Resource.InsightMode;
            lblInsightMode.Text = Resource.MultiTenant;
        }

        private void InitializeSqlPanels()
        {
            switch (_model.ConnectionType)
            {
                case SQLTypeEnum.SQLServerTypes.MySQL:
                    gridMSSQL.Visibility = System.Windows.Visibility.Collapsed;
                    gridMySQL.Visibility = System.Windows.Visibility.Visible;
                    gridOracle.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case SQLTypeEnum.SQLServerTypes.Oracle:
                    gridMSSQL.Visibility = System.Windows.Visibility.Collapsed;
                    gridMySQL.Visibility = System.Windows.Visibility.Collapsed;
                    gridOracle.Visibility = System.Windows.Visibility.Visible;
                    break;
                case SQLTypeEnum.SQLServerTypes.MSSQL:
                // An MSSQL value or any unlisted connection type shows the MS SQL grid, so exactly
                // one of the three grids is visible after each call.
                default:
                    gridMSSQL.Visibility = System.Windows.Visibility.Visible;
                    gridMySQL.Visibility = System.Windows.Visibility.Collapsed;
                    gridOracle.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }

        public void InitializeDataContext()
        {
            _logger.Debug("InitializeDataContext");
            pnlCommon.DataContext = _model;
            editUseExistingDB.DataContext = _model.DBSetting;
            // The as casts yield null for every class except the actual settings type, so only the
            // matching grid gets a data context. For example, with MySQL settings, gridMSSQL and
            // gridOracle both get null.
            gridMSSQL.DataContext = _model.DBSetting as Model.SQLSettings.InsightMsSQLSettings;
            gridMySQL.DataContext = _model.DBSetting as Model.SQLSettings.InsightMySQLSettings;
            gridOracle.DataContext = _model.DBSetting as Model.SQLSettings.InsightOracleSettings;
            // Clearing first makes WPF see a change even when WebDirectoryContext is the same
            // object as before, so its bindings read the values again.
            gridWebSettings.DataContext = null;
            gridWebSettings.DataContext = _model.WebDirectoryContext;
            // Visibility is set last and comes from the model's ConnectionType, which is read
            // separately from the DBSetting type used for the casts above.
            InitializeSqlPanels();
        }
    }
}
