/*
 * Defines a web service document holding a request URL, request and data types, basic or Windows
 * authentication settings, and a flag that keeps these settings on import. Data-contract
 * serialization carries the plain Password. XML serialization skips Password and instead writes an
 * element named Password through CryptedPassword, which runs the value through CryptoManager when
 * it is written and read.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DBCore;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "WebService", DocumentBuilder = typeof(WebServiceDocumentBuilder))]
    public class WebServiceDocument : DocumentBase, IPreserveOnImport
    {
        /// <summary>
        /// The override only forwards to the base property, but XmlIgnore here keeps Name out of
        /// XML while it stays in the data contract.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        [DisplayName("Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        [DataMember]
        [DisplayName("Url")]
        [UnTranslatable]
        public string RequestUrl
        {
            get;
            set;
        }

        [DataMember]
        [DisplayName("Use basic authentication")]
        [DefaultValue(false)]
        public bool UseBasicAuth
        {
            get;
            set;
        }

        [DataMember]        
        [DisplayName("Username")]
        public string Username
        {
            get;
            set;
        }

        /// <summary>
        /// The two fields are independent. Password reads and writes only _clientPassword, and
        /// CryptedPassword reads and writes only _password, so a value set through one property is
        /// not seen through the other.
        /// </summary>
        string _password = null;
        string _clientPassword = null;

        [DataMember]
        [DisplayName("Password")]
        [XmlIgnore]
        public string Password
        {
            get
            {
                return _clientPassword;
            }
            set
            {
                _clientPassword = value;
            }
        }

        /// <summary>
        /// This property has no DataMember, so it takes part only in XML. The getter encrypts
        /// _password, and the setter decrypts the stored element back into _password.
        /// </summary>
        [XmlElement(ElementName = "Password")]
        public string CryptedPassword
        {
            get
            {
                return CryptoManager.Crypt(_password);
            }
            set
            {
                _password = CryptoManager.Decrypt(value);
            }
        }

        /// <summary>
        /// DefaultValue only tells serializers and designers which value counts as the default. It
        /// does not initialize the property, which starts at the enum's zero value.
        /// </summary>
        [DataMember]
        [DisplayName("Request type")]
        [DefaultValue(EWSRequestType.GET)]
        public EWSRequestType RequestType
        {
            get; set;
        }
        [DataMember]
        [DisplayName("Data Type")]
        [DefaultValue(EWSDataType.JSON)]
        public EWSDataType DataType
        {
            get; set;
        }

        [DataMember]
        [DisplayName("Use windows authentication")]
        [DefaultValue(false)]
        public bool UseWindowsAuth
        {
            get; set;
        }


        /// <summary>
        /// If this property is true in the exported document wil be preserved. other settings need to be overridden after import
        /// </summary>
        [DataMember]
        [XmlAttribute]
        [DefaultValue(false)]
        [DisplayName("Preserve on import")]
        [Description("If this property is true in the exported document, remote services settings will be preserved after import. If this property is false, it will be overwritten.")]
        public bool PreserveOnImport { get; set; }
}
}
