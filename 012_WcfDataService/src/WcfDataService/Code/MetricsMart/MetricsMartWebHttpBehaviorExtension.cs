using System;
using System.Configuration;
using System.ServiceModel.Configuration;
using System.ServiceModel.Web;

namespace WcfDataService.Code.MetricsMart
{
    /// <summary>
    /// A <see cref="T:System.ServiceModel.Configuration.BehaviorExtensionElement"/> which enables MetricsMart Rest endpoints to be configured with support for nullable values in query strings.
    /// </summary>
    public sealed class MetricsMartWebHttpBehaviorExtension : BehaviorExtensionElement
    {
        /// <summary>
        /// These keys are the attribute names read from the configuration element, and each must
        /// match the key used in Properties.
        /// </summary>
        private const string AutomaticFormatSelectionEnabledKey = "automaticFormatSelectionEnabled";
        private const string DefaultBodyStyleKey = "defaultBodyStyle";
        private const string DefaultOutgoingResponseFormatKey = "defaultOutgoingResponseFormat";
        private const string FaultExceptionEnabledKey = "faultExceptionEnabled";
        private const string HelpEnabledKey = "helpEnabled";

        /// <summary>
        /// Determines whether automatic request message formatting selection using the Accept and Content-Type headers.
        /// </summary>
        /// <returns> This value is true if automatic format selection is enabled; otherwise, false. The default is false. </returns>
        [ConfigurationProperty(AutomaticFormatSelectionEnabledKey)]
        public bool AutomaticFormatSelectionEnabled
        {
            // The cast holds because Properties declares this key as bool with a default, so an
            // absent attribute reads as false.
            get { return (bool)base[AutomaticFormatSelectionEnabledKey]; }
            set { base[AutomaticFormatSelectionEnabledKey] = value; }
        }

        /// <summary>
        /// Gets or sets the body style of service messages.
        /// </summary>
        /// <returns> A one of the <see cref="T:System.ServiceModel.Web.WebMessageBodyStyle"/> values. The default is <see cref="F:System.ServiceModel.Web.WebMessageBodyStyle.Bare"/>. </returns>
        [ConfigurationProperty(DefaultBodyStyleKey)]
        public WebMessageBodyStyle DefaultBodyStyle
        {
            // An absent attribute reads as the declared default, Bare.
            get { return (WebMessageBodyStyle)base[DefaultBodyStyleKey]; }
            set { base[DefaultBodyStyleKey] = value; }
        }

        /// <summary>
        /// Gets or sets the default outgoing response format for service messages.
        /// </summary>
        /// <returns> A <see cref="T:System.ServiceModel.Web.WebMessageFormat"/>. The default is <see cref="F:System.ServiceModel.Web.WebMessageFormat.Xml"/> </returns>
        [ConfigurationProperty(DefaultOutgoingResponseFormatKey)]
        public WebMessageFormat DefaultOutgoingResponseFormat
        {
            // An absent attribute reads as the declared default, Xml.
            get { return (WebMessageFormat)base[DefaultOutgoingResponseFormatKey]; }
            set { base[DefaultOutgoingResponseFormatKey] = value; }
        }

        /// <summary>
        /// Determines whether exceptions should be sent in fault messages.
        /// </summary>
        /// <returns> true if fault exception detail is sent; otherwise false. The default is false. </returns>
        [ConfigurationProperty(FaultExceptionEnabledKey)]
        public bool FaultExceptionEnabled
        {
            get { return (bool)base[FaultExceptionEnabledKey]; }
            set { base[FaultExceptionEnabledKey] = value; }
        }

        /// <summary>
        /// Determines if help pages are enabled.
        /// </summary>
        /// <returns> This is true if help page generation is enabled; otherwise, false. The default is false. </returns>
        [ConfigurationProperty(HelpEnabledKey)]
        public bool HelpEnabled
        {
            get { return (bool)base[HelpEnabledKey]; }
            set { base[HelpEnabledKey] = value; }
        }

        /// <summary>
        /// Holds the property collection after its first build so later reads return the same
        /// collection.
        /// </summary>
        private ConfigurationPropertyCollection ThisProperties { get; set; }

        /// <summary>
        /// Gets the collection of properties.
        /// </summary>
        /// <value>The properties.</value>
        protected override ConfigurationPropertyCollection Properties
        {
            // Overriding Properties means only these five attributes are accepted; each key, type
            // and default here must agree with the typed property that casts it.
            get
            {
                if (ThisProperties == null)
                {
                    // The defaults given here are what the getters return when the configuration
                    // file omits an attribute.
                    ThisProperties = new ConfigurationPropertyCollection
                    {
                        new ConfigurationProperty(
                            AutomaticFormatSelectionEnabledKey,
                            typeof(bool),
                            false
                        ),
                        new ConfigurationProperty(
                            DefaultBodyStyleKey,
                            typeof(WebMessageBodyStyle),
                            WebMessageBodyStyle.Bare
                        ),
                        new ConfigurationProperty(
                            DefaultOutgoingResponseFormatKey,
                            typeof(WebMessageFormat),
                            WebMessageFormat.Xml
                        ),
                        new ConfigurationProperty(
                            FaultExceptionEnabledKey,
                            typeof(bool),
                            false
                        ),
                        new ConfigurationProperty(
                            HelpEnabledKey,
                            typeof(bool),
                            false
                        )
                    };

                }
                return ThisProperties;
            }
        }

        /// <summary>
        /// Gets the type of behavior.
        /// </summary>
        /// <value>The type of behavior.</value>
        public override Type BehaviorType
        {
            // Tells the configuration system which behavior type this element produces.
            get { return typeof(MetricsMartWebHttpBehavior); }
        }

        /// <summary>
        /// Creates a behavior extension based on the current configuration settings.
        /// </summary>
        /// <returns>The behavior extension.</returns>
        protected override object CreateBehavior()
        {
            // Copies each configured setting onto a new behavior; a setting not copied here keeps
            // the WebHttpBehavior default.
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
