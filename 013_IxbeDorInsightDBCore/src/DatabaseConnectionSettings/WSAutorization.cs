/*
 * Credentials for a web-service connection: a login, a password, an authorization type and a
 * certificate string. In XML the password is written only through CryptedPassword under the
 * attribute name Password; the plain Password property is skipped by XML and JSON but is still a
 * data member.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
	/// <summary>
	/// Summary description for WSAutorization.
	/// </summary>
	[Serializable,DataContract]
	public class WSAutorization
	{
        private EAutorizationType _autorizationType;
        private string _login;
        private string _password;
        private string _certificate;

		public WSAutorization(string login, string password)
		{
			_login = login;
			_password = password;
			// This constructor sets the type to Login; the parameterless one leaves the enum at
			// its default value.
			_autorizationType = EAutorizationType.Login;
		}

		public WSAutorization()
		{
		}
        [XmlAttribute, DataMember]
        public string Login
        {
            get{ return _login; }
            set{ _login = value;}
        }
        [XmlIgnore, JsonIgnore, DataMember]
        public string Password
        {
            get{ return _password; }
            set{ _password = value; }
        }
        [XmlAttribute("Password"), DataMember]
        public string CryptedPassword
        {
            // Each get passes the stored plain value through CryptoManager.Crypt, and each set
            // stores the result of CryptoManager.Decrypt, so _password holds the plain value.
            get { return CryptoManager.Crypt(_password); }
            set { _password = CryptoManager.Decrypt(value); }
        }
        [XmlAttribute]
        public EAutorizationType AutorizationType
        {
            get{ return _autorizationType; }
            set{ _autorizationType = value;}
        } 
        [XmlAttribute("Sert")]
        public string Certificate
        {
            get{ return _certificate; }
            set{ _certificate = value; }
        }

		public WSAutorization Clone()
		{
			// Copies the plain Password directly, so cloning skips the Crypt and Decrypt calls.
			return new WSAutorization
						{
							Login = Login,
							Password = Password,
							AutorizationType = AutorizationType,
							Certificate = Certificate
						};
		}
	}
   
}
