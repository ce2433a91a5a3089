/*
 * Holds the IIS and web settings the installer collects: site, application pool, ports, SSL,
 * remote WCF host, administrator password and views. It validates them through IDataErrorInfo,
 * where the indexer passes a property name to IsValid, which uses Validator for names and password
 * strength. A few setters raise PropertyChanged, and some plain properties raise nothing. The
 * order of calls matters: DefaultAppPool is only assigned when IISVersion is set, so IISVersion
 * has to be set before SetInsightWebSettings or before a pool name is chosen.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public class WebDirContext : IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// The doubled braces are escapes that string.Format turns into single "{}". Single braces
        /// would be read as a format item and make Format throw.
        /// </summary>
        private const string InvalidName = "{0} is invalid. Using of special symbols \"~!@# $%^&*()_+=,:;\"[]{{}}'\\|<>?/\" is not allowed.";
        /// <summary>
        /// Returned when EnforcePasswordPolicy is on and Validator.IsPasswordStrength fails.
        /// </summary>
        private const string pStrengthMessage = "Passwords must have at least 8 characters and contain: letters, numbers and symbols";
        private const string pEmptyMessage = "Password can't be empty";
        private const string pMatchMessage = "The confirm password must match";

        /// <summary>
        /// IIS major versions (the registry's InetStp MajorVersion): 7 (7.x, set up through
        /// aspnet_regiis), 8 (8.x, set up through DISM) and 10.
        /// </summary>
        public const int IIS_VERSION_7_32 = 7;
        public const int IIS_VERSION_7_64 = 8;
        public const int IIS_VERSION_10 = 10;

        #region Constructors (1) 

        /// <summary>
        /// WebSiteName starts as the default site. ApplicationPoolName stays null until IISVersion
        /// or SetInsightWebSettings assigns it.
        /// </summary>
        public WebDirContext()
        {
            DefaultSiteName = "Default Web Site";
            WebSiteName = DefaultSiteName;
            _views = new ObservableCollection<ViewDefinition>();
        }

        #endregion Constructors 

        #region Properties (20) 

        public ObservableCollection<ViewDefinition> Views
        {
            get => _views;
            set
            {
                _views = value;
                OnPropertyChanged("Views");
            }
        }

        public List<WebSiteDefinition> AvailableSites { get; set; }

        /// <summary>
        /// Copies DefaultAppPool and DefaultSiteName into the pool and site names. DefaultAppPool
        /// is only set by the IISVersion setter, so calling this first leaves ApplicationPoolName
        /// null. Neither assignment raises PropertyChanged.
        /// </summary>
        public void SetInsightWebSettings(bool isAppPoolSupport)
        {
            ApplicationPoolName = DefaultAppPool;
            WebSiteName = DefaultSiteName;
        }

        public string ComputerName { get; set; }

        /// <summary>
        /// Example: ComputerName "host" with the default Port 80 gives "host:80". A null
        /// ComputerName gives ":80".
        /// </summary>
        public string FullComputerName { get { return ComputerName + ":" + Port; } }

        public string ApplicationPoolName { get; set; }

        public string WebSiteName { get; set; }

        public int Port
        {
            get => _port;
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        public bool UseSSL
        {
            get => _useSSL;
            set
            {
                _useSSL = value;
                OnPropertyChanged("UseSSL");
            }
        }

        public string RemoteWcfHost
        {
            get => _remoteWcfHost;
            set
            {
                _remoteWcfHost = value;
                OnPropertyChanged("RemoteWcfHost");
            }
        }

        public int RemoteWcfPort
        {
            get => _remoteWcfPort;
            set
            {
                _remoteWcfPort = value;
                OnPropertyChanged("RemoteWcfPort");
            }
        }

        public bool RemoteWcfUseSSL
        {
            get => _remoteWcfUseSSL;
            set
            {
                _remoteWcfUseSSL = value;
                OnPropertyChanged("RemoteWcfUseSSL");
            }
        }

        public bool UseRemoteWcf
        {
            get => _useRemoteWcf;
            set
            {
                _useRemoteWcf = value;
                OnPropertyChanged("UseRemoteWcf");
            }
        }

        /// <summary>
        /// The setter also raises AdministratorPassword2, so whatever re-validates on notifications
        /// rechecks the confirmation whenever the first password changes.
        /// </summary>
        public string AdministratorPassword
        {
            get => _administratorPassword;
            set
            {
                _administratorPassword = value;
                OnPropertyChanged("AdministratorPassword");
                OnPropertyChanged("AdministratorPassword2");
            }
        }

        public string AdministratorPassword2
        {
            get => _administratorPassword2;
            set
            {
                _administratorPassword2 = value;
                OnPropertyChanged("AdministratorPassword2");
            }
        }

        public bool EnforcePasswordPolicy
        {
            get => _enforcePasswordPolicy;
            set
            {
                _enforcePasswordPolicy = value;
                OnPropertyChanged("EnforcePasswordPolicy");
            }
        }

        public bool CreateAppPool { get; set; }

        public bool CreateWebSite { get; set; }

        public string WindowsFolder { get => _windowsFolder; set => _windowsFolder = value; }

        /// <summary>
        /// Any value sets DefaultAppPool to "ASP.NET v4.0" and overwrites ApplicationPoolName with
        /// it, so a pool name entered earlier is lost. No notification is raised.
        /// </summary>
        public int IISVersion
        {
            get => _iisVersion;
            set
            {
                _iisVersion = value;
                this.DefaultAppPool = "ASP.NET v4.0";
                this.ApplicationPoolName = this.DefaultAppPool;
                return;
            }
        }

        public string IISAuthType { get => _iisAuthType; set => _iisAuthType = value; }

        public string DefaultAppPool { get; set; }

        public string DefaultSiteName { get; set; }

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the message for the named property, or null when it is valid or has no rule.
        /// </summary>
        public string this[string propertyName] => IsValid(propertyName);

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Properties 

        #region Methods (2) 

        // Private Methods (2) 

        private string IsValid(string propertyName)
        {
            // ApplicationPoolName and WebSiteName are checked only when non-null, because
            // Validator.IsNameValid calls Trim on its argument.
            switch (propertyName)
            {
                case "ApplicationPoolName":
                    if (ApplicationPoolName != null && !Validator.IsNameValid(ApplicationPoolName))
                    {
                        return string.Format(InvalidName, "Application Pool Name");
                    }
                    break;
                case "WebSiteName":
                    if (WebSiteName != null && !Validator.IsNameValid(WebSiteName))
                    {
                        return string.Format(InvalidName, "Web Site Name");
                    }
                    break;
                // Assumes AdministratorPassword is non-null; it starts as an empty string. An
                // empty value gives the empty message first. "abc" with the policy on gives the
                // strength message, because it is shorter than 8 characters.
                case "AdministratorPassword":
                    if (AdministratorPassword.Length == 0)
                    {
                        return pEmptyMessage ;
                    }
                    if (EnforcePasswordPolicy && (!Validator.IsPasswordStrength(AdministratorPassword)))
                    {
                        return pStrengthMessage;
                    }
                    break;
                case "AdministratorPassword2":
                    // This is an exact, case-sensitive comparison. Both values start empty, so
                    // they match until one is changed.
                    if (AdministratorPassword != AdministratorPassword2)
                    {
                        return pMatchMessage;
                    }
                    break;
            }
            return null;
        }

        private void OnPropertyChanged(string propertyName)
        {
            (this.PropertyChanged)?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ObservableCollection<ViewDefinition> _views;
        /// <summary>
        /// Both ports default to 80.
        /// </summary>
        private int _port = 80;
        private string _windowsFolder = string.Empty;
        private int _iisVersion;
        private string _iisAuthType = string.Empty;
        private string _remoteWcfHost = string.Empty;
        private int _remoteWcfPort = 80;
        private bool _useSSL;
        private bool _useRemoteWcf;
        private bool _remoteWcfUseSSL;
        private string _administratorPassword = string.Empty;
        private string _administratorPassword2 = string.Empty;
        private bool _enforcePasswordPolicy;

        #endregion Methods 
    }
}
