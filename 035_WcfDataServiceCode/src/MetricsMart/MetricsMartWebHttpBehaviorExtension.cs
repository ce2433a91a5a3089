/*
 * Makes MetricsMartWebHttpBehavior available in WCF configuration, reading five settings that
 * mirror WebHttpBehavior options. Each typed property reads and writes the element's value store
 * by key. The overridden Properties collection declares those keys with their types and defaults,
 * which the configuration system uses when reading the element. CreateBehavior then copies each
 * value onto a new behavior instance, so a setting that was never configured reaches the behavior
 * as its default.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace WcfDataService.Code.MetricsMart
{
    public sealed class MetricsMartWebHttpBehaviorExtension : BehaviorExtensionElement
    {
        /// <summary>
        /// These keys are the attribute names used in the configuration file, and the property
        /// attributes and the Properties collection must use the same strings.
        /// </summary>
        private const string AutomaticFormatSelectionEnabledKey = "automaticFormatSelectionEnabled";
        private const string DefaultBodyStyleKey = "defaultBodyStyle";
        private const string DefaultOutgoingResponseFormatKey = "defaultOutgoingResponseFormat";
        private const string FaultExceptionEnabledKey = "faultExceptionEnabled";
        private const string HelpEnabledKey = "helpEnabled";

        [ConfigurationProperty(AutomaticFormatSelectionEnabledKey)]
        public bool AutomaticFormatSelectionEnabled
        {
            [DebuggerStepThrough]
            get { return (bool) this[AutomaticFormatSelectionEnabledKey]; }
            set { this[AutomaticFormatSelectionEnabledKey] = value; }
        }

        [ConfigurationProperty(DefaultBodyStyleKey)]
        public WebMessageBodyStyle DefaultBodyStyle
        {
            [DebuggerStepThrough]
            get { return (WebMessageBodyStyle) this[DefaultBodyStyleKey]; }
            set { this[DefaultBodyStyleKey] = value; }
        }

        [ConfigurationProperty(DefaultOutgoingResponseFormatKey)]
        public WebMessageFormat DefaultOutgoingResponseFormat
        {
            [DebuggerStepThrough]
            get { return (WebMessageFormat) this[DefaultOutgoingResponseFormatKey]; }
            set { this[DefaultOutgoingResponseFormatKey] = value; }
        }

        [ConfigurationProperty(FaultExceptionEnabledKey)]
        public bool FaultExceptionEnabled
        {
            [DebuggerStepThrough]
            get { return (bool) this[FaultExceptionEnabledKey]; }
            set { this[FaultExceptionEnabledKey] = value; }
        }

        [ConfigurationProperty(HelpEnabledKey)]
        public bool HelpEnabled
        {
            [DebuggerStepThrough]
            get { return (bool) this[HelpEnabledKey]; }
            set { this[HelpEnabledKey] = value; }
        }

        /// <summary>
        /// The collection is built once per element instance and reused by later reads of
        /// Properties.
        /// </summary>
        private ConfigurationPropertyCollection ThisProperties { get; set; }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                if (ThisProperties == null)
                {
                    // Defaults when an attribute is absent: format selection, fault exceptions and
                    // help are off, the body style is Bare, and the outgoing format is XML.
                    ThisProperties = new ConfigurationPropertyCollection
                        {
                            new ConfigurationProperty(AutomaticFormatSelectionEnabledKey, typeof (bool),
                                false),
                            new ConfigurationProperty(DefaultBodyStyleKey, typeof (WebMessageBodyStyle),
                                WebMessageBodyStyle.Bare),
                            new ConfigurationProperty(DefaultOutgoingResponseFormatKey,
                                typeof (WebMessageFormat), WebMessageFormat.Xml),
                            new ConfigurationProperty(FaultExceptionEnabledKey, typeof (bool), false),
                            new ConfigurationProperty(HelpEnabledKey, typeof (bool), false)
                        };
                }
                return ThisProperties;
            }
        }

        /// <summary>
        /// WCF uses this type to match the configuration element to the behavior that
        /// CreateBehavior returns.
        /// </summary>
        public override Type BehaviorType
        {
            [DebuggerStepThrough]
            get { return typeof(MetricsMartWebHttpBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new MetricsMartWebHttpBehavior
                {
                    AutomaticFormatSelectionEnabled = AutomaticFormatSelectionEnabled,
                    DefaultBodyStyle = DefaultBodyStyle,
                    DefaultOutgoingResponseFormat = DefaultOutgoingResponseFormat,
                    FaultExceptionEnabled = FaultExceptionEnabled,
                    HelpEnabled = HelpEnabled
                };
        }
    }
}
