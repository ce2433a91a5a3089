using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// A series showing an attribute of a translation table for the values of a dimension.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TTSeries : BaseSeries, ITTSeries
    {
        [DataMember]
        [Browsable(false)]
        public DocumentReference<TranslationTable> TranslationTable { get; set; }

        /// <summary>
        /// Field of the translation table shown.
        /// </summary>
        [DataMember]
        public string TTAttributeName { get; set; }

        /// <summary>
        /// The dimension whose values are translated.
        /// </summary>
        [DataMember]
        public string DimensionId { get; set; }
    }
}
