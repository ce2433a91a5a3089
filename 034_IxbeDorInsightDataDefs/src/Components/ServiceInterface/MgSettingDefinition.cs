using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.MetricGroup;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A metric group as the public API lists it: its member series, the finest calculation
    /// interval of its members and the union of their scopes.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MgSettingDefinition : BaseDefinition
    {
        /// <summary>
        /// Category the definition is listed under.
        /// </summary>
        public const string TYPE_NAME = "MetricGroup";

        private List<MetricSeries> _metrics = new List<MetricSeries>();
        private List<KPIScopeDefinition> _scopeDefinitions = new List<KPIScopeDefinition>();

        [DataMember]
        public DateTimeDuration CalculationInterval { get; set; }

        [DataMember]
        public List<MetricSeries> Metrics
        {
            get { return _metrics; }
            set { _metrics = value ?? new List<MetricSeries>(); }
        }

        [DataMember]
        public List<KPIScopeDefinition> ScopeDefinitions
        {
            get { return _scopeDefinitions; }
            set { _scopeDefinitions = value ?? new List<KPIScopeDefinition>(); }
        }
    }
}
