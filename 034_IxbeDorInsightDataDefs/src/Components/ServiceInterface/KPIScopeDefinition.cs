using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A dimension a metric (or metric group) can be split by.
    /// </summary>
    [DataContract]
    [Serializable]
    public class KPIScopeDefinition : BaseTypedDefinition
    {
        /// <summary>
        /// Id (and untranslated name) of the scope that splits a metric group's series by metric.
        /// </summary>
        public const string METRIC_NAME_ID = "Metric Name";

        [DataMember]
        public bool Url { get; set; }

        [DataMember]
        public bool HtmlEncode { get; set; }

        [DataMember]
        public DocumentModels.ProcessPropertyReference[] ProcessProperties { get; set; }
    }
}
