namespace IxbeDor.Insight.DBCore
{
    using System;
    using System.Runtime.Serialization;
    using IxbeDor.Insight.DBCore.DBMetadata;

    /// <summary>
    /// One step of a web-service item's type path: the name of a type or member and what kind of
    /// step it is. Two steps are equal when name and kind are equal.
    /// </summary>
    [Serializable]
    [DataContract]
    public class StructureType
    {
        public StructureType()
        {
        }

        public StructureType(string name, EStructureType type)
        {
            Name = name;
            Type = type;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public EStructureType Type { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as StructureType;
            return other != null && other.Type == Type && string.Equals(other.Name, Name, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ Type.GetHashCode();
        }

        public override string ToString()
        {
            return Type + ": " + Name;
        }
    }
}
