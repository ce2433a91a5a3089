/*
 * Holds the MySQL connection settings and validates them through IDataErrorInfo, in the same way
 * as the MS SQL settings but without IsInit or an authentication switch. Base notifications are
 * forwarded into this class's own PropertyChanged by the constructor. Password reads return a
 * mask, and InitialPassword returns the stored value. The admin database name must also contain no
 * dot.
 */
namespace Ixbedor.Insight.InstallManager.Model.SQLSettings
{
    using System.ComponentModel;

    public class InsightMySQLSettings : InsightBaseSQLSettings, IDataErrorInfo, INotifyPropertyChanged
    {
        private string _serverName;
        private string _password;
        private bool _passwordChanged;
        private const string IsRequired = "{0} is required.";
        /// <summary>
        /// The message fills in the display name, giving "Administration Database Name is invalid.
        /// The using the "." symbol is prohibited."
        /// </summary>
        private const string CanotHaveDot = "{0} is invalid. The using the \".\" symbol is prohibited.";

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
        /// Subscribers to this class's event receive AuthDBName twice: once forwarded from the base
        /// setter and once from the call below.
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
        /// A plain auto-property, so setting it raises no notification.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// With a stored password this returns eight asterisks. It returns "" once PasswordChanged
        /// is true or when nothing is stored.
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
        /// The setter raises "Password" so that a bound field refreshes its masked value.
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
        /// Forwarding is attached first; the two base assignments that follow are passed on through
        /// it.
        /// </summary>
        public InsightMySQLSettings()
        {
            base.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
            this.UseExistingDB = true;
            this.ConnectionType = SQLTypeEnum.SQLServerTypes.MySQL;
        }

        #endregion Constructors 

        #region Methods (5) 

        // Public Methods (3) 

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// The property name picks one case in IsValid; unknown names return null.
        /// </summary>
        public string this[string propertyName] => IsValid(propertyName);

        /// <summary>
        /// This event hides the base event and carries both sets of notifications.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        // Private Methods (2) 

        private string IsValid(string propertyName)
        {
            // Null values pass every check, so only a value cleared to empty or whitespace is
            // flagged.
            switch (propertyName)
            {
                case "ServerName":
                    if (ServerName != null && string.IsNullOrWhiteSpace(ServerName))
                    {
                        return string.Format(IsRequired, "Server Name");
                    }
                    break;
                case "User":
                    if (User != null && string.IsNullOrWhiteSpace(User))
                    {
                        return string.Format(IsRequired, "Login");
                    }
                    break;
                case "Password":
                    if (InitialPassword != null && string.IsNullOrWhiteSpace(InitialPassword))
                    {
                        return string.Format(IsRequired, "Password");
                    }
                    break;
                // The required check runs first, so "  " gives the required message.
                // "insight.auth" passes it and then fails the dot check.
                case "AuthDBName":
                    if (AuthDBName != null && string.IsNullOrWhiteSpace(AuthDBName))
                    {
                        return string.Format(IsRequired, "Administration Database Name");
                    }
                    if (AuthDBName != null && !Validator.IsDBNameValid(AuthDBName))
                    {
                        return string.Format(CanotHaveDot, "Administration Database Name");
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
