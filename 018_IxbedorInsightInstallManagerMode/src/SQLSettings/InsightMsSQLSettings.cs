/*
 * Holds the MS SQL Server connection settings and reports validation messages for each field
 * through IDataErrorInfo. The constructor forwards the base event into this class's
 * PropertyChanged, so one event carries every change. Reading Password returns a mask, while
 * InitialPassword returns the stored value that IsValid checks. IsInit turns off every
 * required-field message, and User and Password are only required while IsSQLAuthorisation is
 * true.
 */
namespace Ixbedor.Insight.InstallManager.Model.SQLSettings
{
    using System.ComponentModel;

    /// <summary>
    /// INotifyPropertyChanged is listed again so that the interface maps to the new PropertyChanged
    /// declared here, not to the base event.
    /// </summary>
    public class InsightMsSQLSettings : InsightBaseSQLSettings, IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// string.Format fills in the field's display name, for example "Server Name is required."
        /// </summary>
        private const string IsRequired = "{0} is required.";

        private string _serverName;

        private string _user;

        private string _password;

        private bool _passwordChanged;

        private PresetConnectionType.PresetConnections _presetConnectionType;

        /// <summary>
        /// While true, IsValid returns null for every field.
        /// </summary>
        public bool IsInit { get; set; }

        public PresetConnectionType.PresetConnections PresetConnectionType
        {
            get { return _presetConnectionType; }
            set
            {
                _presetConnectionType = value;
                OnPropertyChanged("PresetConnectionType");
            }
        }

        public string ServerName
        {
            get => _serverName;
            set
            {
                _serverName = value;
                OnPropertyChanged("ServerName");
            }
        }

        /// <summary>
        /// The base setter raises AuthDBName on the base event, and the constructor forwards it.
        /// This line then raises it again directly, so subscribers to this class's event receive it
        /// twice.
        /// </summary>
        public override string AuthDBName
        {
            get { return base.AuthDBName; }
            set
            {
                base.AuthDBName = value;
                OnPropertyChanged("AuthDBName");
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

        /// <summary>
        /// Defaults to true, so Login and Password are required unless it is switched off.
        /// </summary>
        private bool _isSQLAuthorisation = true;
        public bool IsSQLAuthorisation
        {
            get { return _isSQLAuthorisation; }
            set
            {
                _isSQLAuthorisation = value;
                OnPropertyChanged("IsSQLAuthorisation");
            }
        }

        public string User
        {
            get => _user;
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }

        /// <summary>
        /// Example: with the stored value "secret" and PasswordChanged false, this returns
        /// "********". Once PasswordChanged is true, or if nothing is stored, it returns "". Use
        /// InitialPassword for the real value.
        /// </summary>
        public string Password
        {
            get
            {
                //fake value to verify
                return PasswordChanged || string.IsNullOrEmpty(_password) ? "" : new string('*', 8);
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        // actual password value
        public string InitialPassword
        {
            get { return _password; }
        }

        /// <summary>
        /// The setter raises "Password" rather than its own name, so anything bound to Password
        /// re-reads the masked value.
        /// </summary>
        public bool PasswordChanged
        {
            get => _passwordChanged;
            set
            {
                _passwordChanged = value;
                OnPropertyChanged("Password");
            }
        }

        #region Constructors (1)

        /// <summary>
        /// The forwarding handler swaps the sender for this object. UseExistingDB and
        /// ConnectionType then go through the base setters.
        /// </summary>
        public InsightMsSQLSettings()
        {
            base.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
            this.UseExistingDB = true;
            this.ConnectionType = SQLTypeEnum.SQLServerTypes.MSSQL;
        }

        #endregion Constructors

        #region Methods (5)

        // Public Methods (3)

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the message for the named property, or null when it is valid or not checked.
        /// </summary>
        public string this[string propertyName] => IsValid(propertyName);

        /// <summary>
        /// This event hides the base event. It receives this class's own notifications and every
        /// forwarded base notification.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        // Private Methods (2)

        private string IsValid(string propertyName)
        {
            // Each check fires only for a non-null value that is empty or whitespace. A field that
            // was never set passes, and "  " fails.
            switch (propertyName)
            {
                case "ServerName":
                    if (ServerName != null
                        && string.IsNullOrWhiteSpace(ServerName)
                        && !IsInit)
                    {
                        return string.Format(IsRequired, "Server Name");
                    }
                    break;
                case "User":
                    if(IsSQLAuthorisation 
                        && User != null 
                        && string.IsNullOrWhiteSpace(User)
                        && !IsInit)
                    {
                        return string.Format(IsRequired, "Login");
                    }
                    break;
                case "Password":
                    // The stored value is checked, not the mask. A password set to " " gives
                    // "Password is required."
                    if (IsSQLAuthorisation
                        && InitialPassword != null
                        && string.IsNullOrWhiteSpace(InitialPassword)
                        && !IsInit)
                    {
                        return string.Format(IsRequired, "Password");
                    }
                    break;
                // Unlike the MySQL settings, a dot in the name is not checked here.
                case "AuthDBName":
                    if (AuthDBName != null
                        && string.IsNullOrWhiteSpace(AuthDBName)
                        && !IsInit)
                    {
                        return string.Format(IsRequired, "Database Name");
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
