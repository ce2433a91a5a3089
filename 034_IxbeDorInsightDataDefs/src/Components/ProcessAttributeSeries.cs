using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Serializable]
    public class ProcessAttributeSeries : BaseSeries
    {
        /// <summary>
        /// Id of the process attribute shown.
        /// </summary>
        [DataMember]
        [ReadOnly(true)]
        [DisplayName("Attribute")]
        public string AttributePath { get; set; }

        /// <summary>
        /// Id of the process attribute the series reads; null when not set.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public Guid? EntityId { get; set; }

    }
}
