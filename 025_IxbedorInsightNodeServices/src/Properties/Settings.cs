namespace Ixbedor.Insight.Node.Services.Properties
{
    /// <summary>
    /// Settings of the node service (section Ixbedor.Insight.Node.Services.Properties.Settings of
    /// the start's App.config). The saved plan and model assembly are user settings, written back
    /// by Save() so a restarted service restores its last plan.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>Command timeout of the database reads that load the containers.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:10:00")]
        public global::System.TimeSpan DbCommandTimeout
        {
            get
            {
                return ((global::System.TimeSpan)(this["DbCommandTimeout"]));
            }
        }

        /// <summary>How long a plan change waits for the running tasks it cancels.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:30")]
        public global::System.TimeSpan CancellationTimeout
        {
            get
            {
                return ((global::System.TimeSpan)(this["CancellationTimeout"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseParallelGrouping
        {
            get
            {
                return ((bool)(this["UseParallelGrouping"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseGroupByInRowContainer
        {
            get
            {
                return ((bool)(this["UseGroupByInRowContainer"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseBitOptimization
        {
            get
            {
                return ((bool)(this["UseBitOptimization"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseTrie
        {
            get
            {
                return ((bool)(this["UseTrie"]));
            }
        }

        /// <summary>Folder where each generated model assembly is also written; empty: not written.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SaveModelDllPath
        {
            get
            {
                return ((string)(this["SaveModelDllPath"]));
            }
        }

        /// <summary>Address of the INodeControl endpoint: {0} host, {1} port.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("net.tcp://{0}:{1}/NodeControl")]
        public string NodeControlMask
        {
            get
            {
                return ((string)(this["NodeControlMask"]));
            }
        }

        /// <summary>Address of the INodeData endpoint: {0} host, {1} port.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("net.tcp://{0}:{1}/NodeData")]
        public string NodeDataMask
        {
            get
            {
                return ((string)(this["NodeDataMask"]));
            }
        }

        /// <summary>Name of the netTcpBinding configuration of the INodeControl endpoint.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NodeControl")]
        public string NodeControlConfiguration
        {
            get
            {
                return ((string)(this["NodeControlConfiguration"]));
            }
        }

        /// <summary>Name of the netTcpBinding configuration of the INodeData endpoint.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NodeData")]
        public string NodeDataConfiguration
        {
            get
            {
                return ((string)(this["NodeDataConfiguration"]));
            }
        }

        /// <summary>The last plan set (DataContract XML); empty: none.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SavedPlan
        {
            get
            {
                return ((string)(this["SavedPlan"]));
            }
            set
            {
                this["SavedPlan"] = value;
            }
        }

        /// <summary>The model assembly built for the saved plan.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] SavedAssembly
        {
            get
            {
                return ((byte[])(this["SavedAssembly"]));
            }
            set
            {
                this["SavedAssembly"] = value;
            }
        }
    }
}
