/*
 * Abstract serializable item holding an array of child items, which starts empty; subclasses build
 * copies through Clone from a new name, path id and element array.
 */
using System;
namespace IxbeDor.Insight.DataDefs.Records.TypeDefinition
{
    [Serializable]
    public abstract class IElementList : IItem 
    {
        private IItem[] _elements = new IItem[0];
        public virtual IItem[] Elements
        {
            get { return _elements; }
            set { _elements = value; }
        }

        public abstract IElementList Clone(string name, IxbeDor.Insight.Common.PathIdentificator id, IItem[] elements);

    }



}
