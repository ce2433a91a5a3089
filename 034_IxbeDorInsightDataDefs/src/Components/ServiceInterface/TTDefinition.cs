using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A translation table as the public API lists it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TTDefinition : BaseDefinition
    {
        private List<TTItemDefinition> _ttFields = new List<TTItemDefinition>();

        /// <summary>
        /// Values are ordered by their id ("Item Id") rather than by a field.
        /// </summary>
        [DataMember]
        public bool SortById { get; set; }

        [DataMember]
        public List<TTItemDefinition> TtFields
        {
            get { return _ttFields; }
            set { _ttFields = value ?? new List<TTItemDefinition>(); }
        }
    }
}
