/*
 * Holds the Oracle connection settings and validates them through IDataErrorInfo. AuthTNS is
 * another name for the base AuthDBName, and AuthPassword is masked on read while InitialPassword
 * returns the stored value. The constructor forwards base notifications into this class's own
 * PropertyChanged. Only AuthTNS, AuthUser and AuthPassword are checked, each failing only when
 * non-null and empty or whitespace.
 */
namespace Ixbedor.Insight.InstallManager.Model.SQLSettings
{
    using System.ComponentModel;

    public class InsightOracleSettings : InsightBaseSQLSettings, IDataErrorInfo, INotifyPropertyChanged
    {
        private string _authUser;

        private string _password;

        private bool _passwordChanged;

        private const string IsRequired = "{0} is required.";

        /// <summary>
        /// Static, so every InsightOracleSettings instance shares one provider type. Setting it on
        /// one changes what all of them read.
        /// </summary>
        private static SQLTypeEnum.SQLProviderTypes _providerType;

        public SQLTypeEnum.SQLProviderTypes ProviderType
        {
            get => _providerType;
            set
            {
                _providerType = value;
                OnPropertyChanged("ProviderType");
            }
        }

        /// <summary>
        /// Reads and writes AuthDBName. Setting it raises AuthDBName on the base event, forwarded
        /// here, and then AuthTNS.
        /// </summary>
        public string AuthTNS
        {
            get => AuthDBName;
            set
            {
                AuthDBName = value;
                OnPropertyChanged("AuthTNS");
            }
        }

        public override string AdditionalString
        {
            get { return base.AdditionalString; }
            set
            {
                base.AdditionalString = value;
                OnPropertyChanged("AdditionalString");
            }
        }

        public string AuthUser
        {
            get => _authUser;
            set
            {
                _authUser = value;
                OnPropertyChanged("AuthUser");
            }
        }

        /// <summary>
        /// Returns "" when PasswordChanged is true or nothing is stored, and eight asterisks
        /// otherwise.
        /// </summary>
        public string AuthPassword
        {
            get
            {
                //fake value to verify
                return PasswordChanged || string.IsNullOrEmpty(_password) ? "" : new string('*', 8);
            }
            set
            {
                _password = value;
                OnPropertyChanged("AuthPassword");
            }
        }

        // actual password value
        public string InitialPassword
        {
            get { return _password; }
        }

        /// <summary>
        /// The setter raises "AuthPassword" so that a bound password field re-reads its mask.
        /// </summary>
        public bool PasswordChanged
        {
            get => _passwordChanged;
            set
            {
                _passwordChanged = value;
                OnPropertyChanged("AuthPassword");
            }
        }

        #region Constructors (1) 

        /// <summary>
        /// The forwarding handler is attached before the base setters run. ConnectionType is fixed
        /// to Oracle.
        /// </summary>
        public InsightOracleSettings()
        {
            base.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
            this.UseExistingDB = true;
            this.ConnectionType = SQLTypeEnum.SQLServerTypes.Oracle;
        }

        #endregion Constructors 

        #region Methods (5) 

        // Public Methods (3) 

        public string Error
        {
            get { return null; }
        }

        public string this[string propertyName] => IsValid(propertyName);

        /// <summary>
        /// This event hides the base event and receives the forwarded base notifications.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        // Private Methods (2) 

        private string IsValid(string propertyName)
        {
            switch (propertyName)
            {
                case "AuthTNS":
                    if (AuthTNS != null && string.IsNullOrWhiteSpace(AuthTNS))
                    {
                        return string.Format(IsRequired, "Administration Database TNS");
                    }
                    break;
                case "AuthUser":
                    if (AuthUser != null && string.IsNullOrWhiteSpace(AuthUser))
                    {
                        return string.Format(IsRequired, "Administration Database Login");
                    }
                    break;
                // Checks the stored value rather than the mask, so a stored " " gives the required
                // message.
                case "AuthPassword":
                    if (InitialPassword != null && string.IsNullOrWhiteSpace(InitialPassword))
                    {
                        return string.Format(IsRequired, "Administration Database Password");
                    }
                    break;
            }
            return null;
        }

        private void OnPropertyChanged(string propertyName)
        {
            (this.PropertyChanged)?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Methods
    }
}
