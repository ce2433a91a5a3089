/*
 * Abstract base for the per-database connection settings. It holds the fields common to all of
 * them: name, connection type, reuse of an existing database, the admin database name, an
 * additional string and connection info. Each setter stores the value and then raises this class's
 * PropertyChanged. Each derived class declares its own PropertyChanged event and forwards this one
 * into it, so two separate events exist. Code that subscribes through an
 * InsightBaseSQLSettings-typed reference gets only the base-class notifications, not those for
 * properties declared in derived classes.
 */
namespace Ixbedor.Insight.InstallManager.Model.SQLSettings
{
    using System.ComponentModel;

    using IxbeDor.Insight.DataDefs;

    public abstract class InsightBaseSQLSettings : INotifyPropertyChanged
    {
        private string _name;
        private bool _useExistingDb;
        private string _authDbName;
        private IDocumentStorage _authConnectionInfo;
        /// <summary>
        /// This is a per-instance field. Each derived constructor sets it to its own server type.
        /// </summary>
        private SQLTypeEnum.SQLServerTypes _connectionType;
        private string _additionalString;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public SQLTypeEnum.SQLServerTypes ConnectionType
        {
            get => _connectionType;
            set
            {
                _connectionType = value;
                OnPropertyChanged("ConnectionType");
            }
        }

        public bool UseExistingDB
        {
            get => _useExistingDb;
            set
            {
                _useExistingDb = value;
                OnPropertyChanged("UseExistingDB");
            }
        }

        /// <summary>
        /// It is virtual so that derived classes can also raise the notification on their own
        /// event. The MS SQL and MySQL settings override it; the Oracle settings reach it through
        /// AuthTNS.
        /// </summary>
        public virtual string AuthDBName
        {
            get => _authDbName;
            set
            {
                _authDbName = value;
                OnPropertyChanged("AuthDBName");
            }
        }

        public virtual string AdditionalString
        {
            get => _additionalString;
            set
            {
                _additionalString = value;
                OnPropertyChanged("AdditionalString");
            }
        }

        public IDocumentStorage AuthConnectionInfo
        {
            get => _authConnectionInfo;
            set
            {
                _authConnectionInfo = value;
                OnPropertyChanged(nameof(AuthConnectionInfo));
            }
        }

        /// <summary>
        /// Raises only this class's event; each derived class forwards it to its own event, so
        /// subscribers to that event see Name, ConnectionType, UseExistingDB or AuthConnectionInfo
        /// changes too.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
           (this.PropertyChanged)?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Derived classes hide this event with their own PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
