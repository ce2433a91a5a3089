/*
 * Records a database-connection test step. It keeps the connection information plus the provider
 * name and database type name read from it, and renders them as HTML and as plain text. During
 * serialization the real connection string is swapped for the value from GetSecureString and
 * restored afterwards, through the paired OnSerializing and OnSerialized handlers on the same
 * instance. Equals always returns false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    public class ConnectTodatabaseExecutionArgs : TestExecutionArgs
    {
        private string _connectionType;
        private string _databaseName;
        private ConnectionInformation _info;

        private string _connString;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ConnectTodatabaseExecutionArgs()
        {

        }

        /// <summary>
        /// info must be non-null because it is read at once. ConnectionType and DatabaseName are
        /// copied here, so later changes to Info do not update them.
        /// </summary>
        public ConnectTodatabaseExecutionArgs(ConnectionInformation info, string step, Exception ex,long time)
            : base(step, ex,time)
        {
            _connectionType = info.ProviderName;
            _databaseName = info.DatabaseTypeName;
            _info = info;
        }

        /// <summary>
        /// Runs the full constructor first, then sets IsProgress on top.
        /// </summary>
        public ConnectTodatabaseExecutionArgs(ConnectionInformation info, string step, Exception ex, long time, bool isProgress)
            : this(info, step, ex, time)
        {
            IsProgress = isProgress;
        }

        public override string ToHTMLRepresentation()
        {
            var result = new StringBuilder();
            // In this format, {2} is the "<br>" separator and {5} and {6} are the resource labels.
            // The output has the shape "label = connection<br>Provider=x<br>Database=y<br>".
            result.AppendFormat(
                "{0} = {1}{2}{5}={3}{2}{6}={4}{2}",
                Resource.ConnectionString,
                _info.ToString(true),
                "<br>",
                _connectionType,
                _databaseName,
                Resource.ProviderName, Resource.DatabaseName);
            // Time is treated as ticks, so a value of 10,000,000 shows as 00:00:01.
            result.AppendFormat("{1}={0}{2}",new TimeSpan(Time),Resource.ExecutionTime,"<br>");
            result.Append(base.ToHTMLRepresentation());
            return result.ToString();
        }

        public string ConnectionType
        {
            get
            {
                return _connectionType;
            }
            set
            {
                _connectionType = value;
            }
        }

        public string DatabaseName
        {
            get
            {
                return _databaseName;
            }
            set
            {
                _databaseName = value;
            }
        }


        public ConnectionInformation Info
        {
            get
            {
                return _info;
            }
            set
            {
                _info = value;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public override bool Equals(object obj)
        {
            // Returns false even when compared with itself, so these instances never match in
            // equality lookups, while GetHashCode still comes from the base.
            return false;
        }

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

        public override string ToVisualRepresentation()
        {
            var result = new StringBuilder();
            // Uses the same layout as the HTML form, but with a literal "Connection string" label
            // and newlines instead of "<br>".
            result.AppendFormat(
                "{0} : {1}{2}{5}={3}{2}{6}={4}{2}",
                "Connection string",
                _info.ToString(true),
                Environment.NewLine,
                _connectionType,
                _databaseName,
                Resource.ProviderName, Resource.DatabaseName);
            result.AppendFormat("{2}={0}{1}",new TimeSpan(Time),Environment.NewLine,Resource.ExecutionTime);
            result.Append(base.ToVisualRepresentation());
            return result.ToString();
        }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // Keeps the real string in _connString so OnSerializedMethod can put it back; the
            // serialized form holds only the secure string. Info must be non-null here.
            _connString = Info.ConnectionString;
            Info.ConnectionString = Info.GetSecureString();
        }

        [OnSerialized]
        internal void OnSerializedMethod(StreamingContext context)
        {
            // Restores the string saved before serialization, so the live object keeps its working
            // connection string.
            Info.ConnectionString = _connString;
        }
    }
}
