/*
 * Defines a stored user account as a data contract: login, e-mail, password, role ids,
 * password-change settings, an admin flag and five spare string slots P1 to P5. The class
 * attribute names the WCF serialization engine, the InsightUser category and InsightUserBuilder as
 * document builder. The full constructor fills every field except the role list, UserType and
 * EnforcePasswordPolicy, which keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    ///  A user that logs into services and to insight applications.
    ///  
    ///  The p1,p2,p3,p4,p5 parameters hold additional user data.
    /// </summary>
    [DataContract]
    [DAL.DocumentSerialization(DAL.DocumentSerializationEngine.Wcf, Category = "InsightUser", DocumentBuilder = typeof(Builders.InsightUserBuilder))]
    public class InsightUser : InsightObject
    {
        private string _login;
        private string _eMail;
        private string _password;
        /// <summary>
        /// Starts as an empty list, not null, under both constructors; neither constructor assigns
        /// it, so roles are added afterwards or set through UserRoles.
        /// </summary>
        private List<Guid> _userRoles = new List<Guid>();
        /// <summary>
        /// Defaults to true for a user built by the parameterless constructor; the full constructor
        /// overwrites it with its argument.
        /// </summary>
        private bool _canChangePassword = true;
        private EPasswordChangeFrequency _passwordChangeFrequency;
        private DateTime _lastChangeTime;
        private bool _isAdmin;
        private string p1;
        private string p2;
        private string p3;
        private string p4;
        private string p5;

        public InsightUser()
            : base()
        {

        }

        public InsightUser(Guid userId, string login, string name, string eMail, string password, bool canChangePassword, EPasswordChangeFrequency passwordChangeFrequency, DateTime lastChangeTime, bool isAdmin, params string[] p)
        {
            this.Id = userId;
            _login = login;
            this.Name = name;
            _eMail = eMail;
            _password = password;
            _canChangePassword = canChangePassword;
            _passwordChangeFrequency = passwordChangeFrequency;
            _lastChangeTime = lastChangeTime;
            _isAdmin = isAdmin;
            // Extra values fill P1 to P5 in order: with three values, P1 to P3 are set and P4 and
            // P5 stay null; any value past the fifth is ignored.
            if (p.Length > 0) P1 = p[0];
            if (p.Length > 1) P2 = p[1];
            if (p.Length > 2) P3 = p[2];
            if (p.Length > 3) P4 = p[3];
            if (p.Length > 4) P5 = p[4];
        }

        [DataMember]
        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }
        [DataMember]
        public string EMail
        {
            get { return _eMail; }
            set { _eMail = value; }
        }
        /// <summary>
        /// A DataMember like the rest, but Json.NET handles it through JsonReadOnlyConverter
        /// instead of its default string handling.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(JsonReadOnlyConverter))]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        [DataMember]
        public List<Guid> UserRoles
        {
            get { return _userRoles; }
            // The setter accepts null, which replaces the empty default list.
            set { _userRoles = value; }
        }
        [DataMember]
        public bool CanChangePassword
        {
            get { return _canChangePassword; }
            set { _canChangePassword = value; }
        }
        [DataMember]
        public EPasswordChangeFrequency PasswordChangeFrequency
        {
            get { return _passwordChangeFrequency; }
            set { _passwordChangeFrequency = value; }
        }
        [DataMember]
        public DateTime LastChangeTime
        {
            // Stored as given; this class computes no due date from it or from
            // PasswordChangeFrequency.
            get { return _lastChangeTime; }
            set { _lastChangeTime = value; }
        }
        [DataMember]
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { _isAdmin = value; }
        }

        /// <summary>
        /// Kind of account as stored in INSIGHTUSERS.USERTYPE; it also salts the password hash.
        /// </summary>
        [DataMember]
        public int UserType { get; set; }

        /// <summary>
        /// The password policy (length, change frequency) applies to the user.
        /// </summary>
        [DataMember]
        public bool EnforcePasswordPolicy { get; set; }
        [DataMember]
        public string P1 { get => p1; set => p1 = value; }
        [DataMember]
        public string P2 { get => p2; set => p2 = value; }
        [DataMember]
        public string P3 { get => p3; set => p3 = value; }
        [DataMember]
        public string P4 { get => p4; set => p4 = value; }
        [DataMember]
        public string P5 { get => p5; set => p5 = value; }
    }
}
