using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A metric as the public API lists it: its value type, format, calculation interval and the
    /// dimensions (scopes) it can be split by.
    /// </summary>
    [DataContract]
    [Serializable]
    public class KPISettingDefinition : BaseDefinition
    {
        private List<KPIScopeDefinition> _scopeDefinitions = new List<KPIScopeDefinition>();

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public ETypeKind KPIType { get; set; }

        [DataMember]
        public bool SaveIntoDb { get; set; }

        [DataMember]
        public string DefaultFormatName { get; set; }

        [DataMember]
        public DateTimeDuration CalculationInterval { get; set; }

        /// <summary>
        /// Records a record-on-record metric is calculated from; null for other metrics.
        /// </summary>
        [DataMember]
        public List<Guid> RecordIds { get; set; }

        [DataMember]
        public List<KPIScopeDefinition> ScopeDefinitions
        {
            get { return _scopeDefinitions; }
            set { _scopeDefinitions = value ?? new List<KPIScopeDefinition>(); }
        }
    }
}
