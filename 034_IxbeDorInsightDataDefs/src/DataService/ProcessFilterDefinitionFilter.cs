/*
 * Pairs a process filter definition identifier with a boolean value for data contract transfer.
 */
namespace IxbeDor.Insight.DataDefs.DataService
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class ProcessFilterDefinitionFilter
    {
        public ProcessFilterDefinitionFilter()
        {
        }

        public ProcessFilterDefinitionFilter(Guid processFilterDefinitionId, bool value)
        {
            // Only this constructor rejects an empty identifier. The parameterless constructor and
            // the property setter accept any value, so deserialized instances are not checked.
            if(processFilterDefinitionId == Guid.Empty)
            {
                throw new ArgumentException("Empty ProcessFilterDefinition ID");
            }

            ProcessFilterDefinitionId = processFilterDefinitionId;
            Value = value;
        }

        [DataMember]
        public Guid ProcessFilterDefinitionId { get; set; }

        [DataMember]
        public bool Value { get; set; }
    }
}
