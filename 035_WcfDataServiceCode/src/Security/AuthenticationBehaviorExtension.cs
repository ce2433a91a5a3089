/*
 * Lets the authentication behavior be declared in WCF configuration. The element exposes a single
 * "realm" attribute, and when WCF instantiates the behavior it builds an AuthenticationBehavior
 * from that attribute's value.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel.Configuration;

namespace WcfDataService.Code.Security
{
    public sealed class AuthenticationBehaviorExtension : BehaviorExtensionElement
    {
        private const String RealmKey = "realm";

        #region Overrides of BehaviorExtensionElement
        public override System.Type BehaviorType
        {
            [DebuggerStepThrough]
            get { return typeof(AuthenticationBehavior); }
        }
        #endregion

        #region Properties
        [ConfigurationProperty(RealmKey)]
        public String Realm
        {
            [DebuggerStepThrough]
            get { return (String)base[RealmKey]; }
            set { base[RealmKey] = value; }
        }
        #endregion

        #region Overrides of ConfigurationElement
        /// <summary>
        /// Cached, so the Properties override builds its collection on first access and returns the
        /// same instance afterwards. The Realm indexer looks its key up in this collection, so both
        /// must use the same RealmKey.
        /// </summary>
        private ConfigurationPropertyCollection ThisProperties { get; set; }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                if (ThisProperties == null)
                {
                    ThisProperties = new ConfigurationPropertyCollection
                                         {
                                             new ConfigurationProperty(RealmKey, typeof(String)),
                                         };
                }

                return ThisProperties;
            }
        } 
        #endregion

        #region Overrides of BehaviorExtensionElement
        protected override object CreateBehavior()
        {
            // The realm read from configuration is passed on as is, and AuthenticationBehavior
            // throws if it is null.
            return new AuthenticationBehavior(Realm);
        }
        #endregion
    }
}
