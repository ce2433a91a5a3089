/*
 * Name and value pair held in the Customs arrays of Session and Document; only Name and Value
 * enter the data contract.
 */
using System;
using System.Runtime.Serialization;

namespace PADService
{
    [Serializable]
    [DataContractAttribute]
    public class Custom : IHierarchical
    {
        public String Id { get; set; }
        public String ParentId { get; set; }

        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String Value { get; set; }
    }
}
