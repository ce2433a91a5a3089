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
        /// <summary>
        /// Locales the project's texts are translated to.
        /// </summary>
        [DataMember]
        public LocaleCollection SupportedLanguages { get; set; } = new LocaleCollection();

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
