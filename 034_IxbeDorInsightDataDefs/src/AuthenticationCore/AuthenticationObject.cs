using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// How users of each application log in (application key → authentication type); keys of
    /// the built-in applications are Studio, View, Admin, Themes and DataLoad.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "AuthenticationObject", IsSingleton = true)]
    public class AuthenticationObject : InsightObject
    {
        public static readonly string[] DefaultApplications = { "Studio", "View", "Admin", "Themes", "DataLoad" };

        private SerializableDictionary<string, EAuthenticationType> _authenticationTypes = new SerializableDictionary<string, EAuthenticationType>();

        public AuthenticationObject()
        {
            Name = "Authentication object";
        }

        /// <summary>
        /// With isNew, a new object (new id, owner) with every built-in application on Insight
        /// authentication.
        /// </summary>
        public AuthenticationObject(bool isNew, string ownerId)
            : this()
        {
            if (!isNew)
                return;
            Id = Guid.NewGuid();
            OwnerId = ownerId;
            foreach (var application in DefaultApplications)
                _authenticationTypes[application] = EAuthenticationType.Insight;
        }

        [DataMember]
        public SerializableDictionary<string, EAuthenticationType> AuthenticationTypes
        {
            get { return _authenticationTypes; }
            set { _authenticationTypes = value ?? new SerializableDictionary<string, EAuthenticationType>(); }
        }

        /// <summary>
        /// The authentication of the application: by its built-in key, else by its name; None
        /// when there is no entry.
        /// </summary>
        public EAuthenticationType GetAuthenticationType(EApplicationType applicationType, string applicationName)
        {
            EAuthenticationType result;
            var key = GetApplicationKey(applicationType);
            if (key != null && _authenticationTypes.TryGetValue(key, out result))
                return result;
            if (!string.IsNullOrEmpty(applicationName) && _authenticationTypes.TryGetValue(applicationName, out result))
                return result;
            return EAuthenticationType.None;
        }

        private static string GetApplicationKey(EApplicationType applicationType)
        {
            switch (applicationType)
            {
                case EApplicationType.Studio:
                    return "Studio";
                case EApplicationType.Viewer:
                    return "View";
                case EApplicationType.Admin:
                    return "Admin";
                case EApplicationType.ThemeManager:
                    return "Themes";
                case EApplicationType.DataLoadManager:
                    return "DataLoad";
                default:
                    return null;
            }
        }
    }
}
