using System;
using IxbeDor.Insight.DataDefs.Components;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DataService.RequestConfigurations
{
    [DataContract]
    [Serializable]
    public class DataRequestConfiguration
    {
        /// <summary>
        /// Definition of the component the data is asked for (its series, drill-downs, time
        /// settings).
        /// </summary>
        [DataMember]
        public BaseDataDefinition ComponentDefinition { get; set; }

        /// <summary>
        /// The answer carries the calculation log.
        /// </summary>
        [DataMember]
        public bool ReturnCalculationLog { get; set; }

        /// <summary>
        /// Totals are calculated with the data.
        /// </summary>
        [DataMember]
        public bool CalculateTotals { get; set; }

        /// <summary>
        /// Values beyond the shown ones are summed up as "others".
        /// </summary>
        [DataMember]
        public bool ShowOthers { get; set; }

        /// <summary>
        /// Takes the component's data definition as the definition the data is asked for.
        /// </summary>
        public void FillPropertiesFromComponent(Components.Component component)
        {
            ComponentDefinition = component.DataDefinition;
        }
    }
}
