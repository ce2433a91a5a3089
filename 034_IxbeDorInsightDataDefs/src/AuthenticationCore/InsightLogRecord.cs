using System;
using System.Security.Cryptography;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    public class InsightLogRecord
    {
        private readonly DateTime _datetime;
        /// <summary>
        /// These start empty rather than null, so a record built without setters reads back empty
        /// strings.
        /// </summary>
        private string _event = string.Empty;
        private string _value = string.Empty;
        private string _projectId = string.Empty;
        private string _userName = string.Empty;
        /// <summary>
        /// Known values for Event. Event itself accepts any string.
        /// </summary>
        public struct EventType
        {
            public static string Login = "Login";
            public static string Logout = "Logout";
            public static string OpenView = "OpenView";
            public static string PrintView = "PrintView";
            public static string PrintReport = "PrintReport";
            public static string ExportToExcel = "ExportToExcel";
        }
        //-------------------------------------------------------
        public InsightLogRecord()
        {
            // Stamped once, in local time, when the record is created. The field is readonly, so
            // the time cannot be changed later.
            _datetime = DateTime.Now;
        }
        //-------------------------------------------------------
        public DateTime Datetime
        {
            get { return _datetime; }
        }
        //-------------------------------------------------------
        public string Event
        {
            get { return _event; }
            set { _event = value; }
        }
        //-------------------------------------------------------
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        //-------------------------------------------------------
        public string ProjectId
        {
            get { return _projectId; }
            set { _projectId = value; }
        }
        //-------------------------------------------------------
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        //-------------------------------------------------------
        public User User
        {
            // Write-only. It fills UserName from the user, preferring Name, then Login, then ID.
            // ID is taken even when it is empty.
            set
            {
                if (!String.IsNullOrEmpty(value.Name))
                {
                    UserName = value.Name;
                }
                else if (!String.IsNullOrEmpty(value.Login))
                {
                    UserName = value.Login;
                }
                else
                {
                    UserName = value.ID;
                }
            }
        }
        public EApplicationType ApplicationType { get; set; }
    }
}
