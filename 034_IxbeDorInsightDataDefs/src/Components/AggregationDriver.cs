/*
 * Serializable BaseComponent subclass holding one DataMember list of AggregationType values, which
 * starts empty.
 */
using IxbeDor.Insight.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [DisplayName("Aggregation driver")]
    public class AggregationDriver : BaseComponent
    {
        private List<AggregationType> _aggregationTypes = new List<AggregationType>();

        [DataMember]
        [DisplayName("Aggregation types")]
        public List<AggregationType> AggregationTypes
        {
            get { return _aggregationTypes; }
            // Keeps the given reference as is, so null or a list shared with the caller replaces
            // the default empty list.
            set { _aggregationTypes = value; }
        }
    }
}
