using System;
using System.Runtime.Serialization;

namespace WcfDataService
{
    /// <summary>
    /// Names a document by id and name (a translation table, a metric) in the service's calls.
    /// </summary>
    [DataContract]
    public class Identifier
    {
        public Identifier()
        {
        }

        public Identifier(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        public override string ToString()
        {
            return String.Format("{0} ({1})", Name, Id);
        }
    }
}
