/*
 * Holds the installer's shared state in one object, reached through the static Instance because
 * the constructor is private. The constructor seeds the defaults: an MS SQL connection type with a
 * matching InsightMsSQLSettings, fresh step statuses, feature flags, web-directory settings, an
 * empty error list, and a login preset to Administrator. A few properties raise PropertyChanged
 * when set, and the rest are plain properties. Several values sit in static fields, so they belong
 * to the class; with the single instance this is the same state.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.CompilerServices;
    using IxbeDor.Insight.Common;
    using Ixbedor.Insight.InstallManager.Model.SQLSettings;

    public class InstallationModel : INotifyPropertyChanged
    {
        public bool UpdateAllProjects { get; set; } = false;
        /// <summary>
        /// The value is kept in a static field. Setting it does not change DBSetting or
        /// ConnectionType.
        /// </summary>
        public SQLTypeEnum.SQLProviderTypes ProviderType
        {
            get => _providerType;
            set
            {
                _providerType = value;
                OnPropertyChanged(nameof(ProviderType));
            }
        }

        public bool Is64Bit { get; set; }

        public LoginStatus LoginStatus { get; set; }

        public SQLTypeEnum.SQLServerTypes ConnectionType
        {
            get => _connectionType;
            set
            {
                _connectionType = value;
                OnPropertyChanged(nameof(ConnectionType));
            }
        }

        public bool CustomKey
        {
            get => _customKey;
            set
            {
                _customKey = value;
                OnPropertyChanged("CustomKey");
            }
        }

        /// <summary>
        /// This path is computed on every read. It is only non-null while CustomKey is true, and
        /// then points to CSEncrypt.key under the root returned by
        /// SettingsManager.GetFileRootDirectory.
        /// </summary>
        public string KeyFilePath
        {
            get
            {
                if (_customKey) return Path.Combine(SettingsManager.GetFileRootDirectory(), "CSEncrypt.key");
                else return null;
            }
        }

        public bool MultiTenant
        {
            get => _multiTenant;
            set
            {
                _multiTenant = value;
                OnPropertyChanged("MultiTenant");
            }
        }

        public InsightBaseSQLSettings DBSetting
        {
            get => _dbSettings;
            set
            {
                _dbSettings = value;
                OnPropertyChanged(nameof(DBSetting));
            }
        }

        public WebDirContext WebDirectoryContext { get; set; }

        public string ApplicationDirectory { get; set; }

        public string InstallDirectory { get; set; }

        public string ProductCode { get; set; }

        // default
        private static string _isReportHtmlOnly = "0";
        /// <summary>
        /// The static initializer "0" runs before Instance is built, because static initializers
        /// run in the order they appear. The constructor does not change this value.
        /// </summary>
        public string IsReportHtmlOnly
        {
            get => _isReportHtmlOnly;
            set => _isReportHtmlOnly = value;
        }

        public InstalledFeatures Features { get; set; }

        public InstallStatus Status { get; set; }

        public string AppVersion { get; set; }

        /// <summary>
        /// This property shares its name with the InstallStatus class. Inside this class the bare
        /// name in an expression resolves to the property, which is why the constructor qualifies
        /// the type fully.
        /// </summary>
        public InstallStatus.ApplicationStatusesEnum InstallStatus { get; set; }

        public UpdateStatus.StatusEnum UpdateStatus { get; set; }

        public string UpdateFilePath { get; set; } = string.Empty;

        /// <summary>
        /// It is only assigned in the constructor. The names it returns are fixed.
        /// </summary>
        public VirtualDirectories VirtualDirs { get; private set; }

        public List<ErrorStorage> Errors { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAutomaticMode { get; set; }
        public bool IsFileSettings { get; set; }
        public string FileSettingsPath { get; set; }
        public string InstallationType { get; set; }


        /// <summary>
        /// This is the only instance, since the constructor is private. It is created when the
        /// class's static fields are initialized.
        /// </summary>
        public static readonly InstallationModel Instance = new InstallationModel();

        private static SQLTypeEnum.SQLServerTypes _connectionType;
        private static SQLTypeEnum.SQLProviderTypes _providerType;

        private static InsightBaseSQLSettings _dbSettings;
        /// <summary>
        /// The setters that raise PropertyChanged run while no handler is attached yet, so they
        /// only store values here.
        /// </summary>
        private InstallationModel()
        {
            ConnectionType = SQLTypeEnum.SQLServerTypes.MSSQL;
            // The default settings object matches ConnectionType MSSQL set above. Replacing
            // DBSetting with another subclass does not update ConnectionType.
            DBSetting = new InsightMsSQLSettings();
            // The version is read once, at construction.
            AppVersion = BAMConfiguration.GetCurrentVersion();
            WebDirectoryContext = new WebDirContext();
            Features = new InstalledFeatures();
            Status = new InstallStatus();
            VirtualDirs = new VirtualDirectories();
            Errors = new List<ErrorStorage>();
            LoginStatus = new LoginStatus
            {
                Error = new ErrorStorage(),
                Login = "Administrator",
            };
            // The namespace-qualified name is needed because InstallStatus alone would bind to the
            // enum-typed property declared above.
            InstallStatus = Ixbedor.Insight.InstallManager.Model.InstallStatus.ApplicationStatusesEnum.NOT_PROCESSED;
            InstallationType = "Full";
            IsAutomaticMode = false;
            IsFileSettings = false;
            CustomKey = false;
            MultiTenant = false;
        }

        private void OnPropertyChanged(string propertyName)
        {
            (this.PropertyChanged)?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Static initializers run in textual order, so this one and the next run after the
        /// constructor called from Instance. Their values replace whatever the constructor assigned
        /// to CustomKey and MultiTenant.
        /// </summary>
        private static bool _customKey = false;
        private static bool _multiTenant = false;
    }
}
