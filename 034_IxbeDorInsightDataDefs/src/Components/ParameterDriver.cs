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
    public class ParameterDriver : Component
    {
        /// <summary>
        /// The calculation parameter the driver sets.
        /// </summary>
        [DataMember]
        public DocumentReference<CalculationParameters.Parameter> Parameter { get; set; }

        /// <summary>
        /// The parameter's value chosen on the driver.
        /// </summary>
        [DataMember]
        public double ParameterValue { get; set; }
    }
}
