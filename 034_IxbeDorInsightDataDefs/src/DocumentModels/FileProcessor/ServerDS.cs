using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    /// <summary>
    /// An FTP/SFTP server file tasks download from: address, login and transfer settings. The
    /// password is kept encrypted in the stored document.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "FileProviderDownloaderServer", DocumentBuilder = typeof(ServerBuilder))]
    public class ServerDS : DocumentBase
    {
        private string _password;

        [DataMember]
        public ServerType ServerType { get; set; }

        [DataMember]
        public string Host { get; set; }

        /// <summary>
        /// 0 means the default port of the server type.
        /// </summary>
        [DataMember]
        public int Port { get; set; }

        /// <summary>
        /// Port, or the default one of the server type (SFTP 22, FTP with implicit SSL 990,
        /// FTP 21) when none is set.
        /// </summary>
        [XmlIgnore]
        public int EffectivePort
        {
            get
            {
                if (Port > 0)
                {
                    return Port;
                }
                if (ServerType == ServerType.SFtp)
                {
                    return 22;
                }
                return EnableSsl && SslType == SslType.Implicit ? 990 : 21;
            }
        }

        /// <summary>
        /// Folder on the server the files are read from.
        /// </summary>
        [DataMember]
        public string Folder { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember, XmlIgnore]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Written under the element name Password, so the saved XML holds only the CryptoManager
        /// form.
        /// </summary>
        [XmlElement(ElementName = "Password")]
        public string CryptedPassword
        {
            get { return CryptoManager.Crypt(_password); }
            set { _password = CryptoManager.Decrypt(value); }
        }

        /// <summary>
        /// The user typed a new password (otherwise a blank one keeps the stored one).
        /// </summary>
        [DataMember]
        public bool IsNewPassword { get; set; }

        /// <summary>
        /// Pass phrase of the SSH key, encrypted with CryptoManager.
        /// </summary>
        [DataMember]
        public string CryptedPassPhrase { get; set; }

        /// <summary>
        /// Key file for SFTP.
        /// </summary>
        [DataMember]
        public string SecretKeyringPath { get; set; }

        [DataMember]
        public bool PassiveMode { get; set; }

        [DataMember]
        public bool EnableSsl { get; set; }

        [DataMember]
        public SslType SslType { get; set; }

        [DataMember]
        public TransferType TransferType { get; set; }

        public string GetDecryptedPassword()
        {
            return _password;
        }
    }
}
