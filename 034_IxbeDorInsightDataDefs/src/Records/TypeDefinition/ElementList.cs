using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Records.TypeDefinition
{
    /// <summary>
    /// A named group of items of a structure description (e.g. a table with its columns, or a
    /// related table under it).
    /// </summary>
    [Serializable]
    public class ElementList : IElementList
    {
        public ElementList()
        {
        }

        public ElementList(string name, PathIdentificator id, IItem[] elements)
        {
            Name = name;
            Id = id;
            Elements = elements ?? new IItem[0];
        }

        public string Name { get; set; }

        public PathIdentificator Id { get; set; }

        public override IElementList Clone(string name, PathIdentificator id, IItem[] elements)
        {
            return new ElementList(name, id, elements);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
