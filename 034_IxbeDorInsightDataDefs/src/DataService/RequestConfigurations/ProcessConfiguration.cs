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
    public class ProcessConfiguration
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
        /// Takes the component's data definition as the definition the data is asked for.
        /// </summary>
        public void FillPropertiesFromComponent(ProcessComponent component)
        {
            ComponentDefinition = component.DataDefinition;
        }
    }
}
