namespace Ixbedor.Insight.Node.Properties
{
    /// <summary>
    /// Settings of the node engine (section Ixbedor.Insight.Node.Properties.Settings of the
    /// host's App.config), read through NodeConfiguration.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so access from several threads is serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>Port of the node service; 0 means unset, the port then derives from DefaultServicePort.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public ushort CustomServicePort
        {
            get
            {
                return ((ushort)(this["CustomServicePort"]));
            }
        }

        /// <summary>Base port of the node service.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9000")]
        public ushort DefaultServicePort
        {
            get
            {
                return ((ushort)(this["DefaultServicePort"]));
            }
        }

        /// <summary>
        /// Off unless the configuration file sets it to True.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseRecordFastCalculation
        {
            get
            {
                return ((bool)(this["UseRecordFastCalculation"]));
            }
        }

        /// <summary>
        /// Off unless the configuration file sets it to True.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseHashJoins
        {
            get
            {
                return ((bool)(this["UseHashJoins"]));
            }
        }
    }
}
