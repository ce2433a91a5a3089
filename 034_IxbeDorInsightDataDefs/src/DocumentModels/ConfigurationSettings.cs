using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.ApplicationProperties.Settings;
using IxbeDor.Insight.DataDefs.XmlSerializable;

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
        private ParsingManagerSettings _parsingManager = new ParsingManagerSettings();
        private ParsingEngineSettings _parsingEngine = new ParsingEngineSettings();
        private TemplateEditorSettings _templateEditor = new TemplateEditorSettings();
        private FtpDownloaderServiceSettings _ftpDownloaderService = new FtpDownloaderServiceSettings();
        private SerializableDictionary<Guid, Guid> _projectThemes = new SerializableDictionary<Guid, Guid>();

        [DataMember]
        public ParsingManagerSettings ParsingManager
        {
            get { return _parsingManager; }
            set { _parsingManager = value ?? new ParsingManagerSettings(); }
        }

        [DataMember]
        public ParsingEngineSettings ParsingEngine
        {
            get { return _parsingEngine; }
            set { _parsingEngine = value ?? new ParsingEngineSettings(); }
        }

        [DataMember]
        public TemplateEditorSettings TemplateEditor
        {
            get { return _templateEditor; }
            set { _templateEditor = value ?? new TemplateEditorSettings(); }
        }

        [DataMember]
        public FtpDownloaderServiceSettings FtpDownloaderService
        {
            get { return _ftpDownloaderService; }
            set { _ftpDownloaderService = value ?? new FtpDownloaderServiceSettings(); }
        }

        /// <summary>
        /// Theme ids of the project: the entry under the empty Guid is the project-wide theme.
        /// </summary>
        [DataMember]
        public SerializableDictionary<Guid, Guid> ProjectThemes
        {
            get { return _projectThemes; }
            set { _projectThemes = value ?? new SerializableDictionary<Guid, Guid>(); }
        }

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
