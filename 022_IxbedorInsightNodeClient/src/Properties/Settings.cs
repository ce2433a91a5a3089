/*
 * Exposes the client's endpoint settings as read-only, application-scoped values through one
 * shared instance; each property looks up its value by key in the settings base, which falls back
 * to the attribute default when configuration gives none.
 */
namespace Ixbedor.Insight.Node.Client.Properties
{
    /// <summary>
    /// Settings of the node clients (section Ixbedor.Insight.Node.Client.Properties.Settings):
    /// endpoint address masks ({0} host, {1} port) and the names of the client endpoint
    /// configurations; the node service's start uses the same masks.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so access from several threads is serialised; it is
        /// built once, when the type is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Application-scoped, so there is no setter and the value cannot be changed or saved at
        /// run time.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("net.tcp://{0}:{1}/NodeControl")]
        public string NodeControlMask
        {
            get
            {
                return ((string)(this["NodeControlMask"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("net.tcp://{0}:{1}/NodeData")]
        public string NodeDataMask
        {
            get
            {
                // Formats the same way as NodeControlMask, ending in /NodeData instead.
                return ((string)(this["NodeDataMask"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NodeControl")]
        public string NodeControlConfiguration
        {
            get
            {
                return ((string)(this["NodeControlConfiguration"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NodeData")]
        public string NodeDataConfiguration
        {
            get
            {
                // Gives the default "NodeData" unless configuration overrides it.
                return ((string)(this["NodeDataConfiguration"]));
            }
        }
    }
}
