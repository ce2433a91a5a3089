using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Records.TypeDefinition
{
    /// <summary>
    /// A leaf of a structure description: a named value of one type (e.g. a table column).
    /// </summary>
    [Serializable]
    public class Element : IItem
    {
        public Element()
        {
        }

        public Element(string name, ETypeKind valueType)
        {
            Name = name;
            ValueType = valueType;
        }

        public string Name { get; set; }

        public ETypeKind ValueType { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
