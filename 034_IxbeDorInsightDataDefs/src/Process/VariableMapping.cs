/*
 * Serializable data contract that links a record field id to a process property id with a link
 * direction. Equals and GetHashCode use only the two ids, so two mappings that differ only in
 * Direction count as the same entry in sets and dictionaries.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Process
{
    [DataContract]
    public class VariableMapping
    {
        private string _recordFieldId;
        private string _processPropertyId;
        private ELinkDirection _direction;

        [DataMember]
        public string RecordFieldId
        {
            get { return _recordFieldId; }
            set { _recordFieldId = value; }
        }

        [DataMember]
        public string ProcessPropertyId
        {
            get { return _processPropertyId; }
            set { _processPropertyId = value; }
        }

        [DataMember]
        public ELinkDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }
        public VariableMapping() { }
        public VariableMapping(string recordFieldId, string processPropertyId, ELinkDirection direction)
        {
            _recordFieldId = recordFieldId;
            _processPropertyId = processPropertyId;
            _direction = direction;
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            VariableMapping mapping = obj as VariableMapping;
            if (mapping == null)
            {
                return false;
            }
            // Two mappings with ids "A" and "B" are equal even if one is In and the other Out.
            return ((mapping.RecordFieldId == RecordFieldId) && (mapping.ProcessPropertyId == ProcessPropertyId));
        }
        public override int GetHashCode()
        {
            // Both ids must be non-null here or this throws NullReferenceException, while Equals
            // compares null ids without error; XOR gives ("a","b") and ("b","a") the same hash.
            return (RecordFieldId.GetHashCode() ^ ProcessPropertyId.GetHashCode());
        }

    }

}
