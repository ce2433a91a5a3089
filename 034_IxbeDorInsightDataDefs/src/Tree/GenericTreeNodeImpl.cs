using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.Tree
{
    /// <summary>
    /// A tree node whose children are nodes of the same type T, kept in the order they were added.
    /// </summary>
    public class GenericTreeNodeImpl<T> where T : GenericTreeNodeImpl<T>
    {
        private readonly List<T> _children = new List<T>();

        /// <summary>
        /// The node this one was added to; null for a root.
        /// </summary>
        public T Parent { get; private set; }

        public IEnumerable<T> Children
        {
            get { return _children; }
        }

        public int ChildrenCount
        {
            get { return _children.Count; }
        }

        public T AddChild(T child)
        {
            child.Parent = (T)this;
            _children.Add(child);
            return child;
        }
    }
}
