/*
 * Provides a lightweight IDbConnection for a web address. Open confirms the address can be read
 * with a single HTTP request and then marks the connection open, while Close only marks it closed.
 * The constructor copies the address and the authorization settings out of the
 * ConnectionInformation.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Security;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;

namespace IxbeDor.Insight.DataBaseManager
{

    public class WSConnection : IDbConnection
    {
        /// <summary>
        /// Assigns the process-wide certificate validation callback, replacing any callback set
        /// earlier. A server certificate is then accepted only when it reports no SSL policy
        /// errors.
        /// </summary>
        static WSConnection()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (Object sender, System.Security.Cryptography.X509Certificates.X509Certificate X509certificate, System.Security.Cryptography.X509Certificates.X509Chain X509chain, SslPolicyErrors errors) =>
            {
                return errors == SslPolicyErrors.None;
            }; // secure channel
        }

        #region Construct

        public WSConnection(ConnectionInformation connectionString)
        {
            _connectionString = connectionString.ConnectionString;
            _autorization = connectionString.AutorizationAdditionObject;
        }

        #endregion // Construct

        #region IDbConnection Members

        public IDbTransaction BeginTransaction()
        {
            throw new NotImplementedException();
        }

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
            _state = ConnectionState.Closed;
        }

        public void ChangeDatabase(string databaseName)
        {
            throw new NotImplementedException();
        }

        public IDbCommand CreateCommand()
        {
            throw new NotImplementedException();
        }

        public void Open()
        {
            // Credentials are attached only for Login authorization. For any other type, or when
            // no authorization object is given, the request is sent without explicit credentials.
            using (WebClient c = new WebClient())
            {
                if (_autorization != null && _autorization.AutorizationType == EAutorizationType.Login)
                {
                    c.Credentials = new NetworkCredential(_autorization.Login, _autorization.Password);
                }
                // The response stream is opened and disposed unread, just to prove the address
                // answers. A failed request throws before the state changes.
                using (Stream s = c.OpenRead(_connectionString))
                {
                }
            }
            _state = ConnectionState.Open;
        }

        public string ConnectionString
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public int ConnectionTimeout
        {
            get { throw new NotImplementedException(); }
        }

        public string Database
        {
            get { throw new NotImplementedException(); }
        }

        public ConnectionState State
        {
            get { return _state; }
        }

        #endregion // IDbConnection Members

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion // IDisposable Members

        #region Private

        private string _connectionString;

        private WSAutorization _autorization;

        /// <summary>
        /// Defaults to ConnectionState.Closed until Open succeeds.
        /// </summary>
        private ConnectionState _state;

        #endregion // Private
    }
}
