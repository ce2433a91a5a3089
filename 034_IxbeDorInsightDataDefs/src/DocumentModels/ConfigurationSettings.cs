using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.ApplicationProperties.Settings;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// Project-wide settings of the solution configuration: data load threads and mail
    /// recipients, how dimension values are read and shown.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ConfigurationSettings : DocumentBase
    {
        private LocalizationSettings _localizationSettings = new LocalizationSettings();

        /// <summary>
        /// Locales the project's texts are translated to and the default ones.
        /// </summary>
        [DataMember]
        public LocalizationSettings LocalizationSettings
        {
            get { return _localizationSettings; }
            set { _localizationSettings = value ?? new LocalizationSettings(); }
        }

        /// <summary>
        /// Locales the project's texts are translated to (stored in LocalizationSettings since the
        /// settings were moved there).
        /// </summary>
        [XmlIgnore]
        public LocaleCollection SupportedLanguages
        {
            get { return LocalizationSettings.SupportedLocales; }
            set { LocalizationSettings.SupportedLocales = value; }
        }

        [DataMember]
        public EDataLoadThreadsMode EDataLoadThreadsMode { get; set; }

        [DataMember]
        public int MaxAdapterThreadsCount { get; set; }

        [DataMember]
        public string DataLoadEmailRecipient { get; set; }

        [DataMember]
        public string DataLoadErrorsEmailRecipient { get; set; }

        [DataMember]
        public bool AllowNullsInDimensionValues { get; set; }

        [DataMember]
        public bool LogKPIReaders { get; set; }

        [DataMember]
        public bool StoreStringsAsAsciiOnNodes { get; set; }

        /// <summary>
        /// Text shown for an empty dimension value.
        /// </summary>
        [DataMember]
        public string EmptyDimensionName { get; set; }

        /// <summary>
        /// Ids of the dimensions whose values are masked for users.
        /// </summary>
        [DataMember]
        public Collection<string> MaskedDimensions { get; set; }
    }
}
