using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
	/// <summary>
	/// Class describes parameters of mail server through which messages are sent.
	/// </summary>
	[DataContract]
	[DocumentSerialization(DocumentSerializationEngine.Xml, Category = "EMailNotificationsSettings")]
	public class EMailNotificationsSettings : InsightObject
	{
		#region Private Data
		/// <summary>
		/// DNS or IP address of the host with mail server.
		/// </summary>
		string _mailServerAddress = String.Empty;
		/// <summary>
		/// Port number for SMTP mail subsystem of the mail server.
		/// </summary>
		int _mailServerPort = 25;
		/// <summary>
		/// False by default, so a new instance starts with SMTP authentication off.
		/// </summary>
		private bool _useAutentification;
		/// <summary>
		/// User to impersonate while sending mail.
		/// </summary>
		string _user = String.Empty;
		/// <summary>
		/// Password of the User to impersonate while sending mail.
		/// </summary>
		string _password = String.Empty;
		/// <summary>
		/// eMail of Insight admin.
		/// </summary>
		string _adminEmail = String.Empty;
        /// <summary>
        /// eMail address for license notifications.
        /// </summary>
	    string _licenseNotificationEmail;
		/// <summary>
		/// Whether to sent EMail On Alert Message
		/// </summary>
		private bool _sentEMailOnAlertMessage;
		/// <summary>
		/// ViewerPath.
		/// </summary>
		private string _viewerUrl = String.Empty;
		/// <summary>
		/// Whether to Use SSL.
		/// </summary>
		private bool _enableSsl;
		#endregion
		/// <summary>
		/// Initialize class instance.
		/// </summary>
		public EMailNotificationsSettings() { }

		#region Public Properties
		/// <summary>
		/// Get or set DNS address or IP of the host where mail server is hosted.
		/// </summary>
		[DataMember]
		public string MailServerAddress
		{
			get
			{
				// This can return null although the field starts as String.Empty, because
				// deserialization skips that initializer; the same holds for the other string
				// settings, and LicenseNotificationEmail is null even on a new instance.
				return _mailServerAddress;
			}
			set
			{
				_mailServerAddress = value;
			}
		}
		/// <summary>
		/// Get or set port number for SMTP mail subsystem of the mail server.
		/// </summary>
		[DataMember]
		public int MailServerPort
		{
			get
			{
				// This returns 25 for an instance built with new. DataContractSerializer does not
				// run field initializers, so a deserialized instance whose message omits this
				// member returns 0.
				return _mailServerPort;
			}
			set
			{
				// Any int is stored as given; no port range is enforced.
				_mailServerPort = value;
			}
		}
		/// <summary>
		/// Indicates whether authentication for sending messages through SMTP is required.
		/// </summary>
		[DataMember]
		public bool UseAutentification
		{
			get
			{
				return _useAutentification;
			}
			set
			{
				// Only the flag changes here; User and Password keep their values when
				// authentication is switched off.
				_useAutentification = value;
			}
		}
		/// <summary>
		/// Get or set user name to impersonate while sending mail.
		/// </summary>
		[DataMember]
		public string User
		{
			get
			{
				return _user;
			}
			set
			{
				_user = value;
			}
		}
		/// <summary>
		/// Get or set user password to impersonate while sending mail.
		/// </summary>
		[DataMember]
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
			}
		}
		/// <summary>
		/// Gets or sets the Insight admin eMail address.
		/// </summary>
		[DataMember]
		public string AdminEmail
		{
			get
			{
				return _adminEmail;
			}
			set
			{
				_adminEmail = value;
			}
		}

        /// <summary>
        /// Gets or sets the eMail address for license notifications.
        /// </summary>
        [DataMember]
        public string LicenseNotificationEmail { get => _licenseNotificationEmail; set => _licenseNotificationEmail = value;}

	    /// <summary>
		/// Indicates whether to sent eMail if alert message has occured.
		/// </summary>
		[DataMember]
		public bool SentEMailOnAlertMessage
		{
			get
			{
				return _sentEMailOnAlertMessage;
			}
			set
			{
				_sentEMailOnAlertMessage = value;
			}
		}
		/// <summary>
		/// Gets or sets the viewer URL.
		/// </summary>
		[DataMember]
		public string ViewerUrl
		{
			get
			{
				return _viewerUrl;
			}
			set
			{
				_viewerUrl = value;
			}
		}
		/// <summary>
		/// Indicates whether to use secured SSL connection to send the Alert Mail.
		/// </summary>
		[DataMember]
		public bool EnableSsl
		{
			get
			{
				return _enableSsl;
			}
			set
			{
				_enableSsl = value;
			}
		}

		/// <summary>
		/// The stored password (decrypted), kept when the settings come back without Password.
		/// </summary>
		string _rawPassword;

		/// <summary>
		/// The password mail is sent with: Password when one was typed, else the stored one.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public string RawPassword
		{
			get
			{
				return string.IsNullOrEmpty(_password) ? _rawPassword : _password;
			}
			set
			{
				_rawPassword = value;
			}
		}

		/// <summary>
		/// The stored form of the password (CryptoManager); only this form is written to the
		/// saved document.
		/// </summary>
		[IgnoreDataMember]
		public string CryptedPassword
		{
			get
			{
				return CryptoManager.Crypt(RawPassword);
			}
			set
			{
				_rawPassword = CryptoManager.Decrypt(value);
			}
		}
		#endregion

	}
}
